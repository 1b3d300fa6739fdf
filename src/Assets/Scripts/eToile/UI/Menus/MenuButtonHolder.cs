using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Wraps the Button on child 0 and drives its load, unload and select animations, its sounds and
/// its interactability. The data setters forward to MenuButtonLevel, MenuButtonMission or
/// MenuButtonInventoryItem on that child, which must be present for the matching calls.
/// </summary>
public class MenuButtonHolder : MonoBehaviour
{

    #region Inspector Variables
    public Animator animatorRef;         // We need to access the animator in order to implement any and all animation functionality

    public TextMeshProUGUI buttonTextRef;// We need access to this holder's text field for translation
    public TorvaBexLocalizedText localizedText;

    public bool blockAnimateInOut;       // Sometimes you want tight control over the buttons when they animate in/out. At which point, you can block this
    public string buttonText;            // Actual string value of the button
    public Button.ButtonClickedEvent onClickEvent;
    public LocationData mapButtonLocation;
    #endregion

    /// <summary>
    /// The value is applied to the Button at once unless a delayed load is pending. In that case
    /// LoadButtonWithDelay applies it when the load ends, which keeps the button locked during the
    /// delay.
    /// </summary>
    public bool ShouldBeInteractable
    {
        get
        {
            return _shouldBeInteractable;
        }
        set
        {
            _shouldBeInteractable = value;
            if (buttonRef != null
                && _delayedButtonLoadActive == false)
                buttonRef.interactable = value;
        }
    }

    #region Member Variables

    private Coroutine buttonAnimRoutine;    // We need to keep track of the button animation routine in order to matter when we want to stop it
    private CanvasGroup canvasGroupRef;     // Reference to the canvas group this button is a child of, if applicable
    private bool lookedForCanvasGroup;      // Flag that signals whether we've tried to find the canvas group

    private bool isSelected;
    private UnityEngine.UI.Button buttonRef;
    private bool _delayedButtonLoadActive;
    private bool _shouldBeInteractable = true;
    private StateTracker _stateTracker;

    // Set via the Inspector.
    [SerializeField]
    private bool _canBeTriggeredWithController = true;

    MenuButtonLevel levelRef;
    MenuButtonMission missionRef;
    MenuButtonInventoryItem inventoryItemRef;

    private bool m_queuedAction;
    private float m_delay;
    private Action<string> m_queuedReadyCallback;
    #endregion

