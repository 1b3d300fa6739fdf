/*
 * Enables the image-effect antialiasing component when the aa2 preference is above zero; call
 * Refresh after that preference changes.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class AntialiasingHelper : MonoBehaviour
{
	public Antialiasing _antialiasing;
	void Start() {
		Refresh();
	}
	public void Refresh() {
		_antialiasing.enabled = (GameDataManager.prefs.aa2 > 0);
	}
}
