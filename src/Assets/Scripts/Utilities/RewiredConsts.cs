// The game's generated input constants and controls: the action names, and NWControls, which
// builds the "Gameplay" and "UI" action maps with their default keyboard, mouse and gamepad bindings.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RewiredConsts
{
    /// <summary>
    /// Each constant is the nameof a GameInput.GameActions member, so the string always equals the
    /// member's name. Renaming a member renames the action that NWControls builds.
    /// </summary>
    public static class Action
    {
        public const string MoveHorizontal = nameof(GameInput.GameActions.MoveHorizontal);
        public const string MoveVertical = nameof(GameInput.GameActions.MoveVertical);
        public const string LookHorizontal = nameof(GameInput.GameActions.LookHorizontal);
        public const string LookVertical = nameof(GameInput.GameActions.LookVertical);
        public const string Jump = nameof(GameInput.GameActions.Jump);
        public const string FireCard = nameof(GameInput.GameActions.FireCard);
        public const string FireCardAlt = nameof(GameInput.GameActions.FireCardAlt);
        public const string SwapCard = nameof(GameInput.GameActions.SwapCard);
        public const string Restart = nameof(GameInput.GameActions.Restart);
        public const string Pause = nameof(GameInput.GameActions.Pause);
        public const string Start = nameof(GameInput.GameActions.Start);
        public const string Leaderboards = nameof(GameInput.GameActions.Leaderboards);
        public const string MenuTabLeft = nameof(GameInput.GameActions.MenuTabLeft);
        public const string MenuTabRight = nameof(GameInput.GameActions.MenuTabRight);
        public const string UISubmit = nameof(GameInput.GameActions.UISubmit);
        public const string UICancel = nameof(GameInput.GameActions.UICancel);
        public const string DialogueAdvance = nameof(GameInput.GameActions.DialogueAdvance);
        public const string DialogueFastForward = nameof(GameInput.GameActions.DialogueFastForward);
    }

    /// <summary>
    /// Builds its InputActionAsset in code in the constructor. Every interface member then forwards
    /// to that asset, so enabling, lookup and enumeration act on both maps together.
    /// </summary>
    public class NWControls : IInputActionCollection2
    {
        public InputActionAsset asset { get; }

        public NWControls()
        {
            // Each new NWControls creates its own asset, so separate instances do not share
            // enabled state or binding overrides.
            asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "NWControls";

            InputActionMap gameplay = new InputActionMap("Gameplay");
            // Movement is a Value action with two 1D composites (WASD, then arrows) plus the stick
            // axis. In each pair the first key gives the negative direction, for example A or S
            // gives -1.
            AddAxis(gameplay, Action.MoveHorizontal, "<Keyboard>/a", "<Keyboard>/d", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow", "<Gamepad>/leftStick/x");
            AddAxis(gameplay, Action.MoveVertical, "<Keyboard>/s", "<Keyboard>/w", "<Keyboard>/downArrow", "<Keyboard>/upArrow", "<Gamepad>/leftStick/y");
            // Look actions take raw mouse delta, a per-frame movement, alongside stick values in
            // -1..1. These bindings, like the composites and stick bindings in AddAxis, get no
            // fixed id.
            gameplay.AddAction(Action.LookHorizontal, InputActionType.Value, "<Mouse>/delta/x").AddBinding("<Gamepad>/rightStick/x");
            gameplay.AddAction(Action.LookVertical, InputActionType.Value, "<Mouse>/delta/y").AddBinding("<Gamepad>/rightStick/y");
            AddButton(gameplay, Action.Jump, "<Keyboard>/space", "<Gamepad>/buttonSouth");
            AddButton(gameplay, Action.FireCard, "<Mouse>/leftButton", "<Gamepad>/rightTrigger", "<Keyboard>/f");
            AddButton(gameplay, Action.FireCardAlt, "<Mouse>/rightButton", "<Gamepad>/leftTrigger", "<Keyboard>/g");
            // SwapCard is a Value action that reads scroll y on the mouse and a plain button on
            // the gamepad.
            gameplay.AddAction(Action.SwapCard, InputActionType.Value, "<Mouse>/scroll/y").AddBinding("<Gamepad>/buttonNorth");
            AddButton(gameplay, Action.Restart, "<Keyboard>/r", "<Gamepad>/select");
            AddButton(gameplay, Action.Pause, "<Keyboard>/escape", "<Gamepad>/start");

            InputActionMap ui = new InputActionMap("UI");
            // Some controls appear in both maps, such as space, escape and buttonSouth. Enable
            // turns on the whole asset, so both maps can react to the same press.
            AddButton(ui, Action.Start, "<Keyboard>/space", "<Gamepad>/buttonSouth");
            AddButton(ui, Action.Leaderboards, "<Keyboard>/tab", "<Gamepad>/buttonWest");
            AddButton(ui, Action.MenuTabLeft, "<Keyboard>/q", "<Gamepad>/leftShoulder");
            AddButton(ui, Action.MenuTabRight, "<Keyboard>/e", "<Gamepad>/rightShoulder");
            AddButton(ui, Action.UISubmit, "<Keyboard>/enter", "<Gamepad>/buttonSouth");
            AddButton(ui, Action.UICancel, "<Keyboard>/escape", "<Gamepad>/buttonEast");
            AddButton(ui, Action.DialogueAdvance, "<Mouse>/leftButton", "<Keyboard>/space", "<Gamepad>/buttonSouth");
            AddButton(ui, Action.DialogueFastForward, "<Keyboard>/leftCtrl", "<Gamepad>/buttonEast");

            // The maps are added only once they are filled.
            asset.AddActionMap(gameplay);
            asset.AddActionMap(ui);
        }

        // Button bindings keep the same ids from run to run, as the generated asset's did, so that saved
        // binding overrides find them again.
        static void AddButton(InputActionMap map, string name, params string[] bindings)
        {
            // Every binding this helper adds gets a deterministic id. Bindings added some other
            // way do not.
            InputAction action = map.AddAction(name, InputActionType.Button);
            foreach (string binding in bindings)
            {
                // The key is read before AddBinding, so the count is this binding's index, for
                // example "Gameplay/Jump/0" for space and "Gameplay/Jump/1" for buttonSouth.
                // Reordering the paths in a call moves saved overrides onto a different binding.
                string key = map.name + "/" + name + "/" + action.bindings.Count;
                // An MD5 digest is 16 bytes, exactly the length the Guid(byte[]) constructor
                // requires.
                byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(key));
                action.AddBinding(new InputBinding(binding) { id = new System.Guid(hash) });
            }
        }

        static void AddAxis(InputActionMap map, string name, string negative, string positive, string altNegative, string altPositive, string stick)
        {
            InputAction action = map.AddAction(name, InputActionType.Value);
            // Negative comes before positive in both composites.
            action.AddCompositeBinding("1DAxis").With("Negative", negative).With("Positive", positive);
            action.AddCompositeBinding("1DAxis").With("Negative", altNegative).With("Positive", altPositive);
            action.AddBinding(stick);
        }

        /// <summary>
        /// Lists the bindings of both maps.
        /// </summary>
        public IEnumerable<InputBinding> bindings => asset.bindings;

        /// <summary>
        /// With throwIfNotFound false, an unknown name gives null, as Input System's FindAction
        /// does.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        public bool Contains(InputAction action)
        {
            return asset.Contains(action);
        }

        public void Enable()
        {
            asset.Enable();
        }

        public void Disable()
        {
            asset.Disable();
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return asset.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
