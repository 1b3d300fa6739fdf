/*
 * Data assets for lighting events. An event holds a light curve, a duration and an optional sound.
 * A schedule picks among its events at random after a random delay, and avoids the same event
 * twice in a row when it has more than one.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EnvironmentFXEvent : ScriptableObject
{
    public string eventID;
    public AnimationCurve directionalLightAnimation;
    public float directionalLightAnimationDuration;
    public string audioID = "";

    public float GetIntensityAtValue(float t, float originalIntensity)
    {
        // The curve value multiplies the base intensity; a curve value of 0.5 on a base of 2 gives
        // 1.
        return directionalLightAnimation.Evaluate(t) * originalIntensity;
    }

    public void OnPlayEvent()
    {
        if(audioID != "")
        {
            AudioController.Play(audioID);
        }
    }
}

[CreateAssetMenu]
public class EnvironmentFXEventSchedule : ScriptableObject
{
    public bool playOnStart = true;
    public EnvironmentFXEvent[] fxEvents;
    public Vector2 timeBetweenEventRange = new Vector2(1f, 1f);
    /// <summary>
    /// Scratch list, cleared and refilled on each pick.
    /// </summary>
    List<int> viableIndices = new List<int>();

    /// <summary>
    /// -1 means no event has been picked yet, so the first pick may choose any index.
    /// </summary>
    int _lastIndex = -1;

    public float GetRandomEventTime()
    {
        // With the default range of (1, 1), the delay is always one second.
        return Random.Range(timeBetweenEventRange.x, timeBetweenEventRange.y);
    }

    public EnvironmentFXEvent GetNextEvent()
    {
        viableIndices.Clear();
        for (int i = 0; i < fxEvents.Length; i++)
        {
            // With three events and a last index of 1, the candidates are 0 and 2; a single event
            // is always kept, so the list is never empty.
            if (i != _lastIndex || fxEvents.Length == 1)
            {
                viableIndices.Add(i);
            }
        }

        int index = viableIndices[Random.Range(0, viableIndices.Count)];
        _lastIndex = index;
        return fxEvents[index];
    }
}
