/*
 * Adds the camera on the object named MenuCRTCamera to this object's URP camera stack. If that
 * object or either camera is absent, it retries every frame until the add succeeds.
 */
using ClockStone;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class AttachCRTCamera : MonoBehaviour
{
	bool GetCRTCamera()
	{
        GameObject t = GameObject.Find("MenuCRTCamera");
        if (t != null)
        {
            Camera crt = t.GetComponent<Camera>();
            Camera camera_to_overlay = GetComponent<Camera>();

            if (crt && camera_to_overlay != null)
            {
                var camera_data = camera_to_overlay.GetUniversalAdditionalCameraData();
                camera_data.cameraStack.Add(crt);
                return true;
            }
        }
        return false;
	} 

	bool success;

    void Start()
    {
        success = GetCRTCamera();
    }
	void Update()
    {
        if (success)
        {
            // Disabling stops Update, so the CRT camera is added to the stack only once.
            this.enabled = false;
        }
        else
        {
            success = GetCRTCamera();
        }
    }
}
