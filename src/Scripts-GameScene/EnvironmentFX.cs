/*
 * Drives timed lighting events on a directional light: each event scales the light's starting
 * intensity by its curve over its duration, then restores it. One-shot events are played by ID and
 * restart any running animation. Schedules marked playOnStart loop from OnEnable: each waits a
 * random interval, then plays its next event only if no animation is running. Both paths share
 * _playEventRoutine, which is set while an event animates, and OnDisable stops every routine and
 * restores the light.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentFX : MonoBehaviour
{
    public Light directionalLight;
    /// <summary>
    /// Captured in Start and used as both the base and the reset value for every event, so all
    /// animation is relative to it.
    /// </summary>
    float directionalLightStartingIntensity;
    public EnvironmentFXEventSchedule[] eventSchedules;
    public EnvironmentFXEvent[] fxEventOneShots;

    bool _cancelCoroutineTrigger;

    Coroutine _playEventRoutine;

    // Start is called before the first frame update
    void Start()
    {
        RM.environmentFX = this;
        directionalLightStartingIntensity = directionalLight.intensity;
    }

    public void PlayEvent(string eventID)
    {
        // Every one-shot with a matching ID is played, and each still plays its sound, but each
        // call restarts the animation, so only the last match keeps running.
        for (int i = 0; i < fxEventOneShots.Length; i++)
        {
            if (fxEventOneShots[i].eventID == eventID)
            {
                PlayEvent(fxEventOneShots[i]);
            }
        }
    }

    public void PlayEvent(EnvironmentFXEvent newEvent)
    {
        // Stopping the running animation first keeps two routines from writing the intensity at
        // once.
        if (_playEventRoutine != null)
        {
            StopCoroutine(_playEventRoutine);
        }
        _playEventRoutine = StartCoroutine(PlayEventRoutine(newEvent));
    }

    IEnumerator PlayEventRoutine(EnvironmentFXEvent newEvent)
    {
        newEvent.OnPlayEvent();
        float timer = 0.0f; 
        while(timer <= newEvent.directionalLightAnimationDuration)
        {
            // t is taken before the timer advances, so the first frame samples the curve at 0; a
            // 2-second event walks t from 0 up to about 1.
            float t = timer / newEvent.directionalLightAnimationDuration; //from 0 to 1
            timer += Time.deltaTime * 1f;
            directionalLight.intensity = newEvent.GetIntensityAtValue(t, directionalLightStartingIntensity);
            yield return null;
        }
        directionalLight.intensity = directionalLightStartingIntensity; //reset to always 
        // Clearing the handle lets schedules play events again.
        _playEventRoutine = null;
    }

    public void StartEventSchedule(EnvironmentFXEventSchedule newSchedule)
    {
        StartCoroutine(PlayEventScheduleRoutine(newSchedule));
    }

    IEnumerator PlayEventScheduleRoutine(EnvironmentFXEventSchedule newSchedule)
    {
        while(true)
        {
            float timer = 0.0f;
            float nextEventTime = newSchedule.GetRandomEventTime();

            while(timer <= nextEventTime)
            {
                timer += Time.deltaTime * 1f;
                yield return null;
            }

            EnvironmentFXEvent fx = newSchedule.GetNextEvent();
            if (_playEventRoutine == null) //only play if main light isn't already animating
            {
                _playEventRoutine = StartCoroutine(PlayEventRoutine(fx));
            }

            // The schedule waits the event's duration even when the event was skipped, so its gap
            // between events is always the random delay plus that duration.
            yield return new WaitForSeconds(fx.directionalLightAnimationDuration); //always wait till end of animation before proceeding
        }
    }

    private void OnEnable()
    {
        // Because schedules start here, re-enabling the component restarts each one after
        // OnDisable stopped them.
        for (int i = 0; i < eventSchedules.Length; i++)
        {
            if (eventSchedules[i].playOnStart)
            {
                StartEventSchedule(eventSchedules[i]);
            }
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        if (_playEventRoutine != null)
        {
            directionalLight.intensity = directionalLightStartingIntensity;
            _playEventRoutine = null;
        }
    }
}
