/*
 * Writes the real time since startup into a shader float every frame, on a material owned by this
 * object, so the effect keeps animating regardless of time scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUpdateMaterialTime : MonoBehaviour
{
	public string timeShaderID = "_Time";

	public Image img; 
	public RawImage rawImg; 
	public Renderer meshRenderer; 

	int _timeShaderID;
	Material _mat;
	void Start() {
		_timeShaderID = Shader.PropertyToID(timeShaderID);

		// Only the first assigned target among Image, RawImage and Renderer is used. UI materials
		// are instantiated so the shared asset stays unchanged.
		if (img) {
			_mat = Instantiate(img.material);
			img.material = _mat;
		} else if (rawImg) {
			_mat = Instantiate(rawImg.material);
			rawImg.material = _mat;
		} else if (meshRenderer) {
			_mat = meshRenderer.material;
		}
	}

	/// <summary>
	/// Recomputes the property ID when the name is edited in the Inspector.
	/// </summary>
	void OnValidate() {
		_timeShaderID = Shader.PropertyToID(timeShaderID);
	}
	void Update() {
		if (gameObject.activeInHierarchy && _mat != null) {
			_mat.SetFloat(_timeShaderID, Time.realtimeSinceStartup);
		}
	}
}
