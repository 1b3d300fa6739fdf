/*
 * Bobs this transform up and down while the player walks on the ground, and lets other code shake
 * it. Update sets the vertical target of positionSpring from the sine of a timer, steps the
 * spring, and writes the sprung position back as localPosition. The Shake methods push the
 * spring's current position away from its target, and later Updates pull it back.
 */
using UnityEngine;

public class HeadBob : MonoBehaviour
{
	FirstPersonDrifter drifter;
	
	private float timer = 0.0f;
	public float bobbingSpeed = 0.25f;
	public float bobbingAmount = 0.05f;
	public float midpoint = 0.6f;
	public float offset = 1f;
	
	public SpringVector3 positionSpring;
	
	const float SHAKE_MODIFIER = 0.33f;
	
	void Start()
	{
		drifter = transform.GetComponentInParent<FirstPersonDrifter>();

		positionSpring.TargetValue = Vector3.zero;
		positionSpring.CurrentPos = Vector3.zero;
	}

	public Vector3 GetWorldPositionUnmodified()
	{
		return transform.parent.TransformPoint(new Vector3(0, midpoint, 0));
	}

	void Update() 
	{
		float waveslice = 0.0f;
		
		float horizontal = GameInput.Instance.GetAxis(GameInput.GameActions.MoveHorizontal, GameInput.InputType.Game);
		float vertical = GameInput.Instance.GetAxis(GameInput.GameActions.MoveVertical, GameInput.InputType.Game);

		if (!RM.GetAcceptInput())
		{
			horizontal = 0f;
			vertical = 0f;
		}

		if (Mathf.Abs(horizontal) == 0 && Mathf.Abs(vertical) == 0) 
		{
			timer = 0.0f;
		}
		else if(drifter.GetIsGrounded() && drifter.GetIsMovingInSpace())
		{
			waveslice = Mathf.Sin(timer);
			// The timer advances bobbingSpeed radians per Update call rather than per second. At
			// 0.25, one bob cycle takes about 25 frames.
			timer = timer + bobbingSpeed;
			if (timer > Mathf.PI * 2) 
			{
				timer = timer - (Mathf.PI * 2);
			}
		}
		
		if (waveslice != 0) 
		{
			float translateChange = waveslice * bobbingAmount;
			
			// Amplitude scales with combined stick deflection, capped at 1: inputs of 0.5 and 0.3
			// give 0.8 of bobbingAmount.
			translateChange = Mathf.Clamp(Mathf.Abs(horizontal) + Mathf.Abs(vertical), 0f, 1f) * translateChange;
			
			Vector3 targetPos = positionSpring.TargetValue;
			targetPos.y = midpoint + translateChange * Time.timeScale;
			positionSpring.TargetValue = targetPos;
		} 
		else 
		{
			Vector3 targetPos = positionSpring.TargetValue;
			targetPos.y = midpoint;
			positionSpring.TargetValue = targetPos;
		}

		positionSpring.Update();

		// Flip direction back around into local space.
		transform.localPosition = transform.parent.InverseTransformDirection(positionSpring.CurrentPos);
	}
	
	public void Shake(float shakeAmount, bool shakePortrait = true)
	{
		Vector3 thisShakeDirection = Random.onUnitSphere;

		// Kicks the current position off target along a random unit direction. The spring's own
		// Update then pulls it back.
		positionSpring.CurrentPos += thisShakeDirection * shakeAmount * SHAKE_MODIFIER;

		if (shakePortrait)
			RM.ui.portraitUI.ShakePortrait(thisShakeDirection, shakeAmount * SHAKE_MODIFIER);
	}
	
	public void ShakeDirection(Vector3 shakeDirection, float shakeAmount, bool shakePortrait = true)
	{
		positionSpring.CurrentPos += shakeDirection * shakeAmount * SHAKE_MODIFIER;

		if (shakePortrait)
			RM.ui.portraitUI.ShakePortrait(shakeDirection, shakeAmount * SHAKE_MODIFIER);
	}

	/// <summary>
	/// Overwrites the current position outright each call, so a continuous shake needs a call every
	/// frame.
	/// </summary>
	public void ShakeUpdate(float shakeDistance, float shakeSpeed, float shakeAmount)
	{
		positionSpring.CurrentPos = Utils.GetShakeOffsetPosition(positionSpring.TargetValue, shakeDistance, shakeSpeed, shakeAmount);
	}
}
