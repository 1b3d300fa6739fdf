/*
 * Records where the player stood and which way the camera faced when the portal opens.
 * ResurrectPlayer then teleports the player back there and closes the portal.
 */
using UnityEngine;

public class ResurrectionPortal : MonoBehaviour
{
	public Transform portalHolder;

	public Renderer portalRenderer;

	private bool _isActive;

	private Vector3 _playerPosition;

	private Vector3 _cameraRotation;

	private void Start()
	{
		SetActive(active: false);
		// Stays hidden and inactive until SpawnPortal.
		SetVisible(visible: false, force: true);
	}

	private void SetActive(bool active)
	{
		_isActive = active;
	}

	private void SetVisible(bool visible, bool force)
	{
		portalHolder.gameObject.SetActive(visible);
	}

	public bool GetIsActive()
	{
		return _isActive;
	}

	public void SpawnPortal(Vector3 playerPosition, Vector3 cameraRotation)
	{
		_playerPosition = playerPosition;
		_cameraRotation = cameraRotation;
		SetVisible(visible: true, force: false);
		SetActive(active: true);
		// Placed one unit below the stored player position.
		base.transform.position = playerPosition - Vector3.up;
		AudioController.Play("RESURRECT_PORTAL_OPEN");
		// Opening fades in from red, and resurrecting uses a white fade.
		RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.red, 0.25f);
		RM.ui.SetResurrectIndicator(true);
	}

	public void ResurrectPlayer()
	{
		TripwireWeapon.CancelTripRoutines();
		RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.white, 0.666f);
		RM.drifter.Teleport(_playerPosition, noBlink: false);
		// Only the stored yaw is restored, and pitch is reset to level.
		RM.drifter.mouseLookX.SetRotationX(_cameraRotation.y);
		RM.drifter.mouseLookY.SetRotationY(0f);
		SetVisible(visible: false, force: false);
		SetActive(active: false);
		AudioController.Play("RESURRECT_PORTAL_USE");
		RM.mechController.TriggerInvincibilityTimer();
		RM.ui.SetResurrectIndicator(false);
	}
}
