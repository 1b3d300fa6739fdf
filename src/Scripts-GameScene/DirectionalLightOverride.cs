/*
 * Makes the scene's DirectionalLight follow this object's rotation. Awake copies it once, and in
 * the editor outside play mode Update copies it every frame, so rotating this object moves the sun
 * live. Checking bypass stops the copying, and DirectionalLight then treats this override as
 * absent. The light is found by scene search and cached, and each lookup that finds none logs a
 * warning.
 */
using UnityEngine;

//Description: So that the sunlight rotation always follows this object.

[ExecuteInEditMode]
public class DirectionalLightOverride : MonoBehaviour
{
    [Tooltip("Check this if you don't want to override the light direction using this component.")]
    public bool bypass;
    
    private DirectionalLight _sunlight;
    public DirectionalLight SunLight
    {
        get
        {
            if (_sunlight != null)
                return _sunlight;

            _sunlight = FindObjectOfType<DirectionalLight>();
            
            if (_sunlight == null)
            {
                Debug.LogWarning("Warning! You must add the DirectionalLight component to the sun light in your Environment Scene before you can use this override component.");
            }
            return _sunlight;
        }
    }
    void Awake()
    {
        UpdateLight();
    }

    // Update is called once per frame
    void Update()
    {
        if(Application.isEditor && !Application.isPlaying)
        {
            UpdateLight();
        }
    }

    void UpdateLight()
    {
        // With no light in the scene nothing is written, so the warning from SunLight is the only
        // effect.
        if (SunLight != null && !bypass)
        {
            SunLight.transform.rotation = transform.rotation;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        if (!bypass)
        {
            // The arrow shows the direction the sun will face, drawn two units along this object's
            // forward axis.
            Utils.DrawArrowRay(transform.position, transform.forward * 2f, arrowWidth: 0.25f, arrowHeadAngle: 20);
        }
        else
        {
            Utils.DrawText(GUI.skin, "Bypass", transform.position + Vector3.up, Gizmos.color, fontSize: 12, yOffset: 2f);
        }

        Gizmos.DrawWireSphere(transform.position, 0.1f); //center of sun sphere.
    }

    void Reset()
    {
        name = "Directional Light Override";
    }
}
