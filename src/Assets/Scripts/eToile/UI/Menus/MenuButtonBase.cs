/*
 * Turns Unity pointer, selection and submit events on a button into callbacks registered through
 * SetMouseEvents, choosing each path by the input device class GameInput last saw. Pointer enter,
 * exit and click fire mouse callbacks only when the mouse was last active. Select, deselect and
 * submit fire the gamepad or click callbacks only when it was not. The pointer handlers do nothing
 * until Start has found a sibling Button, and they stay idle while that Button is not
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuButtonBase : MonoBehaviour, 
    IPointerEnterHandler, 
    IPointerExitHandler, 
    IPointerClickHandler, 
    ISelectHandler,
    IDeselectHandler,
    ISubmitHandler
{
    /// <summary>
    /// These delegates take no arguments, so the registered callbacks never see the event data.
    /// </summary>
    public delegate void MouseEvent();
    public delegate void GamepadEvent();

    private MouseEvent MouseExitEvent;
    private MouseEvent MouseEnterEvent;
    private MouseEvent MouseOverEvent;
    private MouseEvent MouseEventClick;
    
    private GamepadEvent GamepadEnterEvent;
    private GamepadEvent GamepadExitEvent;

    private Button _buttonReference;
    private Image _imageReference;

    private UICopyImage _imageCopyHandler;

    private void Start()
    {
        if (_buttonReference == null)
        {
            _buttonReference = GetComponent<Button>();
        }
        if (_imageReference == null)
        {
            _imageReference = GetComponent<Image>();
        }
        if (_imageCopyHandler == null)
        {
            // GetComponentInChildren also checks this object itself before its children.
            _imageCopyHandler = GetComponentInChildren<UICopyImage>();
        }
    }

    /// <summary>
    /// Every call replaces all six callbacks, and any optional one left out becomes null, so its
    /// event is then ignored.
    /// </summary>
    public void SetMouseEvents(MouseEvent enterEvent, MouseEvent exitEvent, MouseEvent clickEvent, MouseEvent overEvent = null, GamepadEvent gamepadEnterEvent = null, GamepadEvent gamepadExitEvent = null)
    {
        MouseExitEvent = exitEvent;
        MouseEnterEvent = enterEvent;
        MouseEventClick = clickEvent;
        MouseOverEvent = overEvent;
        GamepadEnterEvent = gamepadEnterEvent;
        GamepadExitEvent = gamepadExitEvent;
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (_buttonReference == null || !_buttonReference.interactable)
            return;
        // If we're using the Mouse, trigger the mouse enter event. Otherwise, if the keyboard
        // was used last, trigger the mouseOver event.
        if (MouseEnterEvent != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse)
        {
            MouseEnterEvent();
        }
        else if (MouseOverEvent != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Keyboard)
        {
            // With the keyboard last active, hovering fires the over callback instead of enter;
            // with a gamepad or any other class it fires nothing.
            MouseOverEvent();
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (_buttonReference == null || !_buttonReference.interactable)
            return;
        // There is no keyboard branch here, so with the keyboard last active, leaving the button
        // fires nothing.
        if (MouseExitEvent != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse)
        {
            MouseExitEvent();
        }
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if (_buttonReference == null || !_buttonReference.interactable)
            return;
        // Clicks count only from the mouse; keyboard and gamepad activation arrives through
        // OnSubmit instead.
        if (MouseEventClick != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse)
        {
            MouseEventClick();
        }
    }
    public void OnSelect(BaseEventData eventData)
    {
        // Unlike the pointer handlers, a missing Button does not block selection; only a Button
        // that exists and is not interactable does.
        if(_buttonReference != null && !_buttonReference.interactable)
            return;

        // If we're using the Gamepad or Keyboard, trigger the gamepad entering event.  
        // Keyboard controls sets the button as selected.
        if ( GamepadEnterEvent != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Mouse)
        {
            GamepadEnterEvent();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // There is no interactable check here, so a button that becomes non-interactable while
        // selected still gets its exit callback.
        if( GamepadExitEvent != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Mouse)
        {
            if(_imageReference != null && _buttonReference != null)
            {
                // Before the exit callback, the image tint is reset to the Button's normal colour
                // and the child copy helper copies the text and image colour again.
                _imageReference.color = _buttonReference.colors.normalColor;
            }
            if(_imageCopyHandler != null)
            {
                _imageCopyHandler.CopyTextAndImageColor();
            }
            GamepadExitEvent();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if(!_buttonReference.interactable)
            return;

        // Submit reuses the click callback, so one registered action serves both mouse clicks and
        // keyboard or gamepad submission.
        if( MouseEventClick != null && Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Mouse)
        {
            // Do not allow keyboard/gamepad submission if we're still holding previous button submission.
            if (!Singleton<GameInput>.Instance.IsReadyForGamepadSubmitHandling)
                return;
            MouseEventClick();
        }
    }
}
