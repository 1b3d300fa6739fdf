using UnityEngine;

public class ParticlesFollowPlayer : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Until a mech controller exists, the position is left where it is.
        if (RM.mechController != null)
        {
            transform.position = RM.mechController.playerCamera.transform.position;
        }
    }
}
