/*
 * Lets scene objects react to cutscenes by showing or hiding their children, depending on the
 * chosen behavior. SetCutsceneAll finds every modifier and pushes one cutscene flag to all of
 * them. Each modifier also reads MainMenu's dialogue state on Awake.
 */
using UnityEngine;

public class LocationCutsceneObjectModifier : MonoBehaviour
{
    public enum Behavior
    {
        SetActiveDuringCutscene,
        SetInactiveDuringCutscene
    }
    
    public Behavior _behavior;
    
    private static LocationCutsceneObjectModifier[] _locationCutsceneObjectModifiers;

    void Awake()
    {
        if (MainMenu.Instance() != null)
        {
            SetCutscene(MainMenu.Instance().GetIsPlayingDialogue());
        }
    }

    public void SetCutscene(bool cutsceneActive)
    {
        switch (_behavior)
        {
            case Behavior.SetActiveDuringCutscene:
                SetActive(cutsceneActive);
                break;
            case Behavior.SetInactiveDuringCutscene:
                SetActive(!cutsceneActive);
                break;
        }
    }

    private void SetActive(bool active)
    {
        // Skips modifiers whose own object is inactive in the hierarchy, so their children keep
        // their state.
        if ((gameObject == null) || (!gameObject.activeInHierarchy) || (transform == null))
        {
            return;
        }
        // Only the children are toggled, so the modifier's own object stays active and
        // FindObjectsOfType can still find it.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }

    public static void SetCutsceneAll(bool cutsceneActive)
    {
        // The list is searched again on every call, so new modifiers are included.
        _locationCutsceneObjectModifiers = FindObjectsOfType<LocationCutsceneObjectModifier>();
        if (_locationCutsceneObjectModifiers != null && _locationCutsceneObjectModifiers.Length > 0)
        {
            for (int i = 0; i < _locationCutsceneObjectModifiers.Length; i++)
            {
                _locationCutsceneObjectModifiers[i].SetCutscene(cutsceneActive);
            }
        }
    }
}
