/*
 * Asset describing a hub location: display text, background type and sprite, in-game scenes, an
 * exit location with an exit HubAction and its flag, audio settings and dialogue camera framing.
 */
using UnityEngine;

[CreateAssetMenu]
public class LocationData : ScriptableObject
{
    public enum LocationAestheticsType {
        TextureBG = 0,
        /// <summary>
        /// SplashScreen has the same value as TextureBG, so IsTextureBG returns true for either and
        /// Unity stores them identically.
        /// </summary>
        SplashScreen = TextureBG,
        IngameBG = 10
    }

    public string locationID;
    public string locationName;
    public string goToLocationKey;

    [Tooltip("This is when someone hovers on a button")]
    public string[] actionDescriptions;
    public LocationAestheticsType locationType;
    public Sprite background;

    public LocationBGManager.VFX vfx;

    public SceneField ingameLevelScene;
    public SceneField ingameEnvironmentScene;

    public LocationData exitLocation;
    public bool playHubActionOnExit;

    public HubAction hubActionOnExit;
    public bool noMusic = false;
    
    // music & SFX
    public string musicID = "";
    public string ambienceID = "";
    public string transitionSFXOverride_Enter;
    public string transitionSFXOverride_Exit;

    public bool IsTextureBG()
    {
        return locationType == LocationAestheticsType.TextureBG;
    }

    public bool IsIngameBG()
    {
        return locationType == LocationAestheticsType.IngameBG;
    }

    /// <summary>
    /// Declared after the methods, but still serialized like the other public fields.
    /// </summary>
    public Vector3 bgCameraDialoguePosition = Vector3.zero;
    public float bgCameraDialogueOrthoSize = 4.5f;
}
