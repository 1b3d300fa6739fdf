/*
 * Each LateUpdate, turns this object to face the first active PlayerCamera, which is cached until
 * it goes inactive.
 */
using UnityEngine;

public class BillboardHelper : MonoBehaviour {

	PlayerCamera[] m_playerCameras;
	PlayerCamera m_activePlayerCamera;

	/// <summary>
	/// FindObjectsOfType runs only while the array is missing or empty. It skips inactive objects,
	/// so cameras that are inactive at that moment are not seen later. A cached camera that goes
	/// inactive triggers a rescan of the stored array.
	/// </summary>
	public PlayerCamera playerCamera {
		get {
			if (m_playerCameras != null && m_playerCameras.Length > 0) {
				if (m_activePlayerCamera != null) {
					if (m_activePlayerCamera.gameObject.activeInHierarchy) {
						return m_activePlayerCamera;
					}
					m_activePlayerCamera = GetFirstActivePlayerCameraFromList();
					return m_activePlayerCamera;
				}
				m_activePlayerCamera = GetFirstActivePlayerCameraFromList();
				return m_activePlayerCamera;
			}
			m_playerCameras = FindObjectsOfType<PlayerCamera>();
			m_activePlayerCamera = GetFirstActivePlayerCameraFromList();
			return m_activePlayerCamera;
		}
	}

	PlayerCamera GetFirstActivePlayerCameraFromList() {
		PlayerCamera value = null;
		for (int i = 0; i < m_playerCameras.Length; i++) {
			if (m_playerCameras[i].gameObject.activeInHierarchy) {
				value = m_playerCameras[i];
				break;
			}
		}
		return value;
	}

	public void LateUpdate () {
		if (playerCamera != null) {
			transform.LookAt(playerCamera.transform);
		}
	}
}
