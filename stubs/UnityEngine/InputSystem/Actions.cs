// Stand-in for UnityEngine.InputSystem's actions, maps, assets and bindings. No devices are read:
// the host or a test drives each action through the stand-in-only SetValue/Press/Release, and the
// action's phase, frame-stamped presses and callbacks follow from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1,
            DontOmitDevice = 2,
            DontIncludeInteractions = 4,
            IgnoreBindingOverrides = 8
        }

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            id = Guid.Empty;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        public Guid id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string action { get; set; }
        public string groups { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath => overridePath ?? path;

        public override string ToString()
        {
            return (action != null ? action + ":" : "") + effectivePath;
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control => action?.activeControl;
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return action != null ? action.ReadValue<TValue>() : default;
            }

            public object ReadValueAsObject()
            {
                return action?.ReadValueAsObject();
            }
        }

        // A composite being built: each part becomes a binding marked isPartOfComposite.
        public struct CompositeSyntax
        {
            private readonly InputAction _action;

            internal CompositeSyntax(InputAction action)
            {
                _action = action;
            }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                InputBinding part = new InputBinding(binding, _action.name, groups, processors, null, name) { isPartOfComposite = true };
                _action.AddBindingInternal(part);
                return this;
            }
        }

        private const float PressPoint = 0.5f;

        internal readonly List<InputBinding> _bindings = new List<InputBinding>();
        private object _value;
        private bool _enabled;
        private bool _pressed;
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;
        private int _performedFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            // Interactions and processors are only stored. SetValue applies neither, so a hold or
            // tap never delays Performed and a scale or invert never changes the value read back.
            // Unity runs both on each control change.
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; }
        public string interactions { get; }
        public string processors { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => _bindings;
        public InputControl activeControl { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => _enabled;
        public bool triggered => WasPerformedThisFrame();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (!_enabled)
            {
                _enabled = true;
                phase = InputActionPhase.Waiting;
            }
        }

        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled, canceled);
            }
            _enabled = false;
            phase = InputActionPhase.Disabled;
        }

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            AddBindingInternal(new InputBinding(path, name, groups, processors, interactions));
        }

        public void AddBinding(InputBinding binding)
        {
            AddBindingInternal(binding);
        }

        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            AddBindingInternal(new InputBinding(composite, name, null, processors, interactions) { isComposite = true });
            return new CompositeSyntax(this);
        }

        internal void AddBindingInternal(InputBinding binding)
        {
            if (binding.id == Guid.Empty)
            {
                binding.id = Guid.NewGuid();
            }
            binding.action = name;
            _bindings.Add(binding);
        }

        internal void SetOverridePath(int bindingIndex, string overridePath)
        {
            InputBinding binding = _bindings[bindingIndex];
            binding.overridePath = overridePath;
            _bindings[bindingIndex] = binding;
        }

        internal InputAction Clone()
        {
            InputAction copy = new InputAction(name, type, null, interactions, processors, expectedControlType) { id = id };
            copy._bindings.AddRange(_bindings);
            return copy;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!_enabled || _value == null)
            {
                return default;
            }
            if (_value is TValue value)
            {
                return value;
            }
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)ToFloat(_value);
            }
            if (typeof(TValue) == typeof(bool))
            {
                return (TValue)(object)_pressed;
            }
            // In this stub, a value of another type is handled in one of three ways: a float
            // request gets a conversion (a Vector2 gives its length), a bool request gets the
            // pressed state, and anything else gets default. Unity throws
            // InvalidOperationException when the requested type does not match the value the
            // control produces.
            return default;
        }

        public object ReadValueAsObject()
        {
            return _enabled ? _value : null;
        }

        public bool IsPressed()
        {
            return _enabled && _pressed;
        }

        public bool WasPressedThisFrame()
        {
            return _enabled && _pressedFrame == Time.frameCount;
        }

        public bool WasReleasedThisFrame()
        {
            return _enabled && _releasedFrame == Time.frameCount;
        }

        public bool WasPerformedThisFrame()
        {
            return _enabled && _performedFrame == Time.frameCount;
        }

        // Stand-in-only: sets the action's current value (bool, float, Vector2 ...) as if a control had changed.
        public void SetValue(object value, InputControl control = null)
        {
            _value = value;
            if (control != null)
            {
                activeControl = control;
            }
            float actuation = Mathf.Abs(ToFloat(value));
            bool wasPressed = _pressed;
            _pressed = actuation >= PressPoint;
            if (_pressed && !wasPressed)
            {
                _pressedFrame = InputFrame.Current;
            }
            else if (!_pressed && wasPressed)
            {
                _releasedFrame = InputFrame.Current;
            }
            if (!_enabled)
            {
                return;
            }
            bool active = type == InputActionType.Button ? _pressed : actuation > 0f;
            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            if (type == InputActionType.PassThrough)
            {
                Perform();
            }
            else if (active && !inProgress)
            {
                Fire(InputActionPhase.Started, started);
                Perform();
            }
            else if (active && type == InputActionType.Value)
            {
                Perform();
            }
            else if (!active && inProgress)
            {
                Fire(InputActionPhase.Canceled, canceled);
            }
            if (phase == InputActionPhase.Canceled || type == InputActionType.PassThrough)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        // Stand-in-only: a button press and release.
        public void Press(InputControl control = null)
        {
            SetValue(1f, control);
        }

        public void Release(InputControl control = null)
        {
            SetValue(0f, control);
        }

        private void Perform()
        {
            _performedFrame = InputFrame.Current;
            Fire(InputActionPhase.Performed, performed);
        }

        private void Fire(InputActionPhase newPhase, Action<CallbackContext> callback)
        {
            phase = newPhase;
            callback?.Invoke(new CallbackContext(this, newPhase));
        }

        private static float ToFloat(object value)
        {
            switch (value)
            {
                case bool b: return b ? 1f : 0f;
                case float f: return f;
                case double d: return (float)d;
                case int i: return i;
                case Vector2 v2: return v2.magnitude;
                case Vector3 v3: return v3.magnitude;
                default: return 0f;
            }
        }

        public override string ToString()
        {
            return actionMap != null ? actionMap.name + "/" + name : name;
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; }
        public Guid id { get; private set; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => _actions;
        public IReadOnlyList<InputBinding> bindings => _actions.SelectMany(a => a.bindings).ToList();
        IEnumerable<InputBinding> IInputActionCollection2.bindings => bindings;
        public bool enabled => _actions.Any(a => a.enabled);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            // Unity throws on a null or empty name, on a name the map already holds, and on a map
            // that is enabled. This stub adds the action in every case, so FindAction returns the
            // first of two same-named actions.
            InputAction action = new InputAction(name, type, null, interactions, processors, expectedControlType);
            if (binding != null)
            {
                action.AddBinding(binding, groups: groups);
            }
            action.actionMap = this;
            _actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = _actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == actionNameOrId);
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            }
            return found;
        }

        public bool Contains(InputAction action)
        {
            return _actions.Contains(action);
        }

        public void Enable()
        {
            _actions.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            _actions.ForEach(a => a.Disable());
        }

        public InputActionMap Clone()
        {
            InputActionMap copy = new InputActionMap(name) { id = id };
            foreach (InputAction action in _actions)
            {
                InputAction actionCopy = action.Clone();
                actionCopy.actionMap = copy;
                copy._actions.Add(actionCopy);
            }
            return copy;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return _actions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        public IEnumerable<InputBinding> bindings => _maps.SelectMany(m => m.bindings);
        public bool enabled => _maps.Any(m => m.enabled);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap map = new InputActionMap(name);
            AddActionMap(map);
            return map;
        }

        public void AddActionMap(InputActionMap map)
        {
            map.asset = this;
            _maps.Add(map);
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = _maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || m.id.ToString() == nameOrId);
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'");
            }
            return found;
        }

        // Takes "Map/Action" or a bare action name (searched through every map in order).
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                found = _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'");
            }
            return found;
        }

        public bool Contains(InputAction action)
        {
            return _maps.Any(m => m.Contains(action));
        }

        public void Enable()
        {
            _maps.ForEach(m => m.Enable());
        }

        public void Disable()
        {
            _maps.ForEach(m => m.Disable());
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return _maps.SelectMany(m => m.actions).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = new InputActionReference();
            reference.Set(action);
            return reference;
        }

        public void Set(InputAction action)
        {
            // Unity throws InvalidOperationException when the action is not part of a map in an
            // InputActionAsset. This stub keeps any action, and a null action gives an empty name.
            this.action = action;
            name = action != null ? action.ToString() : string.Empty;
        }
    }
}
