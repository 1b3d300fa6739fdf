/*
 * Lets a slider be edited only after a submit. Submit toggles edit mode: entering it tints the
 * image with the pressed color and restricts navigation to vertical, and leaving it stores the
 * current value as the committed one. When not in edit mode, any move resets the value to the last
 * committed one. Deselecting leaves edit mode and restores the default navigation and normal
 * color. Start must run before these events, since it caches the image and navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UISliderEditingHandler : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler, IMoveHandler
{
    [SerializeField] private Slider _sliderReference;

    private Image _imageReference;
    private Navigation _navigation;
    private Navigation.Mode _defaultNavigationMode;
    private bool _isInEditMode;
    private float _startValue;
    
    void Start()
    {
        _imageReference = _sliderReference.image;
        _navigation = _sliderReference.navigation;
        _defaultNavigationMode = _navigation.mode;
    }
    
    public void OnSelect(BaseEventData eventData)
    {
        _startValue = _sliderReference.value;
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        _isInEditMode = false;
        _startValue = _sliderReference.value;
        _navigation.mode = _defaultNavigationMode;
        // Navigation is a struct, so the edited copy must be assigned back for the change to take
        // effect.
        _sliderReference.navigation = _navigation;    
        _imageReference.color = _sliderReference.colors.normalColor;
    }
    
    public void OnSubmit(BaseEventData eventData)
    {
        _isInEditMode = !_isInEditMode;
        var colorBlock = _sliderReference.colors;
        if (_isInEditMode)
        {
            _imageReference.color = colorBlock.pressedColor;
            _navigation.mode = Navigation.Mode.Vertical;
            _sliderReference.navigation = _navigation;            
        }
        else
        {
            _startValue = _sliderReference.value;
            _imageReference.color = colorBlock.selectedColor;
            _navigation.mode = _defaultNavigationMode;
            _sliderReference.navigation = _navigation;            
        }        
    }

    public void OnMove(AxisEventData eventData)
    {
        if (!_isInEditMode)
        {
            // Outside edit mode, this undoes any value change made by the move, keeping the
            // committed value.
            _sliderReference.value = _startValue;                                    
        }
    }
}
