/*
 * Shows one tip at a time from the list TipsManager supplies and cycles through it on each
 * Refresh. A spring fades the text alpha toward 1, and animated changes restart that fade from 0.
 */
using Ink.Runtime;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UITipsWindow : MonoBehaviour {
	public class UITip {
		public string tipText;
		Tip _tip;
		public Tip GetTip() {
			return _tip;
		}

		public UITip(string newTipText) {
			tipText = newTipText;
		}
		public UITip(Tip tip) {
			this._tip = tip;
			tipText = this._tip.tipText;
		}
	}

	public TipsManager tipsManager;

	public TextMeshProUGUI tipText;
	public TorvaBexLocalizedText tipText_Localized;

	/// <summary>
	/// Start sets its target to 1, so each reset of CurrentValue to 0 fades the text back in.
	/// </summary>
	SpringFloat _tipAlphaSpring = new SpringFloat(10, 1, 1, 1, true);
	int _currentTipIndex = 0;
	List<UITip> _currentAvailableTips = new List<UITip>();

	void Start() {
		_tipAlphaSpring.CurrentValue = 0.0f;
		_tipAlphaSpring.TargetValue = 1;
	}

	void Update() {
		if (gameObject.activeInHierarchy) {
			_tipAlphaSpring.Update();

			tipText.alpha = _tipAlphaSpring.CurrentValue;
		}
	}

	public void SetupTips() {
		_currentAvailableTips = tipsManager.GetTips();
		Refresh(false);
	}

	/// <summary>
	/// Wraps the index before use and advances it afterwards, so successive calls step through the
	/// tips. Example: with 3 tips and the index at 3, it resets to 0, shows tip 0 and leaves the
	/// index at 1. With an empty list it logs a warning and the index becomes 1.
	/// </summary>
	public void Refresh(bool animate) {
		if (_currentTipIndex >= _currentAvailableTips.Count) {
			_currentTipIndex = 0;
		}

		if (_currentTipIndex < _currentAvailableTips.Count) {
			SetTip(_currentAvailableTips[_currentTipIndex], animate);
		} else {
			Debug.LogWarning("Couldn't find tip!");
		}

		_currentTipIndex++;
	}

	public void SetTip(UITip newTip, bool animateAlpha) {
		// The restart tip gets the player's current key binding swapped into its placeholder,
		// rendered as a TMP sprite when the key string names an interface icon.
		if (newTip.GetTip().tipID == "TIP_ID_RESTART") {
			string KeyboardRestart = GameInput.Instance.GetKey(GameInput.GameActions.Restart, tipText_Localized.GetFontSize());
			TorvaBexReplacementPair keyReplacement = new TorvaBexReplacementPair("[{Restart}]", KeyboardRestart, isTMPSprite: KeyboardRestart.Contains("Interface"));

			tipText_Localized.SetKey(newTip.tipText, new TorvaBexReplacementPair[] { keyReplacement });
		} else {
			tipText_Localized.SetKey(newTip.tipText);
		}
		
		if (animateAlpha) {
			_tipAlphaSpring.CurrentValue = 0;
		}
	}
}
