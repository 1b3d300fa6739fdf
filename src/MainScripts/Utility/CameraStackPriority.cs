/*
 * Registers the attached Camera with CameraManager on enable and unregisters it on disable, so
 * each toggle rebuilds the camera stack.
 */
using UnityEngine;

public class CameraStackPriority : MonoBehaviour {
    public int Priority = 0;
    public bool CanPromoteToBase;
    Camera cameraCache;

    void OnEnable() {
        cameraCache = GetComponent<Camera>();
        CameraManager.RegisterCamera(cameraCache, Priority, CanPromoteToBase);
    }


	void OnDisable() {
		CameraManager.UnregisterCamera(cameraCache);
	}
}
