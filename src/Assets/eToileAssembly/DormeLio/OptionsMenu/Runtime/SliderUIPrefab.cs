/*
 * Wraps a Unity Slider that works in whole-number step indices from 0 to _totalSteps while
 * exposing a real-valued setting. Initialise derives the range and step count from an option
 * entry. The Value setter maps a real value onto a step, and each slider move maps back, clamps,
 * relabels the title and reports through OnSliderValueChanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderUIPrefab : MonoBehaviour
{
    [SerializeField] private Slider _slider;
	[SerializeField] private TorvaBexLocalizedText _titleText;

    private bool _clampToStep = true;
	private string _localisationKey;
	private OptionsMenuPanelInformation.OptionEntry _optionEntry;

	[SerializeField] private UISelectableSpriteDisplay _selectableSpriteDisplay;

	private float _totalRange;
	private int _totalSteps;
	private float _currentValue;
	public System.Action<float> OnSliderValueChanged = null;

	public Selectable SelectableItem { get { return _slider; } }
	/// <summary>
	/// The setter reads the option entry and range stored by Initialise, so it must not run before
	/// Initialise.
	/// </summary>
	public float Value { get { return _currentValue;  } set
		{
			// Example with min 0, max 1 and step 0.25: _totalSteps is 4, so 0.6 gives 2.4, which
			// rounds to step 2, and UpdateCurrentValue turns that back into 0.5.
			float sliderValue = (value - _optionEntry.SliderMinimum) / _totalRange * _totalSteps;

			if (_clampToStep)
				sliderValue = Mathf.Round(sliderValue);

			sliderValue = Mathf.Clamp(sliderValue, 0, _totalSteps);

			// Setting the value without notify means code-driven changes do not fire
			// OnSliderValueChanged.
			_slider.SetValueWithoutNotify(sliderValue);
			UpdateCurrentValue();
			UpdateText();
		}
	}

    void Start()
    {
        _slider.onValueChanged.AddListener(OnSliderChanged);
	}

	public void Initialise(float sliderValue, string localisationKey, OptionsMenuPanelInformation.OptionEntry optionEntry, System.Action onSelectSpriteDisplay, System.Action onExitSpriteDisplay)
	{
		_localisationKey = localisationKey;
        _optionEntry = optionEntry;

		_totalRange = optionEntry.SliderMaximum - optionEntry.SliderMinimum;
		_totalSteps = Mathf.CeilToInt(_totalRange / optionEntry.StepSize);

		_slider.minValue = 0;
		_slider.maxValue = _totalSteps;
		_slider.wholeNumbers = true;
		Value = sliderValue;

		_selectableSpriteDisplay.Initialize(onSelectSpriteDisplay, onExitSpriteDisplay);
	}

	void OnSliderChanged(float val)
    {
		UpdateCurrentValue();
		UpdateText();
        
        OnSliderValueChanged?.Invoke(_currentValue);
	}

	void UpdateCurrentValue() 
    {
		_currentValue = _optionEntry.SliderMinimum + ((float)_slider.value / _totalSteps) * _totalRange;

		// A clamp bound of zero or more is applied; a negative bound disables that clamp.
		if (_optionEntry.SliderClampMinimum > -Mathf.Epsilon)
		{
			_currentValue = Mathf.Max(_currentValue, _optionEntry.SliderClampMinimum);
		}

		if (_optionEntry.SliderClampMaximum > -Mathf.Epsilon)
		{
            _currentValue = Mathf.Min(_currentValue, _optionEntry.SliderClampMaximum);
		}
	}

	void UpdateText()
	{
		// Uses the clamped _currentValue, formatted with the entry's format string, inside
		// brackets.
		_titleText.SetKey(_localisationKey, new TorvaBexReplacementPair("[{0}]", "[" + Value.ToString(_optionEntry.SliderValueFormatString) + "]", false));
	}

	public void SetLocalisationKey(string key)
    {
		_localisationKey = key;
		UpdateText();
    }
}
