/*
 * Each frame this rebuilds the transform's local position from a handheld sway layer plus a shake
 * layer, both built with Utils.GetShakeOffsetPosition. It then turns the transform toward a look
 * target that the handheld layer also sways. The amount fields are meant to be animated between 0
 * and 1, and ExecuteInEditMode makes the motion run in the editor as well. Each layer runs for one
 * more frame after its amount reaches zero, and then it stops writing to the transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerCamAnimHelper : MonoBehaviour
{
	[Header("Animatable Controls")]
	[Range(0f, 1f)]
	public float handheldAmount = 1f;

	[Range(0f, 1f)]
	public float shakeAmount = 1f;

	[Header("Handheld Settings")]
	public float handheldMaxDist = 1f;

	public float handheldFrequency = 1f;

	[Range(0f, 1f)]
	public float handheldRotationRatio = 1f;

	[Header("Shake Settings")]
	public float shakeMaxDist = 1f;

	public float shakeFrequency = 1f;

	private Vector3 m_localPosition = Vector3.zero;

	private Quaternion m_localRotation = Quaternion.identity;

	private Vector3 m_cameraTargetInternal = Vector3.zero;

	private float m_lastHandheldAmount;

	private float m_lastShakeAmount;

	private bool m_dirty;

	private void Update()
	{
		m_dirty = false;
		m_localPosition = Vector3.zero;
		m_localRotation = Quaternion.identity;
		// The second clause allows one final update at amount 0 after the layer was active.
		// m_lastHandheldAmount then becomes 0, so the block is skipped on later frames.
		if (handheldAmount > 0f || (handheldAmount <= 0f && m_lastHandheldAmount > 0f))
		{
			m_localPosition = UpdateLocalPositionHandheld(handheldAmount);
			m_cameraTargetInternal = UpdateCameraTargetInternalHandheld(handheldAmount);
			m_dirty = true;
			m_lastHandheldAmount = handheldAmount;
		}
		if (shakeAmount > 0f || (shakeAmount <= 0f && m_lastShakeAmount > 0f))
		{
			m_localPosition += UpdateLocalPositionShake(shakeAmount);
			m_dirty = true;
			m_lastShakeAmount = shakeAmount;
		}
		// When neither layer runs, the transform is left as it was last written.
		if (m_dirty)
		{
			base.transform.localPosition = m_localPosition;
			// Only the handheld layer refreshes the look target. When only shake runs, the last
			// stored point is reused, which is the world origin if handheld never ran.
			base.transform.LookAt(m_cameraTargetInternal, Vector3.up);
		}
	}

	private Vector3 UpdateLocalPositionHandheld(float amount)
	{
		return Utils.GetShakeOffsetPosition(Vector3.zero, handheldMaxDist, handheldFrequency, amount, 0f);
	}

	private Vector3 UpdateCameraTargetInternalHandheld(float amount)
	{
		// The base target lies along the parent's forward axis, at a distance from 20 (ratio 0) to
		// 0.1 (ratio 1). For example, ratio 0.5 gives 10.05 units. A nearer target turns the same
		// sway into a larger rotation.
		return Utils.GetShakeOffsetPosition(base.transform.parent.TransformPoint(Vector3.forward * Mathf.Lerp(20f, 0.1f, handheldRotationRatio)), handheldMaxDist, handheldFrequency, amount, 10f);
	}

	private Vector3 UpdateLocalPositionShake(float amount)
	{
		return Utils.GetShakeOffsetPosition(Vector3.zero, shakeMaxDist, shakeFrequency, amount, 0f);
	}
}
