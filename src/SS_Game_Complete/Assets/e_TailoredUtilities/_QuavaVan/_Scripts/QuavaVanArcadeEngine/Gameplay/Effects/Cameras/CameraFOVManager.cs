// The game's camera helpers: the field-of-view manager applying the player's base FOV, and the
// screen-space reflection effect that copies another camera's view.
using UnityEngine;

public class CameraFOVManager : MonoBehaviour
{
    public Camera targetCamera;

    private float _baseFOV = 60f;

    public void SetBaseFOV(float fov)
    {
        _baseFOV = fov;
        if (targetCamera == null)
        {
            targetCamera = GetComponent<Camera>();
        }
        if (targetCamera != null)
        {
            targetCamera.fieldOfView = _baseFOV;
        }
    }
}

public class ScreenReflectionFX : MonoBehaviour
{
    public Camera copyCamOverride;
}
