/*
 * Each LateUpdate this drives three overlay renderers through their materials' "_Amount" property.
 * The fall overlay follows the camera's height, while the dash and stomp overlays snap to full
 * during the drifter's dash, telefrag or stomp and fade out afterwards. Start caches the property
 * ID and the material instances, then hides all three overlays.
 */
using UnityEngine;

public class PlayerCamOverlay : MonoBehaviour
{
	public Renderer fallOverlay;

	public Vector2 fallOverlayGradient = new Vector2(0f, 5f);

	private Material _fallMaterial;

	private int _amountID;

	public Renderer dashOverlay;

	public float dashDecaySpeed = 2f;

	private Material _dashMaterial;

	private float _dashAmount;

	public Renderer stompOverlay;

	public float stompDecaySpeed = 2f;

	private Material _stompMaterial;

	private float _stompAmount;

	private void Start()
	{
		_amountID = Shader.PropertyToID("_Amount");
		_fallMaterial = fallOverlay.material;
		_dashMaterial = dashOverlay.material;
		_stompMaterial = stompOverlay.material;
		SetFallOverlay(0f);
		SetDashOverlay(0f);
		SetStompOverlay(0f);
	}

	private void LateUpdate()
	{
		// With the default gradient (0, 5), the value is 0 at y ≥ -5 and 1 at y ≤ -10. For
		// example, y = -7.5 gives 0.5.
		SetFallOverlay(Mathf.Clamp01(Mathf.InverseLerp(-10f + fallOverlayGradient.y, -10f + fallOverlayGradient.x, base.transform.position.y)));
		// Holds the fall overlay at a fixed world rotation, whatever way the camera faces.
		fallOverlay.transform.rotation = Quaternion.identity;
		// Adding 1 and then clamping pins the value at 1 while the action lasts. Afterwards it
		// decays at dashDecaySpeed per second, so 2 takes it from full to zero in 0.5 s.
		_dashAmount += ((RM.drifter.GetIsDashing() || RM.drifter.GetIsTelefragging()) ? 1 : 0);
		_dashAmount = Mathf.Clamp01(_dashAmount);
		SetDashOverlay(TorvaBexEasing.EaseOutQuad(0f, 1f, _dashAmount));
		// The overlay is set before the decay, so a frame shows its pre-decay value. The value can
		// dip just below 0, and the next frame's Clamp01 brings it back to 0.
		if (_dashAmount >= 0f)
		{
			_dashAmount -= dashDecaySpeed * Time.deltaTime;
		}
		_stompAmount += (RM.drifter.GetIsStomping() ? 1 : 0);
		_stompAmount = Mathf.Clamp01(_stompAmount);
		SetStompOverlay(TorvaBexEasing.EaseOutQuad(0f, 1f, _stompAmount));
		if (_stompAmount >= 0f)
		{
			_stompAmount -= stompDecaySpeed * Time.deltaTime;
		}
	}

	private void SetFallOverlay(float value)
	{
		// Below 0.25 the overlay is hidden and its material is left unchanged.
		bool isVisible = value >= 0.25f;
		if (isVisible)
		{
			_fallMaterial.SetFloat(_amountID, value);
		}
		fallOverlay.gameObject.SetActive(isVisible);
	}

	private void SetDashOverlay(float value)
	{
		dashOverlay.gameObject.SetActive(value > 0f);
		_dashMaterial.SetFloat(_amountID, value);
	}

	private void SetStompOverlay(float value)
	{
		stompOverlay.gameObject.SetActive(value > 0f);
		_stompMaterial.SetFloat(_amountID, value);
	}
}
