/*
 * Each instance is one 3D background set for a single LocationData, switched on and off by
 * LocationBGManager through SetState. Any state other than None shows the contents, resets the rig
 * camera and starts a fade-in; afterwards, LateUpdate hides the contents on every frame in which
 * the dialogue screen is playing a cutscene. In the editor outside play mode, SetContentsActive
 * also previews cutscene objects and height fog.
 */
using UnityEngine;

public class LocationBGRig : MonoBehaviour
{
    public GameObject contents;
    public PlayerCamera rigCamera;
    public Transform rigCameraHolder;
    
    private LocationBGManager.State _currentState;

    public LocationData location;

    private const float DEFAULT_FAR_CLIP_PLANE = 5000f;
    
    void Start()
    {
        SetState(LocationBGManager.State.None);
    }

    public void SetContentsActive()
    {
        contents.SetActive(true);
        // True only in edit mode, so this preview never runs in a build or during play.
        if (Application.isEditor && !Application.isPlaying)
        {
            LocationCutsceneObjectModifier.SetCutsceneAll(true);
            Setup studioSetup = FindObjectOfType<Setup>();
            if (studioSetup != null)
            {
                studioSetup.ApplyHeightFogMat();
            }
        }
    }
    
    public void SetContentsInactive()
    {
        contents.SetActive(false);
    }

    public bool GetContentIsActive()
    {
        return contents.activeSelf;
    }

    public void SetState(LocationBGManager.State newState)
    {
        _currentState = newState;
        // LateUpdate can override this on the next frame while a cutscene plays.
        contents.SetActive(_currentState != LocationBGManager.State.None);
        
        switch (newState)
        {
            case LocationBGManager.State.Location:
                ApplyDefaultCameraSettings();
                LocationFadeIn();
                break;
            case LocationBGManager.State.Dialogue:
                ApplyDefaultCameraSettings();
                LocationFadeIn();
                break;
        }
    }

    public void LocationFadeIn()
    {
        // The coroutine belongs to this rig, so it stops if the rig's GameObject is disabled.
        StartCoroutine(rigCamera.FadeRoutine(true, TorvaBexEasing.EaseType.Linear, 0.4f, false));
    }

    public void LocationBlackout()
    {
        // Sets full fader opacity at once, with no coroutine.
        rigCamera.SetFaderOpacity(1);
    }

    public void ApplyDefaultCameraSettings()
    {
        rigCamera.cam.farClipPlane = DEFAULT_FAR_CLIP_PLANE;
        Setup studioSetup = FindObjectOfType<Setup>();
        if (studioSetup != null)
        {
            studioSetup.ApplyHeightFogMat();
        }

    }

    void LateUpdate()
    {
        switch (_currentState)
        {
            // In None, the contents keep whatever active flag was last set.
            case LocationBGManager.State.None:
                break;
            
            case LocationBGManager.State.Location:
                contents.SetActive(!MainMenu.Instance()._screenDialogue.IsPlayingCutscene);
                break;
            
            case LocationBGManager.State.Dialogue:
                contents.SetActive(!MainMenu.Instance()._screenDialogue.IsPlayingCutscene);
                break;
        }
    }

    private void OnValidate()
    {
        if (location != null)
        {
            // OnValidate runs when values change in the editor, so the object's name follows the
            // assigned location's ID.
            name = string.Format("LocationBGRig_{0}", location.locationID);
        }
    }
}
