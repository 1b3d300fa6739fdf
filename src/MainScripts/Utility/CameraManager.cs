/*
 * Keeps a static list of cameras with priorities and rebuilds the Universal Render Pipeline camera
 * stack after every register or unregister call. UpdateCameraStack sorts the list by ascending
 * priority and picks one enabled base camera. ApplyCameraStack then puts each enabled camera of
 * higher priority on that base's stack as an overlay and clears the stacks of Base cameras below
 * it. Promotable cameras switch between Base and Overlay as the chosen base changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public static class CameraManager {
    /// <summary>
    /// Sorted by ascending priority after each UpdateCameraStack, with at most one entry per
    /// camera.
    /// </summary>
    static List<CameraPriority> Cameras = new List<CameraPriority>(capacity:5);

    struct CameraPriority {
        public Camera Camera;
        public int Priority;
        public bool CanPromoteToBase;
    }

    public static void RegisterCamera(Camera camera, int priority, bool canPromoteToBase) {
        UniversalAdditionalCameraData universalAdditionalCameraData = camera.GetUniversalAdditionalCameraData();

        // An already listed camera has its entry replaced, so registering twice updates its
        // priority and flag instead of adding a duplicate.
        int index = Cameras.FindIndex(x => x.Camera == camera);

        CameraPriority camPriority = new CameraPriority {
            CanPromoteToBase = canPromoteToBase,
            Priority = priority,
            Camera = camera,
        };

		// Antialiasing is set only on cameras that are already Base when they register, taken from
		// the player preference.
		if (universalAdditionalCameraData.renderType == CameraRenderType.Base) {
            if (GameDataManager.prefs.mainCameraAA) {
                universalAdditionalCameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                universalAdditionalCameraData.antialiasingQuality = AntialiasingQuality.High;
            } else {
                universalAdditionalCameraData.antialiasing = AntialiasingMode.None;
            }
		}

        if (index < 0) {
            Cameras.Add(camPriority);
		} else {
			Cameras[index] = camPriority;
		}

		UpdateCameraStack();
    }

	public static void UnregisterCamera(Camera camera) {
		UniversalAdditionalCameraData universalAdditionalCameraData = camera.GetUniversalAdditionalCameraData();

		int index = Cameras.FindIndex(x => x.Camera == camera);

		if (index >= 0) {
			Cameras.RemoveAt(index);
		}

		UpdateCameraStack();
	}

	public static void UpdateCameraStack() {
		if (Cameras.Count > 0) {
			// Cameras with equal priority have no guaranteed order after this sort.
			Cameras.Sort(delegate (CameraPriority x, CameraPriority y) {
				return x.Priority - y.Priority;
			});

			int baseIndex = -1;
			UniversalAdditionalCameraData baseCameraData = null;

			// Walks from highest priority down. An enabled, non-promotable camera that is already
			// Base wins at once. Otherwise the last enabled promotable camera seen, which is the
			// lowest-priority one, becomes base. Example: A (0, promotable), B (5, promotable) and
			// C (10, Overlay, not promotable) give A as base, with B then C on its stack.
			for (int i = Cameras.Count - 1; i >= 0; i--) {
				Camera camera = Cameras[i].Camera;
				if (!camera.enabled) {
					continue;
				}

				if (Cameras[i].CanPromoteToBase) {
					baseIndex = i;
					baseCameraData = camera.GetUniversalAdditionalCameraData();
				} else {
					UniversalAdditionalCameraData cameraData = camera.GetUniversalAdditionalCameraData();
					if (cameraData != null && cameraData.renderType == CameraRenderType.Base) {
						ApplyCameraStack(i, cameraData);
						baseCameraData = null;
						baseIndex = -1;
                        break;
					}
				}
			}

			// Reached with a value only when no fixed Base camera was found. If no enabled
			// promotable camera exists either, no stack is touched.
			if (baseCameraData != null) {
				if (baseCameraData.renderType != CameraRenderType.Base) {
					baseCameraData.renderType = CameraRenderType.Base;
				}

				ApplyCameraStack(baseIndex, baseCameraData);
			}
		}
    }

	static void ApplyCameraStack(int cameraIndex, UniversalAdditionalCameraData baseCameraData) {
		baseCameraData.cameraStack.Clear();

		for (int i = cameraIndex + 1; i < Cameras.Count; i++) {
			CameraPriority camPriority = Cameras[i];
			Camera camera = camPriority.Camera;
			if (!camera.enabled) {
				continue;
			}

			UniversalAdditionalCameraData cameraData = camera.GetUniversalAdditionalCameraData();
			if (camPriority.CanPromoteToBase && cameraData.renderType == CameraRenderType.Base) {
				cameraData.renderType = CameraRenderType.Overlay;
			}

			baseCameraData.cameraStack.Add(camera);
		}

		for (int i = cameraIndex - 1; i >= 0; i--) {
			CameraPriority camPriority = Cameras[i];
			UniversalAdditionalCameraData cameraData = camPriority.Camera.GetUniversalAdditionalCameraData();
			if (cameraData != null && cameraData.renderType == CameraRenderType.Base) {
				cameraData.cameraStack.Clear();
				if (camPriority.CanPromoteToBase) {
					cameraData.renderType = CameraRenderType.Overlay;
				}
			}
		}
	}

	static void DebugLogStack() {
		for (int i = 0; i < Cameras.Count; i++) {
			CameraPriority camPriority = Cameras[i];
		}
	}
}
