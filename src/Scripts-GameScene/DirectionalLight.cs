/*
 * Keeps the scene's sun light at a stored canonical rotation in the editor, unless a
 * DirectionalLightOverride in the scene is steering it. With editMode on, the light can be rotated
 * freely, and SaveCanonicalRotation stores the new rotation and leaves edit mode. With editMode
 * off, Update in the editor snaps any drift back to the stored rotation. The override is found by
 * scene search and cached, and its bypass flag makes it count as absent. Gizmos label the light's
 * state and flag unsaved edits.
 */
using UnityEngine;

[RequireComponent(typeof(Light))][ExecuteInEditMode]
public class DirectionalLight : MonoBehaviour
{
    public bool editMode;
    private Light _light;
    public Light _Light
    {
        get
        {
            if (_light != null)
                return _light;
            _light = GetComponent<Light>();
            return _light;
        }
    }
    public Quaternion _canonicalRotation; // only if not an override sunlight

    private DirectionalLightOverride _override;
    public DirectionalLightOverride Override
    {
        get
        {
            if (_override != null)
                return _override;
            // The cache only holds a non-null result, so the scene search runs again on each
            // access while no override exists.
            _override = FindObjectOfType<DirectionalLightOverride>();
            return _override; //will return null if there is no override
        }
    }

    /// <summary>
    /// True only in the editor outside play mode, with edit mode on and no active override; for
    /// example, an override with bypass unchecked makes this false.
    /// </summary>
    public bool IsSaveButtonActive()
    {
        if (Application.isEditor && !Application.isPlaying && editMode && (Override == null || Override.bypass))
        {
            return true;
        }
        
        return false;
    }

    public bool GetIsOverridden()
    {
        return Override != null && Override.bypass == false;
    }

    public void SaveCanonicalRotation()
    {
        _canonicalRotation = transform.rotation;
        editMode = false;
    }

    public void SetCanonicalRotation()
    {
        transform.rotation = _canonicalRotation;
    }

    void Start()
    {
        // The component runs in edit mode, so the saved rotation is applied on start in the editor
        // as well as in play mode.
        SetCanonicalRotation();
    }

    void Update()
    {
        //we need to use Update and not OnValidate because OnValidate happens after update
        bool applyUpdate = Application.isEditor && !Application.isPlaying && !editMode;
        // The 0.001-degree tolerance keeps float noise from causing a write every frame; when an
        // override is active, it owns the rotation and the snap is skipped.
        if (applyUpdate && Quaternion.Angle(_canonicalRotation, transform.rotation) > 0.001f)
        {
            if (Override == null || Override.bypass)
            {
                SetCanonicalRotation();
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        string directedText = "Normal";
        if (GetIsOverridden())
        {
            Gizmos.color = Color.red;
            directedText = "Overriden";
        }
        else if(Override != null && Override.bypass)
        {
            Gizmos.color = Color.green;
            directedText = "Normal (Bypassed)";
        }

        Utils.DrawText(GUI.skin, directedText , transform.position + Vector3.up, Gizmos.color, fontSize: 12, yOffset: 2f);

        if (editMode)
        {
            string currentText = "Edit Mode";
            Gizmos.color = Color.green;
            // Uses the same tolerance as Update: any rotation more than 0.001 degrees from the
            // saved one counts as unsaved.
            if (Quaternion.Angle(_canonicalRotation, transform.rotation) > 0.001f)
            {
                Gizmos.color = Color.red;
                currentText += " (Unsaved Changes)";
            }

            Utils.DrawText(GUI.skin, currentText, transform.position + Vector3.up * 1.2f, Gizmos.color, fontSize: 12, yOffset: 3f);
        }
    }

    /// <summary>
    /// Any inspector change turns edit mode off, whether or not the light is overridden.
    /// </summary>
    private void OnValidate()
    {
        if (GetIsOverridden())
        {
            editMode = false;
        }
        editMode = false;
    }

    //Reset is only called if the component is "reset" by pressing the reset button in the inspector, or by adding the component
    private void Reset()
    {
        // Reset runs when the component is added, so the light's current rotation becomes the
        // canonical one right away.
        _light = GetComponent<Light>();
        SaveCanonicalRotation();
    }
}