    public UnityEngine.UI.Button ButtonRef
    {
        get
        {
            return buttonRef;
        }
    }
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
    }
    public bool CanBeTriggeredWithController
    {
        get
        {
            return _canBeTriggeredWithController;
        }
    }
    #region Animation controller parameter variables
    private string loadInBool = "LoadIn";
    private string loadOutBool = "LoadOut";
    private string selectedBool = "Selected";
    private string mouseEnterBool = "MouseEnter";
    #endregion
    #region Animation state variables
    private string loadedState = "uiButton_loaded";
    #endregion

    #region Sound Variables
    private string clickSFX = "UI_Button_Click";
    private string loadInSFX = "UI_Button_LoadIn";
    private string unloadSFX = "UI_Button_Unload";
    private string mouseExitSFX = "UI_Button_MouseExit";
    private string mouseEnterSFX = "UI_Button_MouseEnter";
    private string clickLockedSFX = "UI_Button_ClickLocked";
    #endregion

    /// <summary>
    /// A missing child Button stops the rest of setup, including the click listener and the hover
    /// hooks.
    /// </summary>
    private void Awake()
    {
        // Fetch references from the child button
        Transform child = transform.GetChild(0);

        if (child == null)
        {
            Debug.LogError("No child found for MenuButtonHolder: " + this.gameObject.name);
            return;
        }

        buttonRef = child.GetComponent<Button>();

        if (buttonRef == null)
        {
            Debug.LogError("No Button class found on MenuButtonHolder child: " + child.gameObject.name);
            return;
        }

        levelRef = child.GetComponent<MenuButtonLevel>();
        missionRef = child.GetComponent<MenuButtonMission>();
        inventoryItemRef = child.GetComponent<MenuButtonInventoryItem>();

        buttonRef.onClick.AddListener(OnSubmitWrapper);

        // A map location needs a MenuButtonMap on the same button. If it is missing, the early
        // return also skips wiring the mouse and gamepad callbacks below.
        if (mapButtonLocation != null)
        {
            MenuButtonMap mapRef = buttonRef.GetComponent<MenuButtonMap>();
            if (mapRef == null)
            {
                Debug.LogError("No MenuButtonMap class found on button: " + buttonRef.gameObject.name);
                return;
            }
            mapRef.locationData = mapButtonLocation;
        }

        // Set mouse hover and click callbacks on the button
        MenuButtonBase holder = buttonRef.GetComponent<MenuButtonBase>();
        // MenuButtonBase must be on the same button; it is the only route for hover, click and
        // gamepad focus into this holder.
        holder.SetMouseEvents(MouseEnterCallback, MouseExitCallback, ClickCallback, MouseOverCallback, GamepadEnterCallback, GamepadExitCallback);
    }

    /// <summary>
    /// Mouse clicks always invoke. On keyboard or gamepad, the first submit after
    /// IsReadyForGamepadSubmitHandling was cleared only re-arms the flag and is swallowed. Later
    /// submits invoke only if controller triggering is allowed.
    /// </summary>
    private void OnSubmitWrapper()
    {
        if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse)
        {
            onClickEvent.Invoke();
        }
        else if (!Singleton<GameInput>.Instance.IsReadyForGamepadSubmitHandling)
        {
            Singleton<GameInput>.Instance.IsReadyForGamepadSubmitHandling = true;
        }
        else if(_canBeTriggeredWithController)
        {
            onClickEvent.Invoke();
        }
    }
    
    /// <summary>
    /// A load requested while the object was inactive is started here, because a coroutine cannot
    /// start on an inactive object.
    /// </summary>
    private void OnEnable()
    {
        if (blockAnimateInOut)
            ForceVisible();
        
        if(m_queuedAction)
        {
            m_queuedAction = false;
            buttonAnimRoutine = StartCoroutine(LoadButtonWithDelay(m_delay, m_queuedReadyCallback));
        }
    }

    /// <summary>
    /// Unity also stops running coroutines when the object is deactivated, so an in-progress
    /// delayed load is not resumed later.
    /// </summary>
    private void OnDisable()
    {
        m_queuedAction = false;
    }

    // Instantly makes the button visible without needing to wait for the animation state that does so to complete
    public void ForceVisible(Action<string> readyCallback = null)
    {
        // Jumps straight to the loaded state and sets every parameter to match it, so the animator
        // does not transition away again. The callback is registered only if the animator has a
        // StateTracker behaviour.
        animatorRef.Play(loadedState);
        animatorRef.SetBool(loadInBool, true);
        animatorRef.SetBool(loadOutBool, false);
        animatorRef.SetBool(selectedBool, false);
        animatorRef.SetBool(mouseEnterBool, false);
        if (readyCallback != null)
        {
            _stateTracker = animatorRef.GetBehaviour<StateTracker>();
            if(_stateTracker != null)
            {
                _stateTracker.Init(readyCallback);
            }
        }
    }

    // Attempts to locate the canvas group this button is nested in
    private void FindCanvasGroup()
    {
        lookedForCanvasGroup = true; // We only want to try and find this once
        // Walks up from the parent and keeps the nearest CanvasGroup. canvasGroupRef stays null if
        // there is none.
        Transform findTransform = this.transform.parent;
        while (findTransform != null)
        {
            canvasGroupRef = findTransform.GetComponent<CanvasGroup>();
            if (canvasGroupRef != null)
            {
                break; // Found the desired canvas group
            }
            findTransform = findTransform.parent;
        }
    }

    // Given our buttons notion of being interactable or not, combined with the canvas group it resides in,
    // Determines if the parents parent (the whole button itself) is visible/interactable
    private bool IsInteractable()
    {
        // A locked button is never interactable, whatever its canvas group says.
        if (!buttonRef.interactable)
        {
            return false;
        }

        // Look for the canvas group once
        if (!lookedForCanvasGroup)
        { 
            // The lookup result is cached, so moving the button under another canvas group later
            // is not seen.
            FindCanvasGroup();
        }

        // No canvas group found, we're interactable by default
        if (canvasGroupRef == null)
        {
            return true;
        }

        return IsCanvasGroupInteractable();
    }

    private bool IsCanvasGroupInteractable()
    {
        // A fully transparent group counts as non-interactable even when its interactable flag is
        // set.
        if(!canvasGroupRef.interactable || canvasGroupRef.alpha <= 0)
        {
            return false;
        }

        return true;
    }

    #region Mouse/Keyboard callbacks
    // Mouse animation is handled via animator state, sound and keyboard selection are handled in code
    public void MouseEnterCallback()
    {
        if (IsInteractable())
        {
            AudioController.Play(mouseEnterSFX);
            if (animatorRef)
            {
                animatorRef.SetBool(mouseEnterBool, true);
            }
            // Hovering with the mouse also moves UI selection to this button, and leaving clears
            // that selection.
            SelectSingleControl(true);
        }
    }
    public void MouseOverCallback()
    {
        // We're going to use the fact that the mouse is hovering over this button to also select this button's GameObject
        // This will allow us to regain focus when using keyboard commands and maintain proper highlighting of the section.
        if (IsInteractable() && EventSystem.current.currentSelectedGameObject == null && ButtonRef != null)
        {
            EventSystem.current.SetSelectedGameObject(ButtonRef.gameObject);
        }        
    }

    public void MouseExitCallback()
    {
        if (IsInteractable())
        {
            AudioController.Play(mouseExitSFX);
            if (animatorRef)
            {
                animatorRef.SetBool(mouseEnterBool, false);
            }
            SelectSingleControl(false);
        }
    }

    public void GamepadEnterCallback()
    {
        // Gamepad focus drives the same hover parameter as the mouse but leaves selection alone,
        // since the EventSystem already set it.
        if(IsInteractable())
        {
            AudioController.Play(mouseExitSFX);
            if (animatorRef)
            {
                animatorRef.SetBool(mouseEnterBool, true);
            }
        }
    }

    public void GamepadExitCallback()
    {
        if (IsInteractable())
        {
            AudioController.Play(mouseExitSFX);
            if (animatorRef)
            {
                animatorRef.SetBool(mouseEnterBool, false);
            }
        }
    }

    void SelectSingleControl(bool select = true)
    {
        // The currently selected Button is deselected explicitly first, so its highlight is
        // dropped before selection moves.
        var singleControl = EventSystem.current?.currentSelectedGameObject?.GetComponent<Button>();
        if (singleControl != null)
        {
            singleControl.OnDeselect(null);
        }

        // Only set currently selected control if we're not already in the middle of selecting one.
        // Otherwise this is just going to trigger an infinite recursive loop
        if (!EventSystem.current.alreadySelecting)
        {
            EventSystem.current?.SetSelectedGameObject(select ? ButtonRef?.gameObject : null);
        }
    }

    // Plays a click or locked sound depending on whether the button can be interacted with
    public void ClickCallback()
    {
        // Inside a hidden or disabled canvas group a click is silent. Otherwise a locked button
        // plays the locked sound. canvasGroupRef is only known after an IsInteractable call has
        // found it.
        if (canvasGroupRef != null && !IsCanvasGroupInteractable())
        {
            return;
        }
        
        if(IsInteractable())
        {
            AudioController.Play(clickSFX);
        }
        else
        {
            AudioController.Play(clickLockedSFX);
        }
    }
    #endregion

    #region Animation Interface
    public void SetSelected()
    {
        isSelected = true;

        if (animatorRef)
        {
            animatorRef.SetBool(selectedBool, true);
        }
    }

    public void ClearSelected()
    {
        isSelected = false;

        if (animatorRef)
        {
            animatorRef.SetBool(selectedBool, false);
        }
    }

    public void SetMissionData(MissionData d, int displayIndex)
    {
        missionRef.SetMissionData(d, displayIndex);
    }

    public void SetLevelData(LevelData nd, int displayIndex)
    {
        levelRef.SetLevelData(nd, displayIndex);
    }

    public LevelData GetLevelData()
    {
        return levelRef.GetLevelData();
    }

    public void SetCard(PlayerCardData cardData, MenuScreenInventory.Mode mode)
    {
        inventoryItemRef.SetCard(cardData, mode);
    }

    public void SetEquipped(bool equipped)
    {
        inventoryItemRef.SetEquipped(equipped);
    }

    public PlayerCardData GetCardData()
    {
        return inventoryItemRef.GetCardData();
    }

    public void SetMode(MenuButtonInventoryItem.Mode newMode)
    {
        inventoryItemRef.SetMode(newMode);
    }

    public void SetSidequest(LevelData sidequestData, MenuScreenInventory.Mode mode)
    {
        inventoryItemRef.SetSidequest(sidequestData, mode);
    }

    public LevelData GetSidequestData()
    {
        return inventoryItemRef.GetSidequestData();
    }


    // Gets whether or not the button is locked. Use this instead of ButtonRef.interactable 
    // In case there are some functionalities expected with interactability that don't happen when setting that value directly
    public bool GetLocked()
    {
        Transform child = transform.GetChild(0);

        MenuButtonLockable lockable = null;
        
        if( child != null)
        {
            lockable = child.GetComponent<MenuButtonLockable>();
        }

        return lockable != null && lockable.GetLocked();
    }

    // Sets whether or not the button is locked. Use this instead of ButtonRef.interactable 
    public void SetLocked(bool val)
    {
        transform.GetChild(0).GetComponent<MenuButtonLockable>().SetLocked(val);
    }

    // Instantly resets the button to its base state
    public void ResetButton()
    {
        // When blockAnimateInOut is set this does nothing, so a pending load or unload keeps
        // running through the reset. Rebind returns the animator to its defaults, and the stored
        // selection is re-applied afterwards.
        ClearButtonAnimRoutine(false);
        if(animatorRef != null)
        {
            animatorRef.Rebind();
        }
        if (isSelected)
        {
            SetSelected();
        }
    }

    // Begins the load animation with a delay. 
    // This is used to setup the button to be loaded in after a certain amount of time instead of immediately 
    // Use this instead of playing the animation directly
    public void LoadButton(float delay = 0.0f, bool force = false, Action<string> readyCallback = null)
    {
        // With blockAnimateInOut set, only forced calls animate.
        if (blockAnimateInOut && !force)
            return;

        ClearButtonAnimRoutine(force);

        // The request is stored for OnEnable because the object is inactive. Only the latest
        // request is kept.
        if(!base.gameObject.activeInHierarchy)
        {
            m_queuedAction = true;
            m_delay = delay;
            m_queuedReadyCallback = readyCallback;
        }
        else
        {
            buttonAnimRoutine = StartCoroutine(LoadButtonWithDelay(delay, readyCallback));
        }
        
    }

    // Begins the unload animation with a delay
    // This is used to setup the button to be unloaded after a certain amount of time instead of immediately
    // Use this instead of playing the animation directly
    public void UnloadButton(float delay = 0.0f, bool force = false)
    {
        if (blockAnimateInOut && !force)
            return;

        ClearButtonAnimRoutine(force);
        buttonAnimRoutine = StartCoroutine(UnloadButtonWithDelay(delay));
    }

    private void ClearButtonAnimRoutine(bool force = false)
    {
        if (blockAnimateInOut && !force)
            return;

        if (buttonAnimRoutine != null)
        {
            StopCoroutine(buttonAnimRoutine);
            buttonAnimRoutine = null;
        }
    }
    #endregion

    #region Animation Coroutines
    // Enables the button to interact the user after an optional delay
    IEnumerator LoadButtonWithDelay(float delay, Action<string> readyCallback = null)
    {
        // The flag holds back ShouldBeInteractable changes until the load ends. The realtime wait
        // keeps the delay running even while Time.timeScale is 0.
        _delayedButtonLoadActive = true;
        yield return new WaitForSecondsRealtime(delay);
        // The reference is cleared once the wait ends, so ClearButtonAnimRoutine cannot stop the
        // routine partway through setting the animator.
        buttonAnimRoutine = null;

        animatorRef.SetBool(loadInBool, true);
        animatorRef.SetBool(loadOutBool, false);
        animatorRef.SetBool(selectedBool, false);
        animatorRef.SetBool(mouseEnterBool, false);
        // Unlock the button after the animator values are set
        buttonRef.interactable = ShouldBeInteractable;

        AudioController.Play(loadInSFX);
        _delayedButtonLoadActive = false;

        // Setting the load parameters resets Selected, so a remembered selection is re-applied.
        if (isSelected)
        {
            SetSelected();
        }
        if (readyCallback != null)
        {
            _stateTracker = animatorRef.GetBehaviour<StateTracker>();
            if (_stateTracker != null)
            {
                _stateTracker.Init(readyCallback);
            }
        }
    }

    // Delays the startup of the button showing up with a delay (hides the button with a delay)
    IEnumerator UnloadButtonWithDelay(float delay)
    {
        // Interaction is cut immediately, before the delay, so the button cannot be clicked while
        // it waits to hide.
        buttonRef.interactable = false;
        yield return new WaitForSecondsRealtime(delay);
        buttonAnimRoutine = null;
        animatorRef.SetBool(loadInBool, false);
        animatorRef.SetBool(loadOutBool, true);

        AudioController.Play(unloadSFX);
    }
    #endregion
}
