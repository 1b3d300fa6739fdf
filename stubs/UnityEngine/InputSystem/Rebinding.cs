// Stand-in for UnityEngine.InputSystem's InputActionRebindingExtensions: binding overrides, their JSON
// save/load, display strings, and interactive rebinding that waits for a control path the host hands it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        private class OverrideEntry
        {
            public string action;
            public string id;
            public string path;
        }

        private class OverrideList
        {
            public List<OverrideEntry> bindings = new List<OverrideEntry>();
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.SetOverridePath(bindingIndex, path);
        }

        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            ApplyMatching(action, bindingOverride);
        }

        public static int ApplyBindingOverride(this InputActionMap actionMap, InputBinding bindingOverride)
        {
            return actionMap.actions.Sum(a => ApplyMatching(a, bindingOverride));
        }

        // Matches on the binding id when the override has one, otherwise on the original path.
        private static int ApplyMatching(InputAction action, InputBinding bindingOverride)
        {
            int count = 0;
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (Matches(action.bindings[i], bindingOverride))
                {
                    action.SetOverridePath(i, bindingOverride.overridePath);
                    count++;
                }
            }
            return count;
        }

        private static bool Matches(InputBinding binding, InputBinding mask)
        {
            if (mask.id != Guid.Empty)
            {
                return binding.id == mask.id;
            }
            return mask.path != null && string.Equals(binding.path, mask.path, StringComparison.OrdinalIgnoreCase);
        }

        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (Matches(action.bindings[i], bindingMask))
                {
                    return i;
                }
            }
            return -1;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.SetOverridePath(bindingIndex, null);
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                action.SetOverridePath(i, null);
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (InputAction action in actions)
            {
                action.RemoveAllBindingOverrides();
            }
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            OverrideList list = new OverrideList();
            foreach (InputAction action in actions)
            {
                foreach (InputBinding binding in action.bindings.Where(b => b.overridePath != null))
                {
                    // Only the override path is saved for each binding, keyed by the action's
                    // "Map/Action" text and the binding id. Unity's JSON also carries interaction
                    // and processor overrides.
                    list.bindings.Add(new OverrideEntry { action = action.ToString(), id = binding.id.ToString(), path = binding.overridePath });
                }
            }
            return JsonConvert.SerializeObject(list);
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                actions.RemoveAllBindingOverrides();
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            OverrideList list = JsonConvert.DeserializeObject<OverrideList>(json);
            foreach (OverrideEntry entry in list?.bindings ?? new List<OverrideEntry>())
            {
                InputAction action = actions.FindAction(entry.action);
                if (action != null && Guid.TryParse(entry.id, out Guid id))
                {
                    ApplyMatching(action, new InputBinding { id = id, overridePath = entry.path });
                }
            }
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            return action.GetBindingDisplayString(bindingIndex, out _, out _, options);
        }

        // "<Keyboard>/leftShift" reads "Left Shift", with "Keyboard" as layout and "leftShift" as control path.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath, InputBinding.DisplayStringOptions options = default)
        {
            InputBinding binding = action.bindings[bindingIndex];
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            deviceLayoutName = null;
            controlPath = null;
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string trimmed = path.TrimStart('/');
            int slash = trimmed.IndexOf('/');
            deviceLayoutName = (slash >= 0 ? trimmed.Substring(0, slash) : trimmed).Trim('<', '>');
            controlPath = slash >= 0 ? trimmed.Substring(slash + 1) : string.Empty;
            string control = controlPath.Length > 0 ? controlPath.Substring(controlPath.LastIndexOf('/') + 1) : deviceLayoutName;
            // Unity looks the text up in the control layouts. It uses short names such as "LMB"
            // unless DontUseShortDisplayNames is set, and it joins the parts of a composite. This
            // stub only splits the last path element into words and ignores every option except
            // DontOmitDevice and IgnoreBindingOverrides. A composite gives the text of its own
            // path.
            string display = ToWords(control);
            if ((options & InputBinding.DisplayStringOptions.DontOmitDevice) != 0)
            {
                display += " [" + deviceLayoutName + "]";
            }
            return display;
        }

        private static string ToWords(string name)
        {
            var chars = new List<char>();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i == 0)
                {
                    chars.Add(char.ToUpperInvariant(c));
                    continue;
                }
                if (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(name[i - 1])))
                {
                    chars.Add(' ');
                }
                chars.Add(c);
            }
            return new string(chars.ToArray());
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            RebindingOperation operation = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0)
            {
                operation.WithTargetBinding(bindingIndex);
            }
            return operation;
        }

        public sealed class RebindingOperation : IDisposable
        {
            private readonly List<string> _excluded = new List<string>();
            private readonly List<string> _mustMatch = new List<string>();
            private readonly List<string> _cancelPaths = new List<string>();
            private int _targetBinding = -1;
            private Action<RebindingOperation> _onComplete;
            private Action<RebindingOperation> _onCancel;

            // Stand-in-only: the operation started last and still waiting for a control.
            public static RebindingOperation current { get; private set; }

            public InputAction action { get; private set; }
            public string expectedControlType { get; private set; }
            public float matchWaitTime { get; private set; }
            public string selectedPath { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction action)
            {
                this.action = action;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                _targetBinding = bindingIndex;
                return this;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path)
            {
                _mustMatch.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                _cancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                _onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                _onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                // Unity throws InvalidOperationException when Start is called while the action is
                // enabled. This stub starts regardless and only replaces current, so an earlier
                // operation stays started but is no longer current.
                started = true;
                completed = false;
                canceled = false;
                current = this;
                return this;
            }

            // Stand-in-only: the host hands the control the player actuated, e.g. "<Keyboard>/space".
            // Excluded or non-matching controls are ignored; a canceling control cancels.
            public bool HandControl(string controlPath)
            {
                if (!started || completed || canceled || string.IsNullOrEmpty(controlPath))
                {
                    return false;
                }
                if (_cancelPaths.Any(p => PathMatches(p, controlPath)))
                {
                    Cancel();
                    return true;
                }
                if (_excluded.Any(p => PathMatches(p, controlPath)) || (_mustMatch.Count > 0 && !_mustMatch.Any(p => PathMatches(p, controlPath))))
                {
                    return false;
                }
                selectedPath = controlPath;
                int index = _targetBinding;
                if (index < 0)
                {
                    index = action.bindings.Count > 0 ? 0 : AddBindingIndex();
                }
                action.ApplyBindingOverride(index, controlPath);
                completed = true;
                Finish();
                _onComplete?.Invoke(this);
                return true;
            }

            private int AddBindingIndex()
            {
                action.AddBinding(string.Empty);
                return action.bindings.Count - 1;
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                canceled = true;
                Finish();
                _onCancel?.Invoke(this);
            }

            private void Finish()
            {
                started = false;
                if (current == this)
                {
                    current = null;
                }
            }

            public void Dispose()
            {
                Finish();
                _onComplete = null;
                _onCancel = null;
            }

            // "<Keyboard>" matches "<Keyboard>/space" and "/Keyboard/space"; paths compare without case.
            private static bool PathMatches(string pattern, string path)
            {
                string p = Normalize(pattern);
                string c = Normalize(path);
                return c.Equals(p, StringComparison.OrdinalIgnoreCase) || c.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
            }

            private static string Normalize(string path)
            {
                return path.Replace("<", string.Empty).Replace(">", string.Empty).Trim('/');
            }
        }
    }
}
