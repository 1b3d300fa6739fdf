/*
 * Serializes, on a Camera object, a default and an optimized DistanceCullingConfig plus a flag for
 * starting with the optimized one.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraDistanceCullingSettings : MonoBehaviour {
	[SerializeField]
	DistanceCullingConfig defaultDistanceCullingConfig;

	[SerializeField]
	DistanceCullingConfig optimizedDistanceCullingConfig;

	[SerializeField]
	bool startWithOptimized;
}
