/*
 * Draws a hook and rope from the player camera to a target. SetZipline shows or hides them and can
 * run a two-phase attach animation in a coroutine. Once the animation amount reaches 1, Update
 * redraws the rope each frame with no noise. _attachAnimationAmount links the two and drives the
 * rope noise while the hook attaches.
 */
using System.Collections;
using UnityEngine;

public class Zipline : MonoBehaviour
{
	public Vector3 ropeCameraOffset = new Vector3(0f, -0.4f, 0f);

	public Vector2 hookShakeValues = new Vector2(0.075f, 5f);

	public Transform ziplineModel;

	public Transform ziplineRopeAttachPoint;

	public LineRenderer ziplineLine;

	public float ropeNoiseScale = 5f;

	public float attachAnimDuration = 1f;

	public Transform playerZiplineAttachPoint;

	public ParticleSystem ziplineDamageParticles;

	public ParticleSystem ziplineAttachParticles;

	public AnimationCurve ropeNoiseCurve;

	public AnimationCurve ropeNoiseCurveOverTime;

	private bool _isActive;

	private Vector3 _ziplineTargetPosition;

	private const int LINE_POSITION_COUNT = 30;

	private float _attachAnimationAmount;

	private Coroutine _ziplineAttachRoutine;

	public bool GetIsActive()
	{
		return _isActive;
	}

	private void Start()
	{
		ziplineLine.positionCount = 30;
		SetZipline(active: false, animate: false, Vector3.zero, Vector3.zero);
	}

	private void Update()
	{
		// Until attachment finishes, the coroutine draws the rope instead.
		if (_isActive && _attachAnimationAmount >= 1f)
		{
			UpdateRope(0f);
		}
	}

	private void UpdateRope(float noiseAmount)
	{
		Vector3 vector = Vector3.zero;
		for (int i = 0; i < 30; i++)
		{
			// Vertex i sits i/30 of the way from the camera plus ropeCameraOffset to the attach
			// point.
			vector = Vector3.Lerp(RM.mechController.playerCamera.transform.position + ropeCameraOffset, ziplineRopeAttachPoint.position, (float)i / 30f);
			// Noise is sampled at the animation amount times 5 and scaled by ropeNoiseScale, the
			// caller's amount and the curve value at this vertex.
			vector += Utils.GetPerlinNoiseVector3(_attachAnimationAmount * 5f) * ropeNoiseScale * noiseAmount * ropeNoiseCurve.Evaluate((float)i / 30f);
			ziplineLine.SetPosition(i, vector);
		}
	}

	public void SetZipline(bool active, bool animate, Vector3 targetPosition, Vector3 orientation)
	{
		// Stops any attach still running so that two routines never move the model at once.
		if (_ziplineAttachRoutine != null)
		{
			StopCoroutine(_ziplineAttachRoutine);
		}
		ziplineModel.gameObject.SetActive(active);
		ziplineLine.enabled = active;
		if (active)
		{
			_ziplineTargetPosition = targetPosition;
			ziplineModel.rotation = Quaternion.LookRotation(orientation, Vector3.up);
			// After facing orientation, the model rolls 45 degrees about its forward axis.
			ziplineModel.Rotate(Vector3.forward, 45f);
			if (animate)
			{
				_ziplineAttachRoutine = StartCoroutine(ZiplineAttachRoutine());
			}
			else
			{
				ziplineModel.position = _ziplineTargetPosition;
			}
		}
		_isActive = active;
	}

	private IEnumerator ZiplineAttachRoutine()
	{
		float timer = 0f;
		while (timer <= attachAnimDuration)
		{
			// In the first phase the hook flies from the camera to the target with an ease-in,
			// while the amount goes from 0 to 0.5.
			_attachAnimationAmount = timer / attachAnimDuration * 0.5f;
			ziplineModel.position = Vector3.Lerp(RM.mechController.playerCamera.transform.position + ropeCameraOffset, _ziplineTargetPosition, TorvaBexEasing.EaseInQuad(0f, 1f, timer / attachAnimDuration));
			UpdateRope(ropeNoiseCurveOverTime.Evaluate(_attachAnimationAmount));
			yield return null;
			timer += 1f * Time.deltaTime;
		}
		ziplineModel.position = _ziplineTargetPosition;
		ziplineAttachParticles.transform.position = ziplineRopeAttachPoint.position;
		ziplineAttachParticles.Play();
		timer = 0f;
		while (timer <= attachAnimDuration)
		{
			// In the second phase the hook stays put while the amount runs from 0.5 to 1.
			_attachAnimationAmount = timer / attachAnimDuration * 0.5f + 0.5f;
			UpdateRope(ropeNoiseCurveOverTime.Evaluate(_attachAnimationAmount));
			yield return null;
			timer += 1f * Time.deltaTime;
		}
		// Reaching 1 hands rope drawing over to Update.
		_attachAnimationAmount = 1f;
	}

	public void OnBreak()
	{
		ziplineDamageParticles.transform.position = ziplineRopeAttachPoint.position;
		ziplineDamageParticles.Play();
	}
}
