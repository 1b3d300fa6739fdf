/*
 * Builds a settings panel at Start from the configured list of option entries, spawning one
 * slider, toggle, string selector, button, sub-heading or spacer per entry under the settings
 * column, each seeded from GameDataManager.prefs. Every control's change event funnels into
 * TrySetDirty, and Update watches the dirty flag to enable or disable the apply button and re-link
 * its keyboard/gamepad navigation. ApplyChanges copies control values back into prefs, saves and
 * applies them, then pushes them to audio categories and to aim, look, camera and input
 * components. LoadValues (through Refresh, RevertChanges and revert-to-defaults) does the reverse,
 * reading prefs into the controls and clearing the dirty state.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuScreenOptionsPanel : MonoBehaviour
{
	/// <summary>
	/// Raised once at the end of Start, after all controls for the configured entries have been
	/// spawned and navigation set up.
	/// </summary>
	public event Action Initialised;

	/// <summary>
	/// Linear scan of SliderBasedOptionMenuSettings; the first match returns true, so repeated
	/// entries in that array do not affect the result.
	/// </summary>
	public static bool IsMenuSettingSliderBased(OptionMenuSetting setting)
	{
		foreach (OptionMenuSetting sliderSetting in MenuScreenOptionsPanel.SliderBasedOptionMenuSettings)
		{
			if (sliderSetting == setting)
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsMenuSettingTextBased(OptionMenuSetting setting)
	{
		return setting == OptionMenuSetting.SubHeading;
	}

	/// <summary>
	/// True once any control has changed outside the setup phase since the last LoadValues or
	/// ApplyChanges; Update uses it to drive the apply button.
	/// </summary>
	public bool IsDirty
	{
		get
		{
			return this._isDirty;
		}
	}

	/// <summary>
	/// Routes the back button's manual navigation to the revert button, reloads every control from
	/// prefs, then leaves the setup phase so later control changes mark the panel dirty.
	/// </summary>
	public void SetVisible()
	{
		Singleton<BackButtonAccessor>.Instance.SetManualNavigation(this._revertToDefaultsButton.ButtonRef, null, null, null);
		this.Refresh();
		this._setupPhase = false;
	}

	/// <summary>
	/// Hands the back button back to automatic navigation and drops the revert button's selected
	/// look so it does not stay highlighted while hidden.
	/// </summary>
	public void SetInvisible()
	{
		Singleton<BackButtonAccessor>.Instance.ReturnToAutomaticNavigation();
		this._revertToDefaultsButton.ClearSelected();
	}

	/// <summary>
	/// Any spacers or sub-headers from an earlier spawn are destroyed and forgotten first, so
	/// re-running the spawn does not duplicate them; the apply button starts disabled because
	/// nothing has been edited yet.
	/// </summary>
	private void Start()
	{
		foreach (GameObject spacer in this._spacerPrefabs)
		{
			UnityEngine.Object.Destroy(spacer);
		}
		this._spacerPrefabs.Clear();
		foreach (GameObject subHeader in this._subHeaderPrefabs)
		{
			UnityEngine.Object.Destroy(subHeader);
		}
		this._subHeaderPrefabs.Clear();
		this._applyButton.ShouldBeInteractable = false;
		// Only the PC settings description is spawned here, into the settings column.
		this.SpawnColumnSettings(this._PCSettingsInformation.ColumnSettings, this._settingsColumn.transform);
		Action initialised = this.Initialised;
		if (initialised == null)
		{
			return;
		}
		initialised();
	}

	private void OnEnable()
	{
		// Subscribed on enable and removed on disable so the revert handler is attached only while
		// the panel is active; removal with a fresh UnityAction works because delegates for the
		// same method and target compare equal.
		this._revertToDefaultsButton.ButtonRef.onClick.AddListener(new UnityAction(this.RevertToDefault));
	}

	private void OnDisable()
	{
		this._revertToDefaultsButton.ButtonRef.onClick.RemoveListener(new UnityAction(this.RevertToDefault));
	}

	/// <summary>
	/// Walks the entries in order, so _navList ends up in the same top-to-bottom order as the
	/// configured list. For most control types an already-created control makes the method return
	/// outright, which skips the remaining entries and the final SetupNavigation call. Each created
	/// control gets its prefs value, a localized title, tip callbacks that fill or reset the tip
	/// window, and a change handler that only marks the panel dirty.
	/// </summary>
	private void SpawnColumnSettings(List<OptionsMenuPanelInformation.OptionEntry> settings, Transform parentTransform)
	{
		for (int i = 0; i < settings.Count; i++)
		{
			OptionMenuSetting settingType = settings[i].SettingType;
			switch (settingType)
			{
			case OptionMenuSetting.AimAssist:
				if (this._aimAssistSlider != null)
				{
					return;
				}
				this._aimAssistSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				// The whole option entry is passed to sliders (unlike toggles), presumably
				// carrying range information; hover/select shows the title and its _DESC key in
				// the tip window, and the second callback clears it.
				this._aimAssistSlider.Initialise(GameDataManager.prefs.aimAssist, "Interface/OPTIONS_09_AIM_ASSIST", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_09_AIM_ASSIST", "Interface/OPTIONS_09_AIM_ASSIST_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._aimAssistSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateAimAssistSlider);
				this._navList.Add(this._aimAssistSlider.SelectableItem);
				break;
			case OptionMenuSetting.FieldofView:
				if (this._FovSlider != null)
				{
					return;
				}
				this._FovSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._FovSlider.Initialise(GameDataManager.prefs.fieldOfView, "Interface/OPTIONS_01_FOV", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_01_FOV", "Interface/OPTIONS_01_FOV_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._FovSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateFovSlider);
				this._navList.Add(this._FovSlider.SelectableItem);
				break;
			case OptionMenuSetting.MouseSensitivity:
				if (this._mouseSensitivitySlider != null)
				{
					return;
				}
				this._mouseSensitivitySlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._mouseSensitivitySlider.Initialise(GameDataManager.prefs.mouseSensitivity, "Interface/OPTIONS_02_MOUSESEN", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_02_MOUSESEN", "Interface/OPTIONS_02_MOUSESEN_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._mouseSensitivitySlider.OnSliderValueChanged += new Action<float>(this.OnUpdateMouseSensitivitySlider);
				this._navList.Add(this._mouseSensitivitySlider.SelectableItem);
				break;
			case OptionMenuSetting.GamepadSensitivityHorizontal:
				if (this._gamepadSensitivityHorizontalSlider != null)
				{
					return;
				}
				this._gamepadSensitivityHorizontalSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._gamepadSensitivityHorizontalSlider.Initialise(GameDataManager.prefs.joystickSensitivityX, "Interface/OPTIONS_06_JOYSTICK_SEN_HOR", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_06_JOYSTICK_SEN_HOR", "Interface/OPTIONS_06_JOYSTICK_SEN_HOR_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._gamepadSensitivityHorizontalSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateGamepadSensitivityHorizontalSlider);
				this._navList.Add(this._gamepadSensitivityHorizontalSlider.SelectableItem);
				break;
			case OptionMenuSetting.GamepadSensitivityVertical:
				if (this._gamepadSensitivityVerticalSlider != null)
				{
					return;
				}
				this._gamepadSensitivityVerticalSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._gamepadSensitivityVerticalSlider.Initialise(GameDataManager.prefs.joystickSensitivityY, "Interface/OPTIONS_07_JOYSTICK_SEN_VERT", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_07_JOYSTICK_SEN_VERT", "Interface/OPTIONS_07_JOYSTICK_SEN_VERT_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._gamepadSensitivityVerticalSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateGamepadSensitivityVerticalSlider);
				this._navList.Add(this._gamepadSensitivityVerticalSlider.SelectableItem);
				break;
			case OptionMenuSetting.LockOn:
				if (this._lockOnToggle != null)
				{
					return;
				}
				this._lockOnToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._lockOnToggle.Initialise(GameDataManager.prefs.lockOnEnabled, "Interface/OPTIONS_INSIGHT_AIM", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_INSIGHT_AIM", "Interface/OPTIONS_INSIGHT_AIM_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._lockOnToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateLockOnToggle);
				this._navList.Add(this._lockOnToggle.SelectableItem);
				break;
			case OptionMenuSetting.MouseSmoothing:
				if (this._mouseSmoothingToggle != null)
				{
					return;
				}
				this._mouseSmoothingToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._mouseSmoothingToggle.Initialise(GameDataManager.prefs.mouseSmoothing, "Interface/OPTIONS_03_MOUSESMOOTH", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_03_MOUSESMOOTH", "Interface/OPTIONS_03_MOUSESMOOTH_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._mouseSmoothingToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateMouseSmoothingToggle);
				this._navList.Add(this._mouseSmoothingToggle.SelectableItem);
				break;
			case OptionMenuSetting.InvertYAxis:
				if (this._invertYAxisToggle != null)
				{
					return;
				}
				this._invertYAxisToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._invertYAxisToggle.Initialise(GameDataManager.prefs.invertY, "Interface/OPTIONS_04_INVERT", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_04_INVERT", "Interface/OPTIONS_04_INVERT_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._invertYAxisToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateInvertYAxisToggle);
				this._navList.Add(this._invertYAxisToggle.SelectableItem);
				break;
			case OptionMenuSetting.GamepadResponseCurve:
			{
				// The stored joystickResponseCurve is an index into _possibleJoystickCurves, so
				// the selector's positions must stay in that array's order.
				List<string> curveKeys = new List<string>(this._possibleJoystickCurves);
				this._responseCurveSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._responseCurveSelector.SetStrings(curveKeys, true);
				this._responseCurveSelector.SetSelectionIndex(GameDataManager.prefs.joystickResponseCurve);
				// The first callback builds the description key from the current choice, e.g. with
				// the smooth curve selected the tip shows the section title with that curve key
				// plus _DESC; the third callback titles the tip with the selected curve's own key
				// instead.
				this._responseCurveSelector.SetTitleKey("Interface/OPTIONS_08_JOYSTICK_CURVE", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_08_JOYSTICK_CURVE", this._responseCurveSelector.GetCurrentSelectionString() + "_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, delegate
				{
					this._TipWindow.SetWindowTip(this._responseCurveSelector.GetCurrentSelectionString(), this._responseCurveSelector.GetCurrentSelectionString() + "_DESC");
				});
				this._responseCurveSelector.OnSelectorValueChanged += new Action(this.OnUpdateResponseCurveSelector);
				this._navList.Add(this._responseCurveSelector.SelectableItem);
				break;
			}
			// The selected position (0 exclusive, 1 borderless, 2 windowed, in the order added) is
			// what ApplyChanges stores in prefs.fullscreen and what LoadValues selects from it.
			case OptionMenuSetting.Fullscreen:
			{
				List<string> screenModeKeys = new List<string>();
				screenModeKeys.Add("Interface/OPTIONS_SCREENMODE_FULLSCREEN_EXCLUSIVE");
				screenModeKeys.Add("Interface/OPTIONS_SCREENMODE_FULLSCREEN_BORDERLESS");
				screenModeKeys.Add("Interface/OPTIONS_SCREENMODE_WINDOWED");
				this._fullscreenSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._fullscreenSelector.SetStrings(screenModeKeys, true);
				this._fullscreenSelector.SetSelectionIndex(GameDataManager.prefs.fullscreen);
				// Both tip callbacks only reset the window, so this option shows no tip text.
				this._fullscreenSelector.SetTitleKey("Interface/OPTIONS_SCREENMODE", delegate
				{
					this._TipWindow.ResetWindow();
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				this._fullscreenSelector.OnSelectorValueChanged += new Action(this.OnUpdateFullscreenToggle);
				this._navList.Add(this._fullscreenSelector.SelectableItem);
				break;
			}
			case OptionMenuSetting.VSync:
				if (this._vSyncToggle != null)
				{
					return;
				}
				this._vSyncToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._vSyncToggle.Initialise(GameDataManager.prefs.vSync, "Interface/OPTIONS_13_VSYNC", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_13_VSYNC", "Interface/OPTIONS_13_VSYNC_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._vSyncToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateVSyncToggle);
				this._navList.Add(this._vSyncToggle.SelectableItem);
				break;
			// Four levels, none first, so prefs.aa2 holds an index from 0 to 3 in this order.
			case OptionMenuSetting.AntiAliasing:
			{
				if (this._antiAliasingSelector != null)
				{
					return;
				}
				List<string> antiAliasingKeys = new List<string>();
				antiAliasingKeys.Add("Interface/REBIND_NONE");
				antiAliasingKeys.Add("Interface/OPTIONS_GRAPHICS_PERFORMANCE");
				antiAliasingKeys.Add("Interface/OPTIONS_GRAPHICS_BALANCED");
				antiAliasingKeys.Add("Interface/OPTIONS_GRAPHICS_FIDELITY");
				this._antiAliasingSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._antiAliasingSelector.SetTitleKey("Interface/OPTIONS_14_ANTIALIAS", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_14_ANTIALIAS", "Interface/OPTIONS_14_ANTIALIAS_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				this._antiAliasingSelector.SetStrings(antiAliasingKeys, true);
				this._antiAliasingSelector.SetSelectionIndex(GameDataManager.prefs.aa2);
				this._antiAliasingSelector.OnSelectorValueChanged += new Action(this.OnUpdateAntiAliasingSelector);
				this._navList.Add(this._antiAliasingSelector.SelectableItem);
				// After the selector exists, any AntialiasingHelper found in the scene is asked to
				// refresh; a missing helper is simply skipped.
				AntialiasingHelper antialiasingHelper = UnityEngine.Object.FindObjectOfType<AntialiasingHelper>();
				if (antialiasingHelper)
				{
					antialiasingHelper.Refresh();
				}
				break;
			}
			case OptionMenuSetting.AmbientOcclusion:
				if (this._ambientOcclusionToggle != null)
				{
					return;
				}
				this._ambientOcclusionToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._ambientOcclusionToggle.Initialise(GameDataManager.prefs.ao, "Interface/OPTIONS_15_AO", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_15_AO", "Interface/OPTIONS_15_AO_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._ambientOcclusionToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateAmbientOcclusionToggle);
				this._navList.Add(this._ambientOcclusionToggle.SelectableItem);
				break;
			case OptionMenuSetting.CRTEffect:
				if (this._crtEffectToggle != null)
				{
					return;
				}
				this._crtEffectToggle = UnityEngine.Object.Instantiate<ToggleUIPrefab>(this._togglePrefab, parentTransform);
				this._crtEffectToggle.Initialise(GameDataManager.prefs.crt, "Interface/OPTIONS_16_CRT", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_16_CRT", "Interface/OPTIONS_16_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._crtEffectToggle.OnToggleValueChanged += new Action<bool>(this.OnUpdateCrtEffectToggle);
				this._navList.Add(this._crtEffectToggle.SelectableItem);
				// Immediately applies the stored CRT preference when the toggle is spawned, rather
				// than waiting for ApplyChanges.
				this.ApplyCRTEffect(GameDataManager.prefs.crt);
				break;
			// Names come from _possibleResolutions, which LoadValues fills through
			// CalculateResolutionsAvailable when empty; with an empty list the selector gets no
			// names and index 0. The loop has no break, so if a width and height pair appears more
			// than once the last match is selected.
			case OptionMenuSetting.Resolution:
			{
				List<string> resolutionNames = new List<string>();
				int resolutionIndex = 0;
				for (int j = 0; j < this._possibleResolutions.Count; j++)
				{
					resolutionNames.Add(string.Format("{0} x {1}", this._possibleResolutions[j].width, this._possibleResolutions[j].height));
					if (this._possibleResolutions[j].width == GameDataManager.prefs.resWidth && this._possibleResolutions[j].height == GameDataManager.prefs.resHeight)
					{
						resolutionIndex = j;
					}
				}
				this._resolutionSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._resolutionSelector.SetTitleKey("Interface/OPTIONS_11_RESO", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_11_RESO", "Interface/OPTIONS_11_RESO_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				// These names are finished text (plain numbers) rather than localization keys,
				// unlike the key lists passed with true elsewhere.
				this._resolutionSelector.SetStrings(resolutionNames, false);
				this._resolutionSelector.SetSelectionIndex(resolutionIndex);
				this._resolutionSelector.OnSelectorValueChanged += new Action(this.OnUpdateResolutionSelector);
				this._navList.Add(this._resolutionSelector.SelectableItem);
				break;
			}
			// Selector positions map one-to-one onto _possibleFrameCaps, so ApplyChanges can read
			// the chosen cap back by index; an unmatched stored cap falls back to position 0.
			case OptionMenuSetting.FrameCap:
			{
				int frameCapIndex = 0;
				List<string> frameCapNames = new List<string>();
				for (int k = 0; k < this._possibleFrameCaps.Count; k++)
				{
					if (this._possibleFrameCaps[k] == GameDataManager.prefs.frameRateCap)
					{
						frameCapIndex = k;
					}
					// The -1 entry is shown with the unlimited label; any other cap fills the
					// translated template's [{0}] placeholder, e.g. 144 replaces it with "144".
					if (this._possibleFrameCaps[k] == -1)
					{
						frameCapNames.Add(LocalizationManager.GetTranslation("Interface/OPTIONS_FRAMERATE_LIMIT_UNLIMITED", true, 0, true, false, null, null, true));
					}
					else
					{
						frameCapNames.Add(LocalizationManager.GetTranslation("Interface/OPTIONS_FRAMERATE_LIMIT_FPS", true, 0, true, false, null, null, true).Replace("[{0}]", this._possibleFrameCaps[k].ToString()));
					}
				}
				this._frameCapSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._frameCapSelector.SetTitleKey("Interface/OPTIONS_FRAMERATE_LIMIT", delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_FRAMERATE_LIMIT", "Interface/OPTIONS_FRAMERATE_LIMIT_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				// Frame-cap names are already translated here, so they are passed with false like
				// the resolution names.
				this._frameCapSelector.SetStrings(frameCapNames, false);
				this._frameCapSelector.SetSelectionIndex(frameCapIndex);
				this._frameCapSelector.OnSelectorValueChanged += new Action(this.OnUpdateFrameCapSelector);
				this._navList.Add(this._frameCapSelector.SelectableItem);
				break;
			}
			// Three levels, stored by index in prefs.shadowQuality; both tip callbacks only reset
			// the window, so no tip text is shown.
			case OptionMenuSetting.Shadows:
			{
				List<string> shadowQualityKeys = new List<string>();
				shadowQualityKeys.Add("Interface/OPTIONS_GRAPHICS_PERFORMANCE");
				shadowQualityKeys.Add("Interface/OPTIONS_GRAPHICS_BALANCED");
				shadowQualityKeys.Add("Interface/OPTIONS_GRAPHICS_FIDELITY");
				this._shadowQualitySelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				this._shadowQualitySelector.SetTitleKey("Interface/OPTIONS_GRAPHICS_SHADOW", delegate
				{
					this._TipWindow.ResetWindow();
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				this._shadowQualitySelector.SetStrings(shadowQualityKeys, true);
				this._shadowQualitySelector.SetSelectionIndex(GameDataManager.prefs.shadowQuality);
				this._shadowQualitySelector.OnSelectorValueChanged += new Action(this.OnUpdateShadowQualitySelector);
				this._navList.Add(this._shadowQualitySelector.SelectableItem);
				break;
			}
			case OptionMenuSetting.MusicVolume:
				if (this._musicVolumeSlider != null)
				{
					return;
				}
				this._musicVolumeSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._musicVolumeSlider.Initialise(GameDataManager.prefs.volMusic, "Interface/OPTIONS_17_MUSICVOL", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_17_MUSICVOL", "Interface/OPTIONS_17_MUSICVOL_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._musicVolumeSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateMusicVolumeSlider);
				this._navList.Add(this._musicVolumeSlider.SelectableItem);
				break;
			case OptionMenuSetting.SFXVolume:
				if (this._SFXVolumeSlider != null)
				{
					return;
				}
				this._SFXVolumeSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._SFXVolumeSlider.Initialise(GameDataManager.prefs.volSFX, "Interface/OPTIONS_18_SFXVOL", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_18_SFXVOL", "Interface/OPTIONS_18_SFXVOL_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._SFXVolumeSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateSFXVolumeSlider);
				this._navList.Add(this._SFXVolumeSlider.SelectableItem);
				break;
			case OptionMenuSetting.MasterVolume:
				if (this._masterVolumeSlider != null)
				{
					return;
				}
				this._masterVolumeSlider = UnityEngine.Object.Instantiate<SliderUIPrefab>(this._sliderPrefab, parentTransform);
				this._masterVolumeSlider.Initialise(GameDataManager.prefs.volMaster, "Interface/OPTIONS_VOLUME_OVERALL", settings[i], delegate
				{
					this._TipWindow.SetWindowTip("Interface/OPTIONS_VOLUME_OVERALL", "Interface/OPTIONS_VOLUME_OVERALL_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				});
				this._masterVolumeSlider.OnSliderValueChanged += new Action<float>(this.OnUpdateMasterVolumeSlider);
				this._navList.Add(this._masterVolumeSlider.SelectableItem);
				break;
			// _possibleLanguagesKeys and _possibleLanguages are index-aligned, so the selector
			// position found here is the index of the current language name; an unlisted current
			// language falls back to position 0, the first entry.
			case OptionMenuSetting.Language:
			{
				List<string> languageKeys = new List<string>(this._possibleLanguagesKeys);
				int languageIndex = 0;
				for (int k = 0; k < this._possibleLanguages.Length; k++)
				{
					if (LocalizationManager.CurrentLanguage == this._possibleLanguages[k])
					{
						languageIndex = k;
						break;
					}
				}
				this._languageSelector = UnityEngine.Object.Instantiate<StringListSelectorPrefab>(this._stringListPrefab, parentTransform);
				// Font behaviour on this selector's localized text is switched to None before any
				// strings are set.
				this._languageSelector.GetComponentInChildren<TorvaBexLocalizedText>().fontBehavior = TorvaBexLocalizedText.FontBehavior.None;
				this._languageSelector.SetStrings(languageKeys, true);
				this._languageSelector.SetSelectionIndex(languageIndex);
				this._languageSelector.SetTitleKey("Interface/LANG_LANG", delegate
				{
					this._TipWindow.SetWindowTip("Interface/LANG_LANG", "Interface/LANG_LANG_DESC");
				}, delegate
				{
					this._TipWindow.ResetWindow();
				}, null);
				this._languageSelector.OnSelectorValueChanged += new Action(this.OnUpdateLanguageSelector);
				this._navList.Add(this._languageSelector.SelectableItem);
				break;
			}
			// Sub-headers are not selectable and are not added to _navList; they are tracked so
			// Start can destroy them on a later spawn. The text component search includes inactive
			// children, and a missing one just leaves the prefab's text unchanged.
			case OptionMenuSetting.SubHeading:
			{
				GameObject subHeader = UnityEngine.Object.Instantiate<GameObject>(this._subHeaderPrefab, parentTransform);
				this._subHeaderPrefabs.Add(subHeader);
				TorvaBexLocalizedText headerText = subHeader.GetComponentInChildren<TorvaBexLocalizedText>(true);
				if (headerText != null)
				{
					headerText.SetKey(settings[i].TextLocalisationKey);
				}
				break;
			}
			// Clicking opens the key rebinding menu state through OpenOptionsKeyMapper.
			case OptionMenuSetting.RebindControlsButton:
				if (this._rebindControlsButton != null)
				{
					return;
				}
				this._rebindControlsButton = UnityEngine.Object.Instantiate<ButtonUIPrefab>(this._buttonPrefab, parentTransform);
				this._rebindControlsButton.SetLocalisationKey("Interface/OPTIONS_23_REBIND");
				this._rebindControlsButton.OnButtonClicked += this.OpenOptionsKeyMapper;
				this._navList.Add(this._rebindControlsButton.SelectableItem);
				break;
			// Spacers only take layout space; they are tracked for later destruction and are not
			// navigable.
			case OptionMenuSetting.Spacer:
			{
				GameObject spacer = UnityEngine.Object.Instantiate<GameObject>(this._spacerPrefab, parentTransform);
				this._spacerPrefabs.Add(spacer);
				break;
			}
			}
		}
		this.SetupNavigation();
	}

	/// <summary>
	/// Links every control in _navList into an explicit up/down chain: the first item's up goes to
	/// the tab button and each other item points to its neighbours. Nothing is done while the
	/// panel's object is inactive. The last item's down and the apply and revert buttons are only
	/// linked when there are at least two items.
	/// </summary>
	private void SetupNavigation()
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		for (int i = 0; i < this._navList.Count; i++)
		{
			Navigation navigation = this._navList[i].navigation;
			navigation.mode = Navigation.Mode.Explicit;
			if (i == 0)
			{
				navigation.selectOnUp = this._tabButton.ButtonRef;
			}
			if (i != 0)
			{
				navigation.selectOnUp = this._navList[i - 1];
			}
			if (i < this._navList.Count - 1)
			{
				navigation.selectOnDown = this._navList[i + 1];
			}
			this._navList[i].navigation = navigation;
		}
		if (this._navList.Count > 1)
		{
			this.SetupMainButtonNavigation();
			// Focus is pushed to the first control for keyboard or gamepad users, but not for
			// mouse users, where a selected highlight would appear without being asked for.
			if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Mouse)
			{
				EventSystem.current.SetSelectedGameObject(this._navList[0].gameObject);
			}
		}
	}

	/// <summary>
	/// Indexes the last element of _navList, so it expects the list to be non-empty. When apply is
	/// disabled the chain skips it: last item ↔ revert, then revert → back button; when enabled it
	/// runs last item → apply → revert → back button.
	/// </summary>
	private void SetupMainButtonNavigation()
	{
		if (!this._applyButton.ShouldBeInteractable)
		{
			Navigation lastItemNavigation = this._navList[this._navList.Count - 1].navigation;
			lastItemNavigation.selectOnDown = this._revertToDefaultsButton.ButtonRef;
			this._navList[this._navList.Count - 1].navigation = lastItemNavigation;
		}
		else
		{
			Navigation lastItemNavigation = this._navList[this._navList.Count - 1].navigation;
			lastItemNavigation.selectOnDown = this._applyButton.ButtonRef;
			this._navList[this._navList.Count - 1].navigation = lastItemNavigation;
		}
		// Apply's own links are set either way, so they are already correct when it becomes
		// interactable.
		Navigation applyNavigation = this._applyButton.ButtonRef.navigation;
		applyNavigation.mode = Navigation.Mode.Explicit;
		applyNavigation.selectOnUp = this._navList[this._navList.Count - 1];
		applyNavigation.selectOnDown = this._revertToDefaultsButton.ButtonRef;
		this._applyButton.ButtonRef.navigation = applyNavigation;
		Navigation revertNavigation = this._revertToDefaultsButton.ButtonRef.navigation;
		revertNavigation.mode = Navigation.Mode.Explicit;
		if (!this._applyButton.ShouldBeInteractable)
		{
			revertNavigation.selectOnUp = this._navList[this._navList.Count - 1];
		}
		else
		{
			revertNavigation.selectOnUp = this._applyButton.ButtonRef;
		}
		revertNavigation.selectOnDown = Singleton<BackButtonAccessor>.Instance.BackButton;
		this._revertToDefaultsButton.ButtonRef.navigation = revertNavigation;
	}

	/// <summary>
	/// Runs only when something changed or forceApply is set; RevertToDefault passes true because
	/// LoadValues has just cleared the dirty flag. Each control is copied back only if it was
	/// spawned, so settings absent from the configured list keep their stored prefs values.
	/// </summary>
	public void ApplyChanges(bool forceApply = false)
	{
		if (this._isDirty || forceApply)
		{
			if (this._musicVolumeSlider)
			{
				// Volumes are clamped to 0..1 and the master volume and sensitivities are rounded
				// to two decimals, e.g. a master slider at 0.456 is stored as 0.46.
				GameDataManager.prefs.volMusic = Mathf.Clamp01(this._musicVolumeSlider.Value);
			}
			if (this._SFXVolumeSlider)
			{
				GameDataManager.prefs.volSFX = Mathf.Clamp01(this._SFXVolumeSlider.Value);
			}
			if (this._FovSlider)
			{
				GameDataManager.prefs.fieldOfView = this._FovSlider.Value;
			}
			if (this._masterVolumeSlider)
			{
				GameDataManager.prefs.volMaster = (float)Math.Round(this._masterVolumeSlider.Value, 2);
			}
			if (this._mouseSensitivitySlider)
			{
				GameDataManager.prefs.mouseSensitivity = (float)Math.Round(this._mouseSensitivitySlider.Value, 2);
			}
			if (this._mouseSmoothingToggle)
			{
				GameDataManager.prefs.mouseSmoothing = this._mouseSmoothingToggle.Value;
			}
			if (this._gamepadSensitivityHorizontalSlider)
			{
				GameDataManager.prefs.joystickSensitivityX = (float)Math.Round(this._gamepadSensitivityHorizontalSlider.Value, 2);
			}
			if (this._gamepadSensitivityVerticalSlider)
			{
				GameDataManager.prefs.joystickSensitivityY = (float)Math.Round(this._gamepadSensitivityVerticalSlider.Value, 2);
			}
			if (this._aimAssistSlider)
			{
				GameDataManager.prefs.aimAssist = this._aimAssistSlider.Value;
			}
			if (this._responseCurveSelector)
			{
				GameDataManager.prefs.joystickResponseCurve = this._responseCurveSelector.GetCurrentSelectionIndex();
			}
			if (this._invertYAxisToggle)
			{
				GameDataManager.prefs.invertY = this._invertYAxisToggle.Value;
			}
			if (this._lockOnToggle)
			{
				GameDataManager.prefs.lockOnEnabled = this._lockOnToggle.Value;
			}
			if (this._fullscreenSelector)
			{
				GameDataManager.prefs.fullscreen = this._fullscreenSelector.GetCurrentSelectionIndex();
			}
			if (this._vSyncToggle)
			{
				GameDataManager.prefs.vSync = this._vSyncToggle.Value;
			}
			if (this._antiAliasingSelector)
			{
				GameDataManager.prefs.aa2 = this._antiAliasingSelector.GetCurrentSelectionIndex();
			}
			if (this._ambientOcclusionToggle)
			{
				GameDataManager.prefs.ao = this._ambientOcclusionToggle.Value;
			}
			if (this._resolutionSelector)
			{
				// The selector position indexes the same _possibleResolutions list its names were
				// built from, so that list must not change between spawning and applying.
				Resolution resolution = this._possibleResolutions[this._resolutionSelector.GetCurrentSelectionIndex()];
				GameDataManager.prefs.resWidth = resolution.width;
				GameDataManager.prefs.resHeight = resolution.height;
			}
			if (this._frameCapSelector)
			{
				int frameRateCap = this._possibleFrameCaps[this._frameCapSelector.GetCurrentSelectionIndex()];
				GameDataManager.prefs.frameRateCap = frameRateCap;
			}
			if (this._shadowQualitySelector)
			{
				GameDataManager.prefs.shadowQuality = this._shadowQualitySelector.GetCurrentSelectionIndex();
			}
			if (this._crtEffectToggle)
			{
				GameDataManager.prefs.crt = this._crtEffectToggle.Value;
			}
			if (this._languageSelector)
			{
				// The language change is broadcast to the localized-text manager so existing text
				// refreshes to the new language.
				LocalizationManager.CurrentLanguage = this._possibleLanguages[this._languageSelector.GetCurrentSelectionIndex()];
				TorvaBexLocalizedTextLord.GetInstance().OnLanguageSet();
			}
			// Saving happens before applying, so the persisted prefs match what is pushed to the
			// running game below.
			GameDataManager.SavePrefs();
			GameDataManager.ApplyPrefs();
			// Each audio category is its own volume times master, e.g. SFX 0.8 with master 0.5
			// gives 0.4; voice shares the SFX volume.
			AudioController.SetCategoryVolume("SFX", GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster);
			AudioController.SetCategoryVolume("VO", GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster);
			AudioController.SetCategoryVolume("MUSIC", GameDataManager.prefs.volMusic * GameDataManager.prefs.volMaster);
			// Components that cache preferences reload them now; each scene lookup tolerates a
			// missing object.
			TargetAssist targetAssist = UnityEngine.Object.FindObjectOfType<TargetAssist>();
			if (targetAssist != null)
			{
				targetAssist.LoadPrefs();
			}
			foreach (MouseLook mouseLook in UnityEngine.Object.FindObjectsOfType<MouseLook>())
			{
				mouseLook.LoadPrefs();
			}
			if (RM.mechController != null)
			{
				RM.mechController.LoadPrefs();
			}
			PlayerCamera.LoadPrefsForAllPlayerCameras();
			Singleton<GameInput>.Instance.LoadPrefs();
			// Focus moves to revert because the apply button is about to become disabled on the
			// next Update.
			EventSystem.current.SetSelectedGameObject(this._revertToDefaultsButton.ButtonRef.gameObject);
			this._isDirty = false;
		}
	}

	/// <summary>
	/// Changes raised while _setupPhase is true do not count as user edits; SetVisible clears the
	/// flag after its initial Refresh.
	/// </summary>
	private void TrySetDirty()
	{
		if (!this._setupPhase)
		{
			this._isDirty = true;
		}
	}

	private void OnUpdateAimAssistSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateFovSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateMouseSensitivitySlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGamepadSensitivityHorizontalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGamepadSensitivityVerticalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateMusicVolumeSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateMasterVolumeSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateSFXVolumeSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateAmbientOcclusionToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateAntiAliasingSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateCrtEffectToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateFullscreenToggle()
	{
		this.TrySetDirty();
	}

	private void OnUpdateLockOnToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateInvertYAxisToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateMouseSmoothingToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateVSyncToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateFrameCapSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateShadowQualitySelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateResolutionSelector()
	{
		this.TrySetDirty();
	}

	/// <summary>
	/// Appends Screen.resolutions once and builds the frame-cap list from -1, 60 and 144 plus every
	/// distinct refresh rate reported. Sorting puts -1 first, e.g. rates 60, 75 and 144 give -1,
	/// 60, 75, 144. Then walks backwards removing an entry whenever the next entry has the same
	/// width and height, so a run of adjacent equal sizes (such as 1920x1080 at 60 and at 144)
	/// collapses to its last entry.
	/// </summary>
	private void CalculateResolutionsAvailable()
	{
		this._possibleResolutions.AddRange(Screen.resolutions);
		this._possibleFrameCaps = new List<int>();
		this._possibleFrameCaps.Add(-1);
		this._possibleFrameCaps.Add(60);
		this._possibleFrameCaps.Add(144);
		// Each refresh rate is checked against the caps gathered so far, so no cap value is listed
		// twice.
		for (int i = this._possibleResolutions.Count - 1; i >= 0; i--)
		{
			Resolution resolution = this._possibleResolutions[i];
			bool alreadyListed = false;
			for (int j = 0; j < this._possibleFrameCaps.Count; j++)
			{
				if (this._possibleFrameCaps[j] == resolution.refreshRate)
				{
					alreadyListed = true;
				}
			}
			if (!alreadyListed)
			{
				this._possibleFrameCaps.Add(resolution.refreshRate);
			}
		}
		this._possibleFrameCaps.Sort();
		for (int k = this._possibleResolutions.Count - 2; k >= 0; k--)
		{
			Resolution current = this._possibleResolutions[k];
			Resolution next = this._possibleResolutions[k + 1];
			if (current.height == next.height && current.width == next.width)
			{
				this._possibleResolutions.RemoveAt(k);
			}
		}
	}

	private void OnUpdateLanguageSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateResponseCurveSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroEnabledToggle(bool val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroSensitivityHorizontalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroSensitivityVerticalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroAxisSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroDetachedSensitivityHorizontalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroDetachedSensitivityVerticalSlider(float val)
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroDetachedAxisSelector()
	{
		this.TrySetDirty();
	}

	private void OnUpdateGyroJoyConSelector()
	{
		this.TrySetDirty();
	}

	/// <summary>
	/// Reacts only to changes of the dirty flag, not to its level, so the button state and
	/// navigation are rebuilt once per transition. _wasDirty starts true, so the first frame with a
	/// clean panel disables apply and re-links navigation.
	/// </summary>
	private void Update()
	{
		if (this._isDirty && !this._wasDirty)
		{
			this._applyButton.ShouldBeInteractable = true;
			this.SetupMainButtonNavigation();
		}
		else if (!this._isDirty && this._wasDirty)
		{
			this._applyButton.ShouldBeInteractable = false;
			this.SetupMainButtonNavigation();
		}
		this._wasDirty = this._isDirty;
	}

	public void Refresh()
	{
		this.LoadValues();
	}

	/// <summary>
	/// Writes each spawned control from current prefs; unspawned controls are skipped. The
	/// resolution and frame-cap lists are filled here on first use, before either is searched.
	/// </summary>
	private void LoadValues()
	{
		if (this._aimAssistSlider != null)
		{
			this._aimAssistSlider.Value = GameDataManager.prefs.aimAssist;
		}
		if (this._FovSlider != null)
		{
			this._FovSlider.Value = GameDataManager.prefs.fieldOfView;
		}
		if (this._mouseSensitivitySlider != null)
		{
			this._mouseSensitivitySlider.Value = GameDataManager.prefs.mouseSensitivity;
		}
		if (this._gamepadSensitivityHorizontalSlider != null)
		{
			this._gamepadSensitivityHorizontalSlider.Value = GameDataManager.prefs.joystickSensitivityX;
		}
		if (this._gamepadSensitivityVerticalSlider != null)
		{
			this._gamepadSensitivityVerticalSlider.Value = GameDataManager.prefs.joystickSensitivityY;
		}
		if (this._musicVolumeSlider != null)
		{
			this._musicVolumeSlider.Value = GameDataManager.prefs.volMusic;
		}
		if (this._SFXVolumeSlider != null)
		{
			this._SFXVolumeSlider.Value = GameDataManager.prefs.volSFX;
		}
		if (this._masterVolumeSlider != null)
		{
			this._masterVolumeSlider.Value = GameDataManager.prefs.volMaster;
		}
		if (this._ambientOcclusionToggle != null)
		{
			this._ambientOcclusionToggle.Value = GameDataManager.prefs.ao;
		}
		if (this._antiAliasingSelector != null)
		{
			this._antiAliasingSelector.SetSelectionIndex(GameDataManager.prefs.aa2);
		}
		if (this._crtEffectToggle != null)
		{
			this._crtEffectToggle.Value = GameDataManager.prefs.crt;
		}
		if (this._fullscreenSelector != null)
		{
			this._fullscreenSelector.SetSelectionIndex(GameDataManager.prefs.fullscreen);
		}
		if (this._invertYAxisToggle != null)
		{
			this._invertYAxisToggle.Value = GameDataManager.prefs.invertY;
		}
		if (this._lockOnToggle != null)
		{
			this._lockOnToggle.Value = GameDataManager.prefs.lockOnEnabled;
		}
		if (this._mouseSmoothingToggle)
		{
			this._mouseSmoothingToggle.Value = GameDataManager.prefs.mouseSmoothing;
		}
		if (this._vSyncToggle != null)
		{
			this._vSyncToggle.Value = GameDataManager.prefs.vSync;
		}
		// Unlike the spawn loop, these searches stop at the first match.
		int resolutionIndex = 0;
		if (this._possibleResolutions.Count == 0)
		{
			this.CalculateResolutionsAvailable();
		}
		for (int i = 0; i < this._possibleResolutions.Count; i++)
		{
			if (this._possibleResolutions[i].width == GameDataManager.prefs.resWidth && this._possibleResolutions[i].height == GameDataManager.prefs.resHeight)
			{
				resolutionIndex = i;
				break;
			}
		}
		if (this._frameCapSelector)
		{
			int frameCapIndex = 0;
			for (int j = 0; j < this._possibleFrameCaps.Count; j++)
			{
				if (this._possibleFrameCaps[j] == GameDataManager.prefs.frameRateCap)
				{
					frameCapIndex = j;
					break;
				}
			}
			this._frameCapSelector.SetSelectionIndex(frameCapIndex);
		}
		if (this._shadowQualitySelector != null)
		{
			this._shadowQualitySelector.SetSelectionIndex(GameDataManager.prefs.shadowQuality);
		}
		if (this._resolutionSelector != null)
		{
			this._resolutionSelector.SetSelectionIndex(resolutionIndex);
		}
		int languageIndex = 0;
		for (int i = 0; i < this._possibleLanguages.Length; i++)
		{
			if (LocalizationManager.CurrentLanguage == this._possibleLanguages[i])
			{
				languageIndex = i;
				break;
			}
		}
		if (this._languageSelector != null)
		{
			this._languageSelector.SetSelectionIndex(languageIndex);
		}
		if (this._responseCurveSelector != null)
		{
			this._responseCurveSelector.SetSelectionIndex(GameDataManager.prefs.joystickResponseCurve);
		}
		// The dirty flag is cleared last, so any dirty marking caused by the value assignments
		// above does not survive; apply is disabled and navigation rebuilt to match the clean
		// state.
		this._applyButton.ShouldBeInteractable = false;
		this.SetupNavigation();
		this._isDirty = false;
	}

	/// <summary>
	/// LoadValues already clears the dirty flag; the extra reset keeps this method's outcome
	/// explicit.
	/// </summary>
	public void RevertChanges()
	{
		this.LoadValues();
		this._isDirty = false;
	}

	/// <summary>
	/// Asks for confirmation first. On confirm, stored prefs are deleted, the controls reload from
	/// whatever prefs now hold, and the result is applied with force because LoadValues has just
	/// cleared the dirty flag. On cancel, focus returns to the revert button.
	/// </summary>
	private void RevertToDefault()
	{
		MainMenu.Instance()._popup.SetPopup("Interface/INTERFACE_POPUP_REVERTTODEFAULTS", delegate
		{
			GameDataManager.DeletePrefs();
			this.LoadValues();
			this.ApplyChanges(true);
		}, delegate
		{
			EventSystem.current.SetSelectedGameObject(this._revertToDefaultsButton.ButtonRef.gameObject);
		}, null, MenuScreenPopup.Style.Default);
	}

	public void OpenOptionsKeyMapper()
	{
		MainMenu.Instance().SetState(MainMenu.State.OptionsRebind, true, true, false, false);
	}

	public void ApplyCRTEffect(bool enabled)
	{
	}

	public void TabButtonLoad()
	{
		this._tabButton.ForceVisible(null);
	}

	/// <summary>
	/// Only the first call registers its action; later calls are ignored, so the tab button never
	/// gets stacked listeners.
	/// </summary>
	public void TabButtonAssignAction(Action onClickAction)
	{
		if (this._tabButtonHasAssignedAction)
		{
			return;
		}
		this._tabButton.onClickEvent.AddListener(delegate()
		{
			onClickAction();
		});
		this._tabButtonHasAssignedAction = true;
	}

	/// <summary>
	/// Selected tab: white button with grey text; OnPanelDeselected swaps to grey button with black
	/// text.
	/// </summary>
	public void OnPanelSelected()
	{
		ColorBlock colors = this._tabButton.ButtonRef.colors;
		colors.normalColor = Color.white;
		this._tabButton.ButtonRef.colors = colors;
		this._tabButton.buttonTextRef.color = Color.grey;
	}

	public void OnPanelDeselected()
	{
		ColorBlock colors = this._tabButton.ButtonRef.colors;
		colors.normalColor = Color.grey;
		this._tabButton.ButtonRef.colors = colors;
		this._tabButton.buttonTextRef.color = Color.black;
	}

	/// <summary>
	/// First control in spawn order, or null when no navigable controls were spawned.
	/// </summary>
	public Selectable GetTopmostSelectableControl()
	{
		if (this._navList.Count > 0)
		{
			return this._navList[0];
		}
		return null;
	}

	[SerializeField]
	private SliderUIPrefab _sliderPrefab;

	[SerializeField]
	private ToggleUIPrefab _togglePrefab;

	[SerializeField]
	private StringListSelectorPrefab _stringListPrefab;

	[SerializeField]
	private ButtonUIPrefab _buttonPrefab;

	[SerializeField]
	private GameObject _spacerPrefab;

	[SerializeField]
	private GameObject _subHeaderPrefab;

	[SerializeField]
	private GameObject _settingsColumn;

	[SerializeField]
	private OptionsMenuPanelInformation _PCSettingsInformation;

	[SerializeField]
	private OptionsMenuPanelInformation _SwitchSettingsInformation;

	[SerializeField]
	private CRTEffect _crtEffect;

	[SerializeField]
	private OptionsMenuTipWindow _TipWindow;

	/// <summary>
	/// Spawned spacer and sub-header objects, kept so Start can destroy them before spawning again.
	/// </summary>
	private readonly List<GameObject> _spacerPrefabs = new List<GameObject>();

	private readonly List<GameObject> _subHeaderPrefabs = new List<GameObject>();

	/// <summary>
	/// Selectable controls in spawn order; this order defines the explicit up/down navigation
	/// chain.
	/// </summary>
	private readonly List<Selectable> _navList = new List<Selectable>();

	public MenuButtonHolder _tabButton;

	public MenuButtonHolder _applyButton;

	public MenuButtonHolder _revertToDefaultsButton;

	private bool _isDirty;

	/// <summary>
	/// While true, TrySetDirty ignores control changes.
	/// </summary>
	private bool _setupPhase;

	public MaterialHelper[] pauseBGMatHelper;

	private SliderUIPrefab _aimAssistSlider;

	private SliderUIPrefab _FovSlider;

	private SliderUIPrefab _mouseSensitivitySlider;

	private SliderUIPrefab _gamepadSensitivityHorizontalSlider;

	private SliderUIPrefab _gamepadSensitivityVerticalSlider;

	private SliderUIPrefab _musicVolumeSlider;

	private SliderUIPrefab _masterVolumeSlider;

	private SliderUIPrefab _SFXVolumeSlider;

	private ToggleUIPrefab _ambientOcclusionToggle;

	private StringListSelectorPrefab _antiAliasingSelector;

	private ToggleUIPrefab _crtEffectToggle;

	private StringListSelectorPrefab _fullscreenSelector;

	private ToggleUIPrefab _lockOnToggle;

	private ToggleUIPrefab _invertYAxisToggle;

	private ToggleUIPrefab _mouseSmoothingToggle;

	private ToggleUIPrefab _vSyncToggle;

	private StringListSelectorPrefab _frameCapSelector;

	private StringListSelectorPrefab _shadowQualitySelector;

	private StringListSelectorPrefab _resolutionSelector;

	private StringListSelectorPrefab _languageSelector;

	private StringListSelectorPrefab _responseCurveSelector;

	private ButtonUIPrefab _rebindControlsButton;

	private ToggleUIPrefab _gyroEnabledToggle;

	private SliderUIPrefab _gyroSensitivityHorizontalSlider;

	private SliderUIPrefab _gyroSensitivityVerticalSlider;

	private StringListSelectorPrefab _gyroAxisSelector;

	private SliderUIPrefab _gyroDetachedSensitivityHorizontalSlider;

	private SliderUIPrefab _gyroDetachedSensitivityVerticalSlider;

	private StringListSelectorPrefab _gyroDetachedAxisSelector;

	private StringListSelectorPrefab _gyroJoyConSelector;

	/// <summary>
	/// Index-aligned with _possibleLanguagesKeys: position i in the language selector shows key i
	/// and sets language name i.
	/// </summary>
	private readonly string[] _possibleLanguages = new string[]
	{
		"English",
		"French",
		"Italian",
		"German",
		"Spanish",
		"Russian",
		"Japanese",
		"Korean",
		"Chinese (Simplified)",
		"Chinese",
		"Polish",
		"Portuguese (Brazil)",
		"Spanish (Latin Americas)",
		"Portuguese",
		"Turkish"
	};

	private readonly string[] _possibleLanguagesKeys = new string[]
	{
		"Interface/LANG_EN",
		"Interface/LANG_FR",
		"Interface/LANG_IT",
		"Interface/LANG_GR",
		"Interface/LANG_SP",
		"Interface/LANG_RU",
		"Interface/LANG_JP",
		"Interface/LANG_KR",
		"Interface/LANG_CHS",
		"Interface/LANG_CH",
		"Interface/LANG_P",
		"Interface/LANG_PB",
		"Interface/LANG_SLA",
		"Interface/LANG_PT",
		"Interface/LANG_TU"
	};

	/// <summary>
	/// Selector position is stored directly as prefs.joystickResponseCurve, so reordering these
	/// keys changes what stored values mean.
	/// </summary>
	private readonly string[] _possibleJoystickCurves = new string[]
	{
		"Interface/OPTIONS_CURVE_NONE",
		"Interface/OPTIONS_CURVE_PRECISE",
		"Interface/OPTIONS_CURVE_SMOOTH",
		"Interface/OPTIONS_CURVE_AGGRESSIVE"
	};

	/// <summary>
	/// Filled once from Screen.resolutions with adjacent duplicate sizes removed; the resolution
	/// selector's positions index into it.
	/// </summary>
	private readonly List<Resolution> _possibleResolutions = new List<Resolution>();

	/// <summary>
	/// Sorted frame caps where -1 is the unlimited entry; the frame-cap selector's positions index
	/// into it.
	/// </summary>
	private List<int> _possibleFrameCaps = new List<int>();

	private readonly string[] _gyroAxisKeys = new string[]
	{
		"Interface/OPTIONS_GYRO_YAW",
		"Interface/OPTIONS_GYRO_ROLL"
	};

	private readonly string[] _gyroJoyConSides = new string[]
	{
		"Interface/OPTIONS_GYRO_JOYCON_SIDE_OPTION_LEFT",
		"Interface/OPTIONS_GYRO_JOYCON_SIDE_OPTION_RIGHT"
	};

	private bool _tabButtonHasAssignedAction;

	/// <summary>
	/// Starts true so the first Update on a clean panel runs the not-dirty branch and sets up the
	/// apply button and navigation.
	/// </summary>
	private bool _wasDirty = true;

	/// <summary>
	/// Settings that IsMenuSettingSliderBased reports as slider-backed.
	/// </summary>
	public static readonly OptionMenuSetting[] SliderBasedOptionMenuSettings = new OptionMenuSetting[]
	{
		OptionMenuSetting.AimAssist,
		OptionMenuSetting.FieldofView,
		OptionMenuSetting.GamepadSensitivityHorizontal,
		OptionMenuSetting.GamepadSensitivityVertical,
		OptionMenuSetting.MouseSensitivity,
		OptionMenuSetting.FieldofView,
		OptionMenuSetting.MusicVolume,
		OptionMenuSetting.SFXVolume,
		OptionMenuSetting.GyroSensitivityHorizontal,
		OptionMenuSetting.GyroSensitivityVertical,
		OptionMenuSetting.GyroDetachedSensitivityHorizontal,
		OptionMenuSetting.GyroDetachedSensitivityVertical,
		OptionMenuSetting.MasterVolume
	};
}
