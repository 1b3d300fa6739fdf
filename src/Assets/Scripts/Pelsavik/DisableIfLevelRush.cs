/*
 * Deactivates its whole GameObject at Start when a level rush is running.
 */
using UnityEngine;

public class DisableIfLevelRush : MonoBehaviour
{
    private void Start()
    {
        if (LevelRush.IsLevelRush())
        {
            gameObject.SetActive(false);
        }
    }
}
