/*
 * One-shot trigger. The first entry by a Player-tagged collider, while the mech controller exists
 * and is alive, enables or disables the listed objects. TriggerAction.None does nothing but still
 * uses up the trigger.
 */
using UnityEngine;

public class LevelTrigger : MonoBehaviour
{
    public enum TriggerAction
    {
        None,
        EnableObjects,
        DisableObjects,
    }
    public TriggerAction triggerAction;
    public GameObject[] gameObjects;

    /// <summary>
    /// Set on the first valid entry; every later entry returns immediately.
    /// </summary>
    private bool _triggered;

    void OnTriggerEnter(Collider other)
    {
        if (_triggered)
        {
            return;
        }
        // An entry while the player is dead or missing does not use up the trigger, so a later
        // valid entry can still fire it.
        if(other.gameObject.CompareTag("Player") && RM.mechController != null && RM.mechController.GetIsAlive())
        {
            _triggered = true;
            OnTriggered();
        }
    }

    void OnTriggered()
    {
        switch (triggerAction)
        {
            case TriggerAction.EnableObjects:
                SetObjectsActive(true);
                break;
            case TriggerAction.DisableObjects:
                SetObjectsActive(false);
                break;
            default:
                break;
        }
    }

    void SetObjectsActive(bool active)
    {
        for(int i = 0; i <  gameObjects.Length; ++i)
        {
            // Null slots in the array are skipped.
            if (gameObjects[i] != null)
            {
                gameObjects[i].SetActive(active);
            }
        }
    }
}
