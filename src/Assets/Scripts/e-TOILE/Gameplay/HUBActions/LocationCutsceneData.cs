/*
 * Asset pairing a location with a cutscene ID and fade-in and fade-out durations.
 */
using UnityEngine;

[CreateAssetMenu]
public class LocationCutsceneData : ScriptableObject
{
    public LocationData location;
    public string cutsceneID = "";
    public float fadeInDuration = 0.3f;
    public float fadeOutDuration = 0.3f;
}
