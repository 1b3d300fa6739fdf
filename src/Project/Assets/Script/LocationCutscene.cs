/*
 * Plays one Timeline cutscene inside an object tree that stays hidden until it is needed.
 * CutsceneRoutine shows the contents, switches every LocationCutsceneObjectModifier to cutscene
 * mode, fades in all child PlayerCameras, then counts frame time against the director's duration.
 * It starts the fade-out once the remaining time is within the fade-out length, and at the end
 * stops the director and hides the contents again. The static finders look up scene instances by
 * cutscene ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class LocationCutscene : MonoBehaviour
{
    public LocationCutsceneData cutsceneData;
    public GameObject contents;
    public PlayableDirector director;
    
    private PlayerCamera[] _cameras;

    public PlayerCamera[] _Cameras
    {
        get
        {
            // Cached after the first call, so cameras added later are missed. Under the default
            // inactive-object rule, a call made while contents are hidden caches an array without
            // their cameras.
            if (_cameras != null)
            {
                return _cameras;
            }
            _cameras = transform.GetComponentsInChildren<PlayerCamera>();
            return _cameras;
        }
    }
    
    

    void Start()
    {
        contents.SetActive(false);
    }

    public void SetContentsActive()
    {
        contents.SetActive(true);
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
    
    public void SetContentsInctive()
    {
        contents.SetActive(false);
        if (Application.isEditor && !Application.isPlaying)
        {
            LocationCutsceneObjectModifier.SetCutsceneAll(false);
        }
    }

    public bool GetContentIsActive()
    {
        return contents.activeSelf;
    }

    public IEnumerator CutsceneRoutine()
    {
        float fadeInDuration = cutsceneData.fadeInDuration;
        float fadeOutduration = cutsceneData.fadeOutDuration;

        // Contents are shown before _Cameras is first read in this routine, so cameras under them
        // can be found.
        contents.SetActive(true);
        LocationCutsceneObjectModifier.SetCutsceneAll(true);
        Setup studioSetup = FindObjectOfType<Setup>();
        if (studioSetup != null)
        {
            studioSetup.ApplyHeightFogMat();
        }
        
        for (int i = 0; i < _Cameras.Length; i++)
        {
            StartCoroutine(_Cameras[i].FadeRoutine(true, TorvaBexEasing.EaseType.Linear, fadeInDuration, false));
        }
        
        double duration = director.duration;
        double counter = 0;
        
        director.Play();
        bool startedFadeOut = false;
        // Example: duration 10 and fade-out 2 give 8; the fade-out starts on the first frame after
        // the counter passes 8. A fade-out at least as long as the cutscene starts it after the
        // first frame.
        double fadeOutStart = duration - fadeOutduration;
            
        // The counter uses scaled Time.deltaTime, not the director's own time. A duration of 0
        // skips the loop and resets at once.
        while (counter < duration)
        {
            counter += Time.deltaTime;
            yield return null;
            if (startedFadeOut == false && counter > fadeOutStart)
            {
                startedFadeOut = true;
                for (int i = 0; i < _Cameras.Length; i++)
                {
                    StartCoroutine(_Cameras[i].FadeRoutine(false, TorvaBexEasing.EaseType.Linear, fadeOutduration, false));
                }
            }
        }
        
        ResetCutscene();
    }

    public void ResetCutscene()
    {
        director.Stop();
        contents.SetActive(false);
    }

    public static LocationCutscene[] GetAllCutscenes()
    {
        return FindObjectsOfType<LocationCutscene>();
    }

    public static LocationCutscene FindCutscene(LocationCutsceneData data)
    {
        LocationCutscene[] cutscenes = GetAllCutscenes();
        for (int i = 0; i < cutscenes.Length; i++)
        {
            // Returns the first match by ID, or null if none; a null data throws.
            if (cutscenes[i].cutsceneData.cutsceneID == data.cutsceneID)
            {
                return cutscenes[i];
            }
        }

        return null;
    }
}
