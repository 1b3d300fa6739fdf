/*
 * Turns this object every frame so its forward axis points at the player camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	void Update () {
		transform.LookAt(RM.mechController.playerCamera.transform);
	}
}
