// The game's input wrapper: one input action per GameActions value (from NWControls), read as
// buttons and axes, plus the last used device, its class and the button prompts shown in menus.
using RewiredConsts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class GameInput : Singleton<GameInput>
{
    public enum GameActions
    {
        MoveHorizontal,
        MoveVertical,
        LookHorizontal,
        LookVertical,
        Jump,
        FireCard,
        FireCardAlt,
        SwapCard,
        Restart,
        Pause,
        Start,
        Leaderboards,
        MenuTabLeft,
        MenuTabRight,
        UISubmit,
        UICancel,
        DialogueAdvance,
        DialogueFastForward
    }

    public enum InputType
    {
        Game,
        Menu
    }

    public enum InputDeviceClass
    {
        Unknown,
        Keyboard,
        Mouse,
        Gamepad
    }

    public NWControls Controls;
    public InputDevice LastUsedDevice;
    public UnityEvent<InputDevice> lastUsedDeviceChangedEvent = new UnityEvent<InputDevice>();
    public bool IsDeviceChangedToNonMouse;
    public bool IsReadyForGamepadSubmitHandling = true;

    /// <summary>
    /// One action per GameActions value, indexed by the enum's integer value. Every read here
    /// depends on that order matching.
    /// </summary>
    InputAction[] _actions;

    /// <summary>
    /// Looks up each action by its enum name. FindAction with throwIfNotFound set to true throws if
    /// the controls lack any of these names. Every action's performed callback feeds the
    /// last-used-device tracking.
    /// </summary>
    void Awake()
    {
        Controls = new NWControls();
        string[] names = System.Enum.GetNames(typeof(GameActions));
        _actions = new InputAction[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            _actions[i] = Controls.FindAction(names[i], true);
            _actions[i].performed += OnActionPerformed;
        }
        Controls.Enable();
    }

    /// <summary>
    /// Applies the saved binding overrides and then enables the controls again.
    /// </summary>
    public void Initialize()
    {
        LoadPrefs();
        Controls.Enable();
    }

    public void LoadPrefs()
    {
        // Without prefs the default bindings stay in place.
        if (GameDataManager.prefs != null)
        {
            Controls.LoadBindingOverridesFromJson(GameDataManager.prefs.controlOverrideJson);
        }
    }

    void OnActionPerformed(InputAction.CallbackContext context)
    {
        // A null context control, or input from the same device as before, changes nothing.
        InputDevice device = context.control != null ? context.control.device : null;
        if (device == null || device == LastUsedDevice)
        {
            return;
        }
        // Read before LastUsedDevice is overwritten, so it describes the device being left. Before
        // any input this counts as mouse. So the first keyboard or gamepad press also raises the
        // non-mouse flags.
        bool wasMouse = GetLastActiveDeviceClass() == InputDeviceClass.Mouse;
        LastUsedDevice = device;
        if (wasMouse && GetDeviceClass(device) != InputDeviceClass.Mouse)
        {
            // This class only ever sets these two flags here. Nothing shown here clears them.
            IsDeviceChangedToNonMouse = true;
            IsReadyForGamepadSubmitHandling = false;
        }
        lastUsedDeviceChangedEvent.Invoke(device);
    }

    // Gameplay input is held back while the developer console takes the keyboard.
    InputAction Read(GameActions action, InputType inputType)
    {
        // Menu reads skip this check, so menus still respond while gameplay reads return null.
        if (inputType == InputType.Game && !RM.acceptInputConsole)
        {
            return null;
        }
        return _actions[(int)action];
    }

    public bool GetButton(GameActions action, InputType inputType = InputType.Game)
    {
        InputAction inputAction = Read(action, inputType);
        return inputAction != null && inputAction.IsPressed();
    }

    public bool GetButtonDown(GameActions action, InputType inputType = InputType.Game)
    {
        InputAction inputAction = Read(action, inputType);
        return inputAction != null && inputAction.WasPressedThisFrame();
    }

    public bool GetButtonUp(GameActions action, InputType inputType = InputType.Game)
    {
        InputAction inputAction = Read(action, inputType);
        return inputAction != null && inputAction.WasReleasedThisFrame();
    }

    /// <summary>
    /// Returns the raw value with no smoothing.
    /// </summary>
    public float GetAxis(GameActions action, InputType inputType = InputType.Game)
    {
        return GetAxisRaw(action, inputType);
    }

    public float GetAxisRaw(GameActions action, InputType inputType = InputType.Game)
    {
        InputAction inputAction = Read(action, inputType);
        // ReadValue<float> requires the action to produce a float value.
        return inputAction != null ? inputAction.ReadValue<float>() : 0f;
    }

    public bool WasSubmitPressed()
    {
        return GetButtonDown(GameActions.UISubmit, InputType.Menu);
    }

    public bool WasKeyboardArrowsPressed()
    {
        // Goes straight to the actions rather than through Read, so the console check does not
        // apply here.
        return IsArrowPress(_actions[(int)GameActions.MoveHorizontal]) || IsArrowPress(_actions[(int)GameActions.MoveVertical]);
    }

    static bool IsArrowPress(InputAction action)
    {
        // Counts only a press this frame whose active control name ends in "Arrow", such as
        // "upArrow". WASD keys on the same action do not count.
        return action.WasPerformedThisFrame() && action.activeControl != null && action.activeControl.name.EndsWith("Arrow");
    }

    // Before any input the player is taken to be on mouse and keyboard.
    public InputDeviceClass GetLastActiveDeviceClass()
    {
        return LastUsedDevice == null ? InputDeviceClass.Mouse : GetDeviceClass(LastUsedDevice);
    }

    public bool IsUsingGamepad()
    {
        return GetLastActiveDeviceClass() == InputDeviceClass.Gamepad;
    }

    InputDeviceClass GetDeviceClass(InputDevice device)
    {
        // Classifies by the device's name, for example "Keyboard", "Mouse" or "Gamepad".
        return device == null ? InputDeviceClass.Unknown : GetDeviceClassFromPath(device.name);
    }

    public InputDeviceClass GetDeviceClassFromPath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return InputDeviceClass.Unknown;
        }
        // The match is case-insensitive. The tests run in order, so a name containing both
        // "keyboard" and "pad" is classed as Keyboard.
        string lower = path.ToLowerInvariant();
        if (lower.Contains("keyboard"))
        {
            return InputDeviceClass.Keyboard;
        }
        if (lower.Contains("mouse"))
        {
            return InputDeviceClass.Mouse;
        }
        if (lower.Contains("gamepad") || lower.Contains("controller") || lower.Contains("pad") || lower.Contains("joystick"))
        {
            return InputDeviceClass.Gamepad;
        }
        return InputDeviceClass.Unknown;
    }

    // The device layout of a binding ("Keyboard" for "<Keyboard>/space"), with or without overrides.
    public string GetDeviceNameByBindingIndex(InputAction action, int bindingIndex, bool includeOverrides)
    {
        // The default options include overrides. IgnoreBindingOverrides reports the layout of the
        // binding as originally authored.
        InputBinding.DisplayStringOptions options = includeOverrides ? default : InputBinding.DisplayStringOptions.IgnoreBindingOverrides;
        action.GetBindingDisplayString(bindingIndex, out string deviceLayoutName, out string controlPath, options);
        return deviceLayoutName;
    }

    // The prompt for an action on the device in use: a key name for keyboard keys, otherwise a sprite
    // of the "Interface" sprite sheet sized from the font size.
    public string GetKey(GameActions action, int fontSize, int bindingIndex = -1, int sizePercent = 100, float verticalOffset = 0f, bool keyboardAsSprite = false)
    {
        InputAction inputAction = _actions[(int)action];
        InputDeviceClass deviceClass = GetLastActiveDeviceClass();
        // A negative bindingIndex means search for the first binding suited to the device class in
        // use.
        if (bindingIndex < 0)
        {
            bindingIndex = FindBindingIndex(inputAction, deviceClass);
        }
        if (bindingIndex < 0)
        {
            // An empty string means the action has no usable binding for the device in use.
            return "";
        }
        string display = inputAction.GetBindingDisplayString(bindingIndex, out string deviceLayoutName, out string controlPath);
        // Keyboard keys become uppercased display text, such as "SPACE". Mouse and gamepad
        // bindings, and keyboard ones when keyboardAsSprite is set, become sprite tags.
        if (GetDeviceClassFromPath(deviceLayoutName) == InputDeviceClass.Keyboard && !keyboardAsSprite)
        {
            return display.ToUpperInvariant();
        }
        // The sprite name joins the layout and the control path, with slashes turned into
        // underscores. For example, layout "Gamepad" with path "dpad/up" gives "Gamepad_dpad_up".
        string sprite = "<sprite=\"Interface\" name=\"" + deviceLayoutName + "_" + controlPath.Replace('/', '_') + "\">";
        if (verticalOffset != 0f)
        {
            // The invariant culture keeps "." as the decimal mark in every locale, so 0.25 yields
            // "<voffset=0.25em>".
            sprite = "<voffset=" + verticalOffset.ToString(System.Globalization.CultureInfo.InvariantCulture) + "em>" + sprite + "</voffset>";
        }
        // This is integer arithmetic and truncates. For example, size 36 at 75% gives 27, and size
        // 30 at 33% gives 9.
        return "<size=" + (fontSize * sizePercent / 100) + ">" + sprite + "</size>";
    }

    int FindBindingIndex(InputAction action, InputDeviceClass deviceClass)
    {
        // Unknown counts as keyboard and mouse. Only a Gamepad class selects gamepad bindings.
        bool keyboardAndMouse = deviceClass != InputDeviceClass.Gamepad;
        for (int i = 0; i < action.bindings.Count; i++)
        {
            InputDeviceClass bindingClass = GetDeviceClassFromPath(GetDeviceNameByBindingIndex(action, i, true));
            bool matches = keyboardAndMouse
                ? bindingClass == InputDeviceClass.Keyboard || bindingClass == InputDeviceClass.Mouse
                : bindingClass == InputDeviceClass.Gamepad;
            // Composite heads are skipped because they carry no device of their own. Their part
            // bindings are not composites, so a part such as a single key of a composite can be
            // returned.
            if (matches && !action.bindings[i].isComposite)
            {
                return i;
            }
        }
        return -1;
    }
}
