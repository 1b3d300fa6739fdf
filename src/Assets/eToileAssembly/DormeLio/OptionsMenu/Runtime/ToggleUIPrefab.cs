/*
 * Wraps a Unity Toggle with a localized title and a hover sprite display. Setting Value from code
 * does not notify, while user clicks reach OnToggleValueChanged through the listener added in
 * Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleUIPrefab : MonoBehaviour
{
    [SerializeField] private Toggle _toggle;
	[SerializeField] private TorvaBexLocalizedText _titleText;
	[SerializeField] private UISelectableSpriteDisplay _selectableSpriteDisplay;

	public System.Action<bool> OnToggleValueChanged = null;

	public Selectable SelectableItem { get { return _toggle; } }
	/// <summary>
	/// Uses SetIsOnWithoutNotify, so Initialise and other code-driven sets never raise
	/// OnToggleValueChanged.
	/// </summary>
	public bool Value { get { return _toggle.isOn; } set { _toggle.SetIsOnWithoutNotify(value); } }

    void Start()
    {
        _toggle.onValueChanged.AddListener(OnToggleChanged);
	}

	public void Initialise(bool toggleValue, string localisationKey, System.Action onSelectSpriteDisplay, System.Action onExitSpriteDisplay)
	{
		Value = toggleValue;
		SetLocalisationKey(localisationKey);
		_selectableSpriteDisplay.Initialize(onSelectSpriteDisplay, onExitSpriteDisplay);
	}

    void OnToggleChanged(bool val)
    {
        if (OnToggleValueChanged != null)
            OnToggleValueChanged(val);
	}

	public void SetLocalisationKey(string key)
    {
		_titleText.SetKey(key);
    }
}
