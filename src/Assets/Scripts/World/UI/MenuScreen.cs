/*
 * Base class for menu screens. It shows and hides a screen through its CanvasGroup, can fade the
 * screen in, and loads its listed buttons with staggered delays. A screen claims MainMenu's
 * CurrentActiveMenuScreen when it is visible and interactable and its canvas sorting order is at
 * least that of the current active screen; LateUpdate rechecks this every frame. For gamepad and
 * keyboard play it moves EventSystem selection into the active screen, trying the first navigation
 * element, then buttonsToLoad, then button holders among its children. When focus leaves, it
 * clears the selection and the highlights. The last active button to finish loading calls back
 * into the same selection step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuScreen : MonoBehaviour
{
    public Sprite _menuSprite;
    /// <summary>
    /// This is the stagger step between active buttons. For example, the third active button in
    /// LoadButtons waits 0.05 × 2 = 0.1 s.
    /// </summary>
    private float buttonLoadDelay = 0.05f;
    public List<MenuButtonHolder> buttonsToLoad = new List<MenuButtonHolder>();
    public CanvasGroup _canvasGroup;
    private bool _visible;
    /// <summary>
    /// With -1 the fade loop's condition 0 &lt;= -1 fails at once, so SetVisibleRoutine sets alpha
    /// to 1 before its first yield. A positive value would fade over that many unscaled seconds.
    /// </summary>
    private float _transTime = -1f;
    /// <summary>
    /// Subclasses use this flag to run their one-time setup once, and clear it to allow a rebuild.
    /// </summary>
    [HideInInspector] public bool _setup;
    /// <summary>
    /// Must carry a MenuButtonHolder or a MenuButtonLockable component. TrySelectFirstNavElement
    /// ignores it otherwise.
    /// </summary>
    public GameObject _firstNavElement;
    public ScrollRect scrollRectRef;

    /// <summary>
    /// This is a one-shot request. SetToActiveMenuScreen consumes it by forcing a first-nav
    /// selection and then clearing it.
    /// </summary>
    public bool IsFocusReturnedToThisScreen { get => _isFocusReturnedToThisScreen; set => _isFocusReturnedToThisScreen = value; }

    /// <summary>
    /// Records the object last chosen by TrySelectElement, so GetSelectedElementInCurrentScreen can
    /// match it before scanning buttons.
    /// </summary>
    private GameObject _lastSelected;
    /// <summary>
    /// When false, TrySelectActiveElementByPriority refuses to select anything, so subclasses can
    /// turn off automatic selection.
    /// </summary>
    protected bool IsAllowedToSelectElement = true;
    private Canvas _closestCanvasInParent;
    private bool _isFocusReturnedToThisScreen;
    /// <summary>
    /// int.MinValue marks "not yet read from a canvas". It doubles as the order reported when no
    /// parent Canvas exists.
    /// </summary>
    private const int INT_MIN_NONINITIALIZED_SORTING_ORDER = int.MinValue;
    private int _sortingOrder = INT_MIN_NONINITIALIZED_SORTING_ORDER;


    /// <summary>
    /// Reads the closest parent Canvas's order once and caches it, so later changes to that canvas
    /// are not seen. When no canvas is found, nothing is cached and the lookup is retried on the
    /// next read.
    /// </summary>
    protected int SortingOrder
    {
        get 
        { 
            if(_sortingOrder > INT_MIN_NONINITIALIZED_SORTING_ORDER) 
            { 
                return _sortingOrder;
            }

            Canvas canvas = FindClosestCanvasInParent();
            if(canvas != null)
            {
                return _sortingOrder = canvas.sortingOrder;
            }

            return INT_MIN_NONINITIALIZED_SORTING_ORDER;
        }
    }

    public enum SelectionPriority
    {
        FIRST_NAV,
        FROM_BTNS_TO_LOAD,
        FROM_BTNS_IN_CHILDREN,
    }

    Coroutine _setVisCoroutine;
    /// <summary>
    /// Hiding is never animated: alpha drops to 0 at once even when animate is true, and animate
    /// only reaches OnSetInvisible. Any running fade is stopped in both branches, so a fade cannot
    /// raise alpha again after a hide.
    /// </summary>
    public virtual void SetVisible(bool vis, bool animate, bool interactable = true)
    {
        if (animate && vis)
        {
            if(_setVisCoroutine != null)
                StopCoroutine(_setVisCoroutine);

            _setVisCoroutine = StartCoroutine(SetVisibleRoutine());
        }
        else
        {
            if (_setVisCoroutine != null)
                StopCoroutine(_setVisCoroutine);

            _canvasGroup.alpha = vis ? 1f : 0f;
            _canvasGroup.interactable = vis;
            _canvasGroup.blocksRaycasts = vis;
            _visible = vis;

        }

        if (vis)
        {
            MenuScreen prevActiveScreen = MainMenu.Instance().CurrentActiveMenuScreen;
            // The previous screen's element is released first. If that screen finds no selection
            // of its own, any Selectable still selected in the EventSystem is cleared directly.
            if(prevActiveScreen != null && !prevActiveScreen.TryDeselectSelectedElement()) 
            {
                ForceDeselectEventSystemCurrentElement();
            }

            OnSetVisible(animate);


            // This runs after OnSetVisible, so button loading has already started when this screen
            // may claim focus.
            SetToActiveMenuScreen();
        }
        else
        {
            OnSetInvisible(animate);

            TryDeselectSelectedElement();
        }

        // Without includeInactive, GetComponentsInChildren skips inactive children, so their
        // interactable state is left unchanged.
        foreach (Selectable s in transform.GetComponentsInChildren<Selectable>())
            s.interactable = interactable;

        // The menu icon is set when hiding as well as when showing.
        MainMenu.Instance().SetMenuIcon(_menuSprite);
    }

    private void SetToActiveMenuScreen()
    {
        if (IsOnTopOfVisualStack())
        {
            MainMenu.Instance().CurrentActiveMenuScreen = this;

            if (_isFocusReturnedToThisScreen)
            {
                TrySelectActiveElementByPriority(SelectionPriority.FIRST_NAV, true);
                _isFocusReturnedToThisScreen = false;
            }
        }
    }

    /// <summary>
    /// The selection is cleared only when the selected object has a Selectable; any other selected
    /// object is left in place.
    /// </summary>
    private void ForceDeselectEventSystemCurrentElement()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
            return;

        var currentSelected = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        if(currentSelected != null)
        {
            currentSelected.OnDeselect(null);
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public bool GetIsVisible() { return _visible; }

    /// <summary>
    /// The search starts at the parent, so a Canvas on this object itself is not used. The first
    /// hit is cached for the life of the component.
    /// </summary>
    private Canvas FindClosestCanvasInParent()
    {
        if(_closestCanvasInParent != null) { return _closestCanvasInParent; }

        for(Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            _closestCanvasInParent = parent.GetComponent<Canvas>();
            if(_closestCanvasInParent != null)
            {
                return _closestCanvasInParent;
            }
        }

        return null;
    }

    /// <summary>
    /// For example, if this screen's order is 5 and the current one's is 3, the result is true.
    /// Equal orders also give true, as does comparing the current screen with itself or two screens
    /// with no canvas (both int.MinValue).
    /// </summary>
    public bool IsOnTopOfVisualStack()
    {
        bool isOnTop = false;

        if (_canvasGroup != null && _canvasGroup.interactable && _canvasGroup.alpha > 0f)
        {
            MenuScreen curMenuScreen = MainMenu.Instance().CurrentActiveMenuScreen;
            isOnTop = curMenuScreen == null ||
                !curMenuScreen._canvasGroup.interactable ||
                !(curMenuScreen._canvasGroup.alpha > 0f) ||
                SortingOrder >= curMenuScreen.SortingOrder;
        }

        return isOnTop;
    }

    /// <summary>
    /// The group is made interactable before the fade starts. Unscaled time keeps the fade running
    /// while Time.timeScale is 0. The final assignment makes alpha land exactly on 1.
    /// </summary>
    IEnumerator SetVisibleRoutine()
    {
        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;

        _visible = true;

        for (float timer = 0f; timer <= _transTime; timer += 1f * Time.unscaledDeltaTime)
        {
            _canvasGroup.alpha = TorvaBexEasing.EaseOutExpo(0f, 1f, timer / _transTime);
            yield return null;
        }
        _canvasGroup.alpha = 1f;
    }

    public virtual void OnSetVisible(bool animate)
    {
        if (animate)
        {
            LoadButtons();
        }
        else
        {
            ForceButtonsVisible();
        }
    }

    /// <summary>
    /// Besides the Selectable, it deselects a MenuButtonBase found on the same object, or else one
    /// found among its parents, then empties the EventSystem selection. It returns false when the
    /// current selection does not belong to this screen.
    /// </summary>
    public bool TryDeselectSelectedElement()
    {
        Selectable selectedElement = GetSelectedElementInCurrentScreen();
        if (selectedElement != null)
        {
            selectedElement.OnDeselect(null);
            var buttonBase = selectedElement.GetComponent<MenuButtonBase>();
            if(buttonBase != null)
            {
                buttonBase.OnDeselect(null);
            }
            else
            {
                buttonBase = selectedElement.GetComponentInParent<MenuButtonBase>();
                if (buttonBase != null)
                {
                    buttonBase.OnDeselect(null);
                }
            }
            

            EventSystem.current.SetSelectedGameObject(null);
            return true;
        }


        return false;
    }

    /// <summary>
    /// Calls OnDeselect on every candidate except the one now selected, so only that button keeps
    /// its highlight. It scans buttonsToLoad if the list has entries, and otherwise every active
    /// Selectable in the children.
    /// </summary>
    private void DeselecNonSelectedElements()
    {
        if (buttonsToLoad.Count > 0)
        {
            foreach (MenuButtonHolder buttonHolder in buttonsToLoad)
            {
                if (buttonHolder.ButtonRef != null
                    && EventSystem.current.currentSelectedGameObject != buttonHolder.ButtonRef.gameObject)
                {
                    buttonHolder.ButtonRef.OnDeselect(null);
                    

                }
            }
        }
        else
        {
            Selectable[] selectables = GetComponentsInChildren<Selectable>();
            foreach (Selectable selectable in selectables)
            {
                if (selectable.isActiveAndEnabled 
                    && EventSystem.current.currentSelectedGameObject != selectable.gameObject)
                {
                    selectable.OnDeselect(null);
                }
            }
        }
    }

    /// <summary>
    /// Checks in this order: the _lastSelected cache, then buttonsToLoad, then all active
    /// Selectables in the children. The child scan also runs when buttonsToLoad has entries and
    /// none of them matched.
    /// </summary>
    protected Selectable GetSelectedElementInCurrentScreen()
    {
        if (EventSystem.current.currentSelectedGameObject == null) 
            return null;

        var currentSelected = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        Selectable lastSelected = null;
        if (_lastSelected != null)
        {
            lastSelected = _lastSelected.GetComponent<Selectable>();

            if (lastSelected != null && lastSelected == currentSelected)
                return lastSelected;
        }


        if (buttonsToLoad.Count > 0)
        {
            foreach (MenuButtonHolder buttonHolder in buttonsToLoad)
            {
                if (buttonHolder.ButtonRef != null
                    && EventSystem.current.currentSelectedGameObject == buttonHolder.ButtonRef.gameObject)
                {
                    

                    return buttonHolder.ButtonRef;
                }
            }
        }

        Selectable[] selectables = GetComponentsInChildren<Selectable>();
        foreach (Selectable selectable in selectables)
        {
            if (selectable.isActiveAndEnabled 
                && EventSystem.current.currentSelectedGameObject == selectable.gameObject)
            {
                return selectable;
            }
        }

        return null;
    }

    /// <summary>
    /// Does nothing while the mouse was the last device used, or while this screen is not on top. A
    /// selection already inside this screen is kept, and its rivals are unhighlighted, unless
    /// forceSelection is set. forceSelection goes straight to the fallback chain.
    /// </summary>
    public bool TrySelectActiveElementByPriority(SelectionPriority selectionPriority = SelectionPriority.FIRST_NAV, bool forceSelection = false)
    {
        if(Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse || !IsAllowedToSelectElement) 
        {
            return false; 
        }

        if (!IsOnTopOfVisualStack()) 
        { 
            return false; 
        }

        var curSelected = EventSystem.current.currentSelectedGameObject;
        Selectable curSelectedSelectable = curSelected != null ? curSelected.GetComponent<Selectable>() : null;
        if(curSelectedSelectable != null && !forceSelection)
        {
            if(GetSelectedElementInCurrentScreen() == curSelectedSelectable)
            {
                DeselecNonSelectedElements();
                return true;
            }
        }

        bool selected = false;

        switch (selectionPriority)
        {
            case SelectionPriority.FIRST_NAV:
                // The || short-circuits, so each later source is tried only when the earlier ones
                // found nothing selectable.
                selected = TrySelectFirstNavElement(curSelectedSelectable) 
                    || TrySelectFirstInButtonsToLoad(curSelectedSelectable) 
                    || TrySelectFirstButtonHolderInChildren(curSelectedSelectable);
                break;
            case SelectionPriority.FROM_BTNS_TO_LOAD:
                selected = TrySelectFirstInButtonsToLoad(curSelectedSelectable) || TrySelectFirstButtonHolderInChildren(curSelectedSelectable);
                break;
            case SelectionPriority.FROM_BTNS_IN_CHILDREN:
                selected = TrySelectFirstButtonHolderInChildren(curSelectedSelectable);
                break;
        }

        return selected;
    }

    /// <summary>
    /// A MenuButtonHolder wins; the MenuButtonLockable is used only when the object has no holder.
    /// </summary>
    private bool TrySelectFirstNavElement(Selectable currentlySelected)
    {
        if (_firstNavElement != null)
        {
            MenuButtonHolder mbh = _firstNavElement.GetComponent<MenuButtonHolder>();
            MenuButtonLockable mbl = _firstNavElement.GetComponent<MenuButtonLockable>();

            if (mbh != null)
            {
                if (TrySelectElement(mbh, currentlySelected))
                {
                    return true;
                }
            }
            else if (mbl != null)
            {
                if (TrySelectElement(mbl, currentlySelected))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool TrySelectFirstInButtonsToLoad(Selectable currentlySelected)
    {
        foreach (MenuButtonHolder buttonHolder in buttonsToLoad)
        {
            if (TrySelectElement(buttonHolder, currentlySelected))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Holders come back in hierarchy order and only from active objects, so the topmost eligible
    /// one is selected.
    /// </summary>
    private bool TrySelectFirstButtonHolderInChildren(Selectable currentlySelected)
    {
        MenuButtonHolder[] buttonHoldersInChildren = GetComponentsInChildren<MenuButtonHolder>();

        foreach (MenuButtonHolder buttonHolder in buttonHoldersInChildren)
        {
            if (TrySelectElement(buttonHolder, currentlySelected))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A holder qualifies only if it is active, triggerable by controller, has an interactable
    /// button whose navigation is not None, and is unlocked. The old selection's OnDeselect runs
    /// after the new selection is set.
    /// </summary>
    private bool TrySelectElement(MenuButtonHolder buttonHolder, Selectable currentlySelected)
    {
        if(buttonHolder != null && buttonHolder.isActiveAndEnabled && buttonHolder.CanBeTriggeredWithController 
            && buttonHolder.ButtonRef != null && buttonHolder.ButtonRef.interactable)
        {
            if(buttonHolder.ButtonRef.navigation.mode != Navigation.Mode.None && buttonHolder.GetLocked() == false)
            {
                var eventSystem = EventSystem.current;
                eventSystem.SetSelectedGameObject(buttonHolder.ButtonRef.gameObject);
                _lastSelected = eventSystem.currentSelectedGameObject;

                if (currentlySelected != null)
                {
                    currentlySelected.OnDeselect(null);
                }


                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the same rules as the holder overload, minus the controller-trigger check.
    /// </summary>
    private bool TrySelectElement(MenuButtonLockable buttonLockable, Selectable currentlySelected)
    {
        if (buttonLockable != null && buttonLockable.isActiveAndEnabled
            && buttonLockable._button != null && buttonLockable._button.interactable)
        {
            if (buttonLockable._button.navigation.mode != Navigation.Mode.None && buttonLockable.GetLocked() == false)
            {
                var eventSystem = EventSystem.current;
                eventSystem.SetSelectedGameObject(buttonLockable._button.gameObject);
                _lastSelected = eventSystem.currentSelectedGameObject;

                if (currentlySelected != null)
                {
                    currentlySelected.OnDeselect(null);
                }
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each frame, a screen on top claims the active slot. Only the active screen then handles a
    /// switch away from the mouse: a gamepad, or the arrow keys, triggers a first-nav selection.
    /// </summary>
    private void LateUpdate()
    {
        MenuScreen curMenuScreen = MainMenu.Instance().CurrentActiveMenuScreen;
        bool isOnVisualStackTop = IsOnTopOfVisualStack();

        if(curMenuScreen != this && isOnVisualStackTop)
        {
            MainMenu.Instance().CurrentActiveMenuScreen = this;
            curMenuScreen = MainMenu.Instance().CurrentActiveMenuScreen;
        }

        if(curMenuScreen != this || !isOnVisualStackTop)
        {
            return;
        }

        GameInput gameInput = Singleton<GameInput>.Instance;
        GameInput.InputDeviceClass inputDeviceClass = gameInput.GetLastActiveDeviceClass();

        if (gameInput.IsDeviceChangedToNonMouse)
        {
            if (inputDeviceClass == GameInput.InputDeviceClass.Gamepad 
                || gameInput.WasKeyboardArrowsPressed())
            {
                // If WasSubmitPressed reports true this frame, IsDeviceChangedToNonMouse stays set
                // and the attempt repeats next frame.
                if (TrySelectActiveElementByPriority(SelectionPriority.FIRST_NAV) 
                    && !gameInput.WasSubmitPressed())
                {
                    gameInput.IsDeviceChangedToNonMouse = false;
                    gameInput.IsReadyForGamepadSubmitHandling = true;
                    Singleton<Game>.Instance.SetCursorLock(true);
                }
            }
        }
    }

    public virtual void OnSetInvisible(bool animate = false)
    {

    }

    /// <summary>
    /// stateInfo is ignored. Gamepad submit handling is armed only when a selection succeeded and
    /// submit was not pressed in the same frame.
    /// </summary>
    protected void OnReadyForSelection(string stateInfo)
    {
        bool wasTrySelectActiveElementByPrioritySucceessful = TrySelectActiveElementByPriority(SelectionPriority.FIRST_NAV);
        if (wasTrySelectActiveElementByPrioritySucceessful && !Singleton<GameInput>.Instance.WasSubmitPressed())
        {
            Singleton<GameInput>.Instance.IsReadyForGamepadSubmitHandling = true;
        }
    }

    /// <summary>
    /// All buttons are reset, including inactive ones, but only active ones are loaded. For
    /// example, with [A on, B off, C on], A waits 0 s and C waits 0.05 s, and C carries the
    /// callback. With no active button, FindLastIndex gives -1 and no callback is passed.
    /// </summary>
    public virtual void LoadButtons()
    {
        if (scrollRectRef != null)
        {
            scrollRectRef.normalizedPosition = new Vector2(0f, 1f); // scroll to top
        }

        Action<string> onReadyForSelectionCallback = OnReadyForSelection;

        for (int i = 0; i < buttonsToLoad.Count; i++)
        {
            buttonsToLoad[i].ResetButton();
        }

        // parse for active menus to load first - to find the last active menu 
        // so we know which button should call the callback OnReadyForSelection
        int lastButtonIndex = buttonsToLoad.FindLastIndex(x => x.gameObject.activeSelf == true);

        float curButtonIndex = 0;
        for (int i = 0; i < buttonsToLoad.Count; i++)
        {
            if (buttonsToLoad[i].gameObject.activeSelf == true)
            {
                buttonsToLoad[i].LoadButton(buttonLoadDelay * curButtonIndex, false,
                    (i == lastButtonIndex) ? onReadyForSelectionCallback : null);
                curButtonIndex++;
            }
        }
    }

    /// <summary>
    /// Works from last to first, so the last active button starts at once and the first one waits
    /// longest.
    /// </summary>
    public void UnloadButtons()
    {

        float curButtonIndex = 0f;
        for (int i = buttonsToLoad.Count - 1; i >= 0; i--)
        {
            if (buttonsToLoad[i].gameObject.activeSelf == true)
            {
                buttonsToLoad[i].UnloadButton(buttonLoadDelay * curButtonIndex, false);
                curButtonIndex++;
            }
        }
    }

    /// <summary>
    /// The callback goes to index 0 whether or not that button's object is active; no delays are
    /// applied.
    /// </summary>
    public void ForceButtonsVisible()
    {
        Action<string> onReadyForSelectionCallback = OnReadyForSelection;

        for (int i = 0; i < buttonsToLoad.Count; i++)
        {
            buttonsToLoad[i].ForceVisible(i == 0 ? onReadyForSelectionCallback : null);
        }
    }

    public void ForceUnloadButtons()
    {
        for (int i = 0; i < buttonsToLoad.Count; i++)
        {
            buttonsToLoad[i].ResetButton();
        }
    }
}
