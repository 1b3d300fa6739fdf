/*
 * Invokes a set of UnityEvents when TryTriggerEvent receives an ID equal to EventID, as
 * BossEncounter does for wave and vulnerable events.
 */
using UnityEngine;

public class BossEvent : MonoBehaviour
{
    public string EventID;
    public int retriggerCount = -1;
    public UnityEngine.Events.UnityEvent[] EventsToTrigger;


    int m_timesTriggered = 0;

    public void TryTriggerEvent(string ID)
    {
        if (EventID == ID)
        {
            TriggerEvent();
        }
    }

    public void TriggerEvent()
    {
        // A negative count means unlimited; otherwise it allows retriggerCount + 1 runs, so 0
        // allows one.
        if (m_timesTriggered <= retriggerCount || retriggerCount < 0)
        {
            m_timesTriggered++;
            TriggerEventInternal();
        }
    }

    void TriggerEventInternal()
    {
        for (int i = 0; i < EventsToTrigger.Length; ++i)
        {
            EventsToTrigger[i].Invoke();
        }
    }
}
