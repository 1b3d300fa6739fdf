/*
 * Builds a rebinding grid for the Gameplay action map the first time the menu opens. Each action
 * gets one localized label, plus one RebindAction widget for each keyboard, mouse and gamepad
 * column that has a preferred binding. Open must set m_isOpen before ShowControls runs, because
 * ShowControls snapshots both action maps on every call but builds rows only while open and only
 * once. Rebinds mark the state dirty, which drives the Apply button every frame; applying saves
 * the overrides to preferences as JSON and takes a new snapshot that ResetToCachedBindings can
 * later re-apply. While the rebind popup is visible, the grid and back button stop taking input,
 * and the prior selection comes back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using allaVia.Narrativee.DataModels;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace UI
{
    public class ControlMapper : MonoBehaviour
    {
        public InputActionAsset InputActionAsset;

        public RectTransform ActionLabelColumn;

        public RectTransform KeyboardLabelColumn;
        public RectTransform MouseLabelColumn;
        public RectTransform GamepadLabelColumn;

        public TorvaBexLocalizedText InputGridLabel;

        public RebindAction InputGridBindLabel;

        public RectTransform ActionsHeader;
        public RectTransform KeyboardHeader;
        public RectTransform MouseHeader;
        public RectTransform GamepadHeader;

        public RebindPopup RebindPopup;
        public TorvaBexLocalizedText InputGridHeaderLabel;
        public InputActionPreferredBindingData PreferredBindingData;
        
        public ControlMapperRebindLocalisationData LocalisationData;

        public CanvasGroup CanvasGroup;

        private bool m_isOpen;
        /// <summary>
        /// Set by a completed rebind or by ResetToDefaults and cleared by OnApplyChanges; Update
        /// copies it onto the Apply button's interactable state.
        /// </summary>
        private bool m_isRebindsDirty;
        [SerializeField] Button m_returnToDefaultsButton = null;
        [SerializeField] Button m_applyChangesButton = null;
        /// <summary>
        /// Selection held when the rebind popup appeared, put back when it hides.
        /// </summary>
        private GameObject m_previousSelection;

        /// <summary>
        /// Guards ShowControls so rows and headers are instantiated only once per component
        /// instance.
        /// </summary>
        private bool m_controlsCreated;
        /// <summary>
        /// Device last used when a rebind started; compared with Mouse.current to decide whether to
        /// restore the selection.
        /// </summary>
        private InputDevice inputDeviceUsedToOpenMenu;

        private const string m_gyroActionName = "GyroOrientation";
        private const string m_gyroDisableActionName = "GyroDisable";

        /// <summary>
        /// Snapshots cloned by CacheActionMaps from the live maps held in gameplayActionMap and
        /// uiActionMap below.
        /// </summary>
        private InputActionMap cachedGameplayActionMap;
        private InputActionMap cachedUIActionMap;
        private InputActionMap gameplayActionMap;
        private InputActionMap uiActionMap;

        /// <summary>
        /// Column order for each action's widgets, so rebindActions holds, per action, the
        /// keyboard, mouse and gamepad widgets in that order, minus columns without a preferred
        /// binding.
        /// </summary>
        private static readonly GameInput.InputDeviceClass[] AvailableColumns = new GameInput.InputDeviceClass[] { GameInput.InputDeviceClass.Keyboard, GameInput.InputDeviceClass.Mouse, GameInput.InputDeviceClass.Gamepad };

        public bool IsOpen => m_isOpen;
        public bool IsRebindsDirty => m_isRebindsDirty;
        public bool IsRebindPopupOpen => RebindPopup.gameObject.activeSelf;

        public void OnApplyChanges()
        {
            m_isRebindsDirty = false;
            // Persists every current override as JSON into the game's preferences.
            GameDataManager.prefs.controlOverrideJson = Singleton<GameInput>.Instance.Controls.SaveBindingOverridesAsJson();

            // When we press the apply button, we highlight the next element on top of the returnToDefaults button
            if(EventSystem.current.currentSelectedGameObject == m_applyChangesButton.gameObject)
                EventSystem.current.SetSelectedGameObject(m_returnToDefaultsButton.gameObject);

            // The flag is already false here, so the button disables at once instead of waiting
            // for the next Update.
            m_applyChangesButton.interactable = IsRebindsDirty;

            // We cache the updated bindings
            CacheActionMaps();
        }

        /// <summary>
        /// Re-syncs the Apply button every frame, so a change to the dirty flag from anywhere shows
        /// within one frame.
        /// </summary>
        void Update()
        {
            m_applyChangesButton.interactable = IsRebindsDirty;
        }

        public void onRebindOperationSuccess(RebindAction rebindAction, InputActionRebindingExtensions.RebindingOperation operation, int bindingIndex)
        {
            // Takes the operation's completed flag as is, so the dirty state follows the latest
            // reported rebind instead of accumulating.
            m_isRebindsDirty = operation.completed;

            m_applyChangesButton.interactable = IsRebindsDirty;
        }

        private bool HasDeviceInPath(string path, string inputDevice)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(inputDevice))
                return false;

            // Case-insensitive substring search with the invariant culture, so the result does not
            // depend on the user's locale; a null or empty argument returns false before
            // searching.
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(path, inputDevice, CompareOptions.IgnoreCase) >= 0;
        }

        private bool HasGamepadInPath(string path)
        {
            // Matches any path containing "Controller" or "Pad" in any case; for example
            // "<Gamepad>/buttonSouth" matches through "Pad".
            return HasDeviceInPath(path, "Controller") || HasDeviceInPath(path, "Pad");
        }

        /// <summary>
        /// Looks up the live maps by name once, passing false so a missing map yields null instead
        /// of throwing, and then snapshots them; rows are built only while open and only on the
        /// first such call.
        /// </summary>
        private void ShowControls()
        {
            // We look these up once and reuse them afterwards.
            if(gameplayActionMap == null)
                gameplayActionMap = Singleton<GameInput>.Instance.Controls.asset.FindActionMap("Gameplay", false);
            if(uiActionMap == null)
                uiActionMap = Singleton<GameInput>.Instance.Controls.asset.FindActionMap("UI", false);

            // Runs before the early return, so every Open takes a fresh snapshot even after the
            // grid exists.
            CacheActionMaps();

            if (!m_isOpen || m_controlsCreated)
            {
                return;
            }

            string deviceName = null;

            Transform columnTransform = null;
            TorvaBexLocalizedText rebindLabel;

            // Row index read by AddAction; the caller increments it after each added action, so
            // the first row sits at y = 0.
            int actionCount = 0;

            // Local function that shares columnTransform, deviceName, rebindLabel and actionCount
            // with ShowControls.
            void AddAction(InputAction inputAction)
            {
                foreach (var columnType in AvailableColumns)
                {
                    // create the row name for each device being displayed
                    columnTransform = GetColumnTransformForDeviceColumn(columnType);

                    PreferredBindingEntry preferredBinding = PreferredBindingData.GetPreferredBindingEntry(columnType, inputAction.name);

                    // No preferred entry, or an entry of type None, leaves this action's cell
                    // empty in that column.
                    if (preferredBinding == null || preferredBinding.BindingType == PreferredBindingType.None)
                    {
                        continue;
                    }

                    RebindAction rebindAction = Instantiate(InputGridBindLabel, columnTransform);

                    rebindAction.name = inputAction.name;
                    
                    rebindAction.preferredBinding = PreferredBindingData.GetPreferredBindingEntry(columnType, inputAction.name);
                    
                    // Rows are spaced three font sizes apart; with 24-point binding text, the
                    // third row (actionCount 2) sits at y = -144.
                    rebindAction.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -((TMP_Text)rebindAction.bindingText).fontSize * 3 * actionCount);

                    rebindAction.deviceClass = columnType;
                    rebindAction.actionReference = InputActionReference.Create(inputAction);

                    rebindAction.LocalisationData = LocalisationData;

                    rebindAction.rebindOverlay = RebindPopup;
                    rebindAction.rebindPrompt = RebindPopup.RebindPrompt;
                    rebindAction.rebindTitle = RebindPopup.Title;

                    // Completed rebinds report back to mark the menu dirty, and a started rebind
                    // records the device that began it.
                    rebindAction.successRebindEvent.AddListener(onRebindOperationSuccess);
                    rebindAction.RebindInitialized += this.OnRebindInitialized;
                    rebindAction.displayStringOptions = InputBinding.DisplayStringOptions.DontIncludeInteractions;

                    // Kept so ResetToDefaults and the reset button's navigation can reach every
                    // created widget.
                    rebindActions.Add(rebindAction);

                    // Picks the first non-composite binding whose resolved device class equals
                    // this column; if none matches, bindingId keeps the prefab's value.
                    for (int i = 0; i < inputAction.bindings.Count; i++)
                    {
                        deviceName = Singleton<GameInput>.Instance.GetDeviceNameByBindingIndex(inputAction, i, true);
                        GameInput.InputDeviceClass deviceClass = Singleton<GameInput>.Instance.GetDeviceClassFromPath(deviceName);

                        InputBinding binding = inputAction.bindings[i];

                        if (deviceClass == columnType && !binding.isPartOfComposite)
                        {
                            rebindAction.bindingId = binding.id.ToString();
                            break;
                        }
                    }
                }

                // Create instance based on prefab
                rebindLabel = Instantiate(InputGridLabel, (Transform)ActionLabelColumn);
                
                // Renames instance
                rebindLabel.name = inputAction.name;
                
                // Sets instance text to action name
                rebindLabel.SetKey(LocalisationData.GetActionKey(inputAction.name));
                
                // Modifies position
                rebindLabel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -((TMP_Text)rebindLabel.textMeshProUGUI).fontSize * 3 * actionCount);
            }

            // Only the Gameplay map gets rows; the UI map is only snapshotted and restored.
            foreach (var inputAction in gameplayActionMap.actions)
            {
                // We do not want to show the bindings involved with the Gyro Action. Note we use name comparison, but this is not ideal as these strings can change independently. We would ideally use a GUID comparison here.
                if(inputAction.name == m_gyroActionName || inputAction.name == m_gyroDisableActionName)
                    continue;
                
                AddAction(inputAction);
                actionCount++;
            }

            Navigation nav = m_returnToDefaultsButton.navigation;
            // Moving up from the reset button goes to the last widget created, which is the
            // rightmost shown column of the last listed action.
            nav.selectOnUp = rebindActions[rebindActions.Count - 1].gameObject.GetComponent<Selectable>();
            m_returnToDefaultsButton.navigation = nav;

            // Column headers are created once, under the same guard as the rows.
            Instantiate(InputGridHeaderLabel, ActionsHeader).SetKey(LocalisationData.ActionsColumnKey);
            Instantiate(InputGridHeaderLabel, KeyboardHeader).SetKey(LocalisationData.GetColumnKey(GameInput.InputDeviceClass.Keyboard));
            Instantiate(InputGridHeaderLabel, MouseHeader).SetKey(LocalisationData.GetColumnKey(GameInput.InputDeviceClass.Mouse));
            Instantiate(InputGridHeaderLabel, GamepadHeader).SetKey(LocalisationData.GetColumnKey(GameInput.InputDeviceClass.Gamepad));
            m_controlsCreated = true;
        }

        // This caches the CURRENTLY CONFIGURED action map bindings, i.e. making a "savepoint"
        private void CacheActionMaps()
        {
            cachedGameplayActionMap = gameplayActionMap.Clone();
            cachedUIActionMap = uiActionMap.Clone();
        }

        // We use this as our point to record what device, if any, was responsible for opening the rebind popup.
        private void OnRebindInitialized()
        {
            inputDeviceUsedToOpenMenu = Singleton<GameInput>.Instance.LastUsedDevice;
        }

        /// <summary>
        /// Maps a column type to its parent RectTransform; an unrecognised type logs an error and
        /// returns null.
        /// </summary>
        private RectTransform GetColumnTransformForDeviceColumn(GameInput.InputDeviceClass column)
        {
            switch (column)
            {
                case GameInput.InputDeviceClass.Mouse:
                    return MouseLabelColumn;
                case GameInput.InputDeviceClass.Keyboard:
                    return KeyboardLabelColumn;
                case GameInput.InputDeviceClass.Gamepad:
                    return GamepadLabelColumn;
                default:
                    Debug.LogError("Unrecognised column type: " + column.ToString());
                    return null;
            }
        }

        /// <summary>
        /// Re-applies each binding from the snapshots onto the live maps, UI first, then Gameplay;
        /// the dirty flag is left as it was.
        /// </summary>
        public void ResetToCachedBindings()
        {
            for(int i = 0; i < cachedUIActionMap.bindings.Count; i++)
            {
                uiActionMap.ApplyBindingOverride(cachedUIActionMap.bindings[i]);
            }

            for(int i = 0; i < cachedGameplayActionMap.bindings.Count; i++)
            {
                gameplayActionMap.ApplyBindingOverride(cachedGameplayActionMap.bindings[i]);
            }
        }

        public void ResetToDefaults()
        {
            // Each created widget resets through its own ResetToDefault; setting the dirty flag
            // enables Apply so the defaults can be saved.
            foreach (var widget in rebindActions)
            {
                widget.ResetToDefault();
            }

            m_isRebindsDirty = true;
        }

        /// <summary>
        /// Sets the open flag first, since ShowControls builds nothing while it is false.
        /// </summary>
        public void Open()
        {
            m_isOpen = true;
            ShowControls();
            m_applyChangesButton.interactable = IsRebindsDirty;
        }

        /// <summary>
        /// Only clears the flag; built rows stay in place and are reused when the menu reopens.
        /// </summary>
        public void Close()
        {
            m_isOpen = false;
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled mapper stops reacting to the
            // popup.
            RebindPopup.OnPopupVisibleStatusChanged += OnRebindPopupVisibleStatusChanged;
        }

        private void OnDisable()
        {
            RebindPopup.OnPopupVisibleStatusChanged -= OnRebindPopupVisibleStatusChanged;
        }

        private void OnRebindPopupVisibleStatusChanged(bool visibleStatus)
        {
            // On show, the current selection is remembered; on hide, it is restored unless the
            // rebind began from the mouse.
            if (visibleStatus)
            {
                m_previousSelection = EventSystem.current.currentSelectedGameObject;
            }
            else if (inputDeviceUsedToOpenMenu != Mouse.current)
            {
                EventSystem.current.SetSelectedGameObject(m_previousSelection);
            }
            // While the popup is visible, the grid and the shared back button stop taking input,
            // and both come back when it hides.
            CanvasGroup.interactable = !visibleStatus;
            Singleton<BackButtonAccessor>.Instance.BackButton.interactable = !visibleStatus;
        }

        /// <summary>
        /// Every created widget in row order, and within a row in AvailableColumns order.
        /// </summary>
        private List<RebindAction> rebindActions = new List<RebindAction>();
    }
}
