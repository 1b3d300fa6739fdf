// The control mapper's rebinding cell (shows one binding of an action for one device class and
// rebinds it when clicked) and the popup that prompts for the new control meanwhile.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace allaVia.Narrativee.DataModels
{
    public class RebindAction : MonoBehaviour
    {
        public InputActionReference actionReference;
        /// <summary>
        /// This is matched against the string form of each binding's id. Setting it through the
        /// property refreshes the label.
        /// </summary>
        [SerializeField] string _bindingId;
        public string bindingId
        {
            get { return _bindingId; }
            set
            {
                _bindingId = value;
                UpdateBindingDisplay();
            }
        }
        public TextMeshProUGUI bindingText;
        public GameInput.InputDeviceClass deviceClass;
        public InputBinding.DisplayStringOptions displayStringOptions;
        public ControlMapperRebindLocalisationData LocalisationData;
        public PreferredBindingEntry preferredBinding;
        public RebindPopup rebindOverlay;
        public TorvaBexLocalizedText rebindPrompt;
        public TorvaBexLocalizedText rebindTitle;
        /// <summary>
        /// The arguments are this cell, the finished operation and the rebound index. The event
        /// fires before EndRebind disposes the operation, so listeners must read what they need
        /// from it during the call.
        /// </summary>
        public UnityEvent<RebindAction, InputActionRebindingExtensions.RebindingOperation, int> successRebindEvent =
            new UnityEvent<RebindAction, InputActionRebindingExtensions.RebindingOperation, int>();

        /// <summary>
        /// This is raised before the prompt, title and overlay are set up and before rebinding
        /// starts.
        /// </summary>
        public event Action RebindInitialized;

        /// <summary>
        /// It is non-null only while a rebind runs, and it blocks a second click from starting
        /// another.
        /// </summary>
        InputActionRebindingExtensions.RebindingOperation _operation;

        void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                // Clicking starts a rebind only when a Button sits on this same object.
                button.onClick.AddListener(StartInteractiveRebind);
            }
        }

        void OnEnable()
        {
            UpdateBindingDisplay();
        }

        void OnDisable()
        {
            // Leaving the cell mid-rebind cancels it, and that cancel goes through the OnCancel
            // handler to EndRebind.
            if (_operation != null)
            {
                _operation.Cancel();
            }
        }

        /// <summary>
        /// This returns -1 when there is no action, no id, or no binding with that id. Otherwise it
        /// returns the first match in a linear search.
        /// </summary>
        int GetBindingIndex()
        {
            InputAction action = actionReference != null ? actionReference.action : null;
            if (action == null || string.IsNullOrEmpty(bindingId))
            {
                return -1;
            }
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (action.bindings[i].id.ToString() == bindingId)
                {
                    return i;
                }
            }
            return -1;
        }

        void UpdateBindingDisplay()
        {
            int index = GetBindingIndex();
            if (bindingText != null)
            {
                // A binding that is not found shows an empty label rather than a stale one.
                bindingText.text = index >= 0 ? actionReference.action.GetBindingDisplayString(index, displayStringOptions) : "";
            }
        }

        public void ResetToDefault()
        {
            int index = GetBindingIndex();
            if (index >= 0)
            {
                // Only this binding's override is removed. Other bindings of the action keep
                // theirs.
                actionReference.action.RemoveBindingOverride(index);
            }
            UpdateBindingDisplay();
        }

        void StartInteractiveRebind()
        {
            if (actionReference == null || actionReference.action == null || _operation != null)
            {
                return;
            }
            InputAction action = actionReference.action;
            int index = GetBindingIndex();
            if (index < 0)
            {
                // With no matching binding, an empty-path binding is appended and its id adopted.
                // Assigning it through the bindingId property refreshes the label.
                action.AddBinding("");
                index = action.bindings.Count - 1;
                bindingId = action.bindings[index].id.ToString();
            }

            RebindInitialized?.Invoke();
            // The axis-only message is chosen when the preferred binding reports a compositable
            // type.
            bool axisOnly = preferredBinding != null && preferredBinding.IsBindingTypeCompositable();
            if (rebindPrompt != null && LocalisationData != null)
            {
                rebindPrompt.SetKey(axisOnly ? LocalisationData.GetAxisOnlyRebindMessageKey(deviceClass) : LocalisationData.GetRebindMessageKey(deviceClass));
            }
            if (rebindTitle != null && LocalisationData != null)
            {
                rebindTitle.SetKey(LocalisationData.GetActionKey(action.name));
            }
            if (rebindOverlay != null)
            {
                rebindOverlay.SetVisible(true);
            }

            // The device class's enum name becomes a layout path in angle brackets, so only
            // controls of that layout are accepted. Escape cancels whatever the device class.
            _operation = action.PerformInteractiveRebinding(index)
                .WithControlsHavingToMatchPath("<" + deviceClass + ">")
                .WithCancelingThrough("<Keyboard>/escape")
                .OnComplete(operation =>
                {
                    // The index is captured from the enclosing method, so it still names the
                    // binding chosen or added above.
                    successRebindEvent.Invoke(this, operation, index);
                    EndRebind();
                })
                .OnCancel(operation => EndRebind())
                .Start();
        }

        void EndRebind()
        {
            // Clearing the operation after Dispose lets the next click start a rebind. The label
            // is then read again, so it shows the new override.
            _operation.Dispose();
            _operation = null;
            if (rebindOverlay != null)
            {
                rebindOverlay.SetVisible(false);
            }
            UpdateBindingDisplay();
        }
    }

    public class RebindPopup : MonoBehaviour
    {
        public TorvaBexLocalizedText RebindPrompt;
        public TorvaBexLocalizedText Title;

        public event Action<bool> OnPopupVisibleStatusChanged;

        /// <summary>
        /// The object is toggled first, so listeners already see it active or inactive when the
        /// event fires.
        /// </summary>
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
            OnPopupVisibleStatusChanged?.Invoke(visible);
        }
    }
}
