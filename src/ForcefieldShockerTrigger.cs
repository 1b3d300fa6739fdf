/*
 * Permanently deactivates shockerMask when a collider carrying an EnemyShocker component enters
 * the trigger; nothing here turns it back on.
 */
using UnityEngine;

public class ForcefieldShockerTrigger : MonoBehaviour
{

    public GameObject shockerMask;

    private void OnTriggerEnter(Collider other)
    {

        if(other.GetComponent<EnemyShocker>() != null)
        {
            shockerMask.SetActive(false);
        }

    }

}
