/*
 * A selectable control that cycles through a list of strings with wrap-around, driven by its left
 * and right buttons or by left/right move input. Its text shows either a localisation key or the
 * raw string, depending on SetStrings. SetStrings must supply a non-empty list before any
 * selection or button press, and SetTitleKey wires the title and the hover and change callbacks.
 * Selection state tints every graphic in _imagesToSelect instead of using a single target graphic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StringListSelectorPrefab : Selectable
{
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _rightButton;
    /// <summary>
    /// Every graphic here receives the cross-faded state tint in DoStateTransition.
    /// </summary>
    [SerializeField] private List<Graphic> _imagesToSelect = null;
	[SerializeField] protected TorvaBexLocalizedText _titleText;
	[SerializeField] protected TorvaBexLocalizedText _selectionText;

	[SerializeField] private UISelectableSpriteDisplay _selectableSpriteDisplay;

	public System.Action OnSelectorValueChanged = null;
	protected List<string> _possibleStrings;
	protected int _currentStringIndex = 0;
	protected string _localisationKey;

	public Selectable SelectableItem { get { return this; } }
	public string CurrentSelectedString { get { return _possibleStrings[_currentStringIndex]; } }

	/// <summary>
	/// Called after OnSelectorValueChanged on each user-driven change.
	/// </summary>
	Action _onUpdateCurrentSelectedString = null;

	bool _localisedText = true;

    void Start()
    {
        _leftButton.onClick.AddListener(OnLeftButtonPressed);
        _rightButton.onClick.AddListener(OnRightButtonPressed);
    }

    public void SetTitleKey(string key, System.Action onSelectSpriteDisplay, System.Action onExitSpriteDisplay, System.Action onUpdateCurrentSelectedString)
    {
		_localisationKey = key;
		_titleText.SetKey(key);

		_selectableSpriteDisplay.Initialize(onSelectSpriteDisplay, onExitSpriteDisplay);

		_onUpdateCurrentSelectedString = onUpdateCurrentSelectedString;
    }

	/// <summary>
	/// Sets the index and label without firing either change callback, so it suits code-driven
	/// updates.
	/// </summary>
	public virtual void SetSelectionIndex(int currentIndex)
	{
		_currentStringIndex = currentIndex;

		if(_localisedText)
			_selectionText.SetKey(_possibleStrings[currentIndex]);
		else
			_selectionText.textMeshProUGUI.text = _possibleStrings[currentIndex];
	}

	public void SetStrings(List<string> strings, bool localised)
    {
		_possibleStrings = strings;
		_localisedText = localised;
		// The localized-text component is enabled only for localized lists. Otherwise the raw
		// string is written directly into its text mesh.
		_selectionText.enabled = localised;
    }

	public string GetCurrentSelectionString()
	{
		return _possibleStrings[_currentStringIndex];
	}

	public int GetCurrentSelectionIndex()
	{
        return _currentStringIndex;
	}

	protected void OnSelectorChanged()
    {
		if (OnSelectorValueChanged != null)
			OnSelectorValueChanged();

		if (_onUpdateCurrentSelectedString != null)
			_onUpdateCurrentSelectedString();
    }

	/// <summary>
	/// Wraps from the first entry to the last. The change callbacks run before the label updates,
	/// so listeners see the new index while the old text is still shown.
	/// </summary>
	protected virtual void OnLeftButtonPressed()
	{
		_currentStringIndex--;
		if (_currentStringIndex < 0)
		{
			_currentStringIndex = _possibleStrings.Count - 1;
		}
		OnSelectorChanged();

		if (_localisedText)
			_selectionText.SetKey(_possibleStrings[_currentStringIndex]);
		else
			_selectionText.textMeshProUGUI.text = _possibleStrings[_currentStringIndex];
	}

	/// <summary>
	/// Wraps from the last entry back to index 0.
	/// </summary>
	protected virtual void OnRightButtonPressed()
	{
		_currentStringIndex++;
		if (_currentStringIndex > _possibleStrings.Count - 1)
		{
			_currentStringIndex = 0;
		}
		OnSelectorChanged();

        if (_localisedText)
            _selectionText.SetKey(_possibleStrings[_currentStringIndex]);
        else
            _selectionText.textMeshProUGUI.text = _possibleStrings[_currentStringIndex];
    }

    /// <summary>
    /// The base is not called, so only the listed graphics are tinted. An instant transition uses a
    /// zero fade, and the fade ignores time scale and includes alpha.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color tintColor;
        switch (state)
        {
            case SelectionState.Normal:
                tintColor = colors.normalColor;
                break;
            case SelectionState.Highlighted:
                tintColor = colors.highlightedColor;
                break;
            case SelectionState.Pressed:
                tintColor = colors.pressedColor;
                break;
            case SelectionState.Selected:
                tintColor = colors.selectedColor;
                break;
            case SelectionState.Disabled:
                tintColor = colors.disabledColor;
                break;
            default:
                tintColor = Color.white;
                break;
        }
        foreach(var graph in _imagesToSelect)
        {
			graph.CrossFadeColor(tintColor, instant ? 0f : colors.fadeDuration, true, true);
		}

    }
    /// <summary>
    /// After the base navigation handling, left and right moves also cycle the value. Up and down
    /// only navigate.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);

        switch (eventData.moveDir)
        {
            case MoveDirection.Left:
                OnLeftButtonPressed();
                break;
            case MoveDirection.Right:
                OnRightButtonPressed();
                break;
        }
    }
}
