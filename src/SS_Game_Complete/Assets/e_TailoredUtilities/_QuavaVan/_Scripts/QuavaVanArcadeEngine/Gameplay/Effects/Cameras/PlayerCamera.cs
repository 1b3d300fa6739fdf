/*
 * Applies graphics preferences to the player camera and drives a full-screen fader. Setup runs
 * once, from Start or from the first FadeRoutine, whichever comes first: it clears the fader and
 * loads prefs. LoadPrefs sets ambient occlusion, the base FOV and URP
 * post-processing/antialiasing, and LoadPrefsForAllPlayerCameras reapplies these to each active
 * PlayerCamera. FadeRoutine is a coroutine that eases the fader opacity over time. OnEnable
 * registers this camera with the scene's ScreenReflectionFX during play.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering.Universal;

public class PlayerCamera : MonoBehaviour
{
	public Camera cam;

	public CameraFOVManager camFOVManager;

	public AmplifyOcclusionEffect fxAmbientOcclusion;

	public Renderer faderRenderer;

	private Material _faderMat;

	private int _faderOpacityID = Shader.PropertyToID("_Opacity");

	private bool _isSetup;

	public float fadeOpacityOverride = -1f;

	public Camera PlayerCam => cam;

	/// <summary>
	/// Fetches the fader material instance on first use, so SetFaderOpacity works even before
	/// Start.
	/// </summary>
	private Material _FaderMat
	{
		get
		{
			if (_faderMat)
			{
				return _faderMat;
			}
			_faderMat = faderRenderer.material;
			return _faderMat;
		}
	}

	private void Start()
	{
		Setup();
	}

	private void Setup()
	{
		// Because of this guard, a fade started before Start is not reset to 0 when Start runs.
		if (!_isSetup)
		{
			SetFaderOpacity(0f);
			LoadPrefs();
			_isSetup = true;
		}
	}

	public void LoadPrefs()
	{
		fxAmbientOcclusion.enabled = GameDataManager.prefs.ao;
		if (camFOVManager != null)
		{
			camFOVManager.SetBaseFOV(GameDataManager.prefs.fieldOfView);
		}
		UniversalAdditionalCameraData universalAdditionalCameraData = PlayerCam.GetUniversalAdditionalCameraData();
		// Turning off mainCameraAA, or setting aa2 to 0 or below, disables post-processing and
		// antialiasing. Otherwise SMAA is used at quality aa2 - 1, so aa2 = 1 selects the first
		// quality level.
		if (!GameDataManager.prefs.mainCameraAA || GameDataManager.prefs.aa2 <= 0)
		{
			universalAdditionalCameraData.renderPostProcessing = false;
			// The PostProcessLayer is optional and is changed only when present.
			if (TryGetComponent<PostProcessLayer>(out var postProcessLayer))
			{
				postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
			}
			universalAdditionalCameraData.antialiasing = AntialiasingMode.None;
		}
		else
		{
			universalAdditionalCameraData.renderPostProcessing = true;
			universalAdditionalCameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
			universalAdditionalCameraData.antialiasingQuality = (AntialiasingQuality)(GameDataManager.prefs.aa2 - 1);
		}
	}

	public IEnumerator FadeRoutine(bool fadeIn, TorvaBexEasing.EaseType easeType, float duration, bool unscaledTime)
	{
		// Fading in goes from opaque (1) to clear (0).
		float startOpacity = (fadeIn ? 1f : 0f);
		float endOpacity = (fadeIn ? 0f : 1f);
		float timer = 0f;
		Setup();
		SetFaderOpacity(startOpacity);
		// A duration of zero or less jumps straight to the end opacity.
		if (duration > 0f)
		{
			while (timer <= duration)
			{
				SetFaderOpacity(TorvaBexEasing.Ease(startOpacity, endOpacity, timer / duration, easeType));
				timer += 1f * (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
				yield return null;
			}
		}
		SetFaderOpacity(endOpacity);
	}

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			AssignReflectionCamera();
		}
	}

	public void AssignReflectionCamera()
	{
		ScreenReflectionFX screenReflectionFX = Object.FindObjectOfType<ScreenReflectionFX>();
		if (screenReflectionFX != null)
		{
			screenReflectionFX.copyCamOverride = PlayerCam;
		}
	}

	public void SetFaderOpacity(float opacity)
	{
		_FaderMat.SetFloat(_faderOpacityID, opacity);
		// Near-zero opacity disables the renderer, so a clear fader is not drawn.
		faderRenderer.enabled = opacity > 0.001f;
	}

	public static void LoadPrefsForAllPlayerCameras()
	{
		// FindObjectsOfType returns only active objects, so inactive cameras keep their old
		// settings.
		PlayerCamera[] playerCameras = Object.FindObjectsOfType<PlayerCamera>();
		foreach (PlayerCamera playerCamera in playerCameras)
		{
			playerCamera.LoadPrefs();
		}
	}
}
