/*
 * Runs a tabbed options screen. It keeps a list of panels, shows only the selected one, and moves
 * between them through tab buttons, the menu left/right actions or a direct tab click. Every tab
 * change goes through TryChangeTabs. When the current panel has unsaved edits, it opens a popup
 * whose two choices either apply those edits or call Refresh on the panel, and only then runs the
 * switch. _selectedPanelIndex is the state shared by every switching path. Each switch marks one
 * panel selected and deactivates the rest, refreshes the new panel, and rebuilds the tab buttons'
 * explicit navigation so that Down leads into the visible panel's topmost control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class OptionsMenuTabManager : MenuScreen
{
	/// <summary>
	/// Inspector entry for one tab. Entries with switchOnly set are hidden and dropped from the
	/// list in Start.
	/// </summary>
	[Serializable]
	private struct OptionsMenuPanel
	{
		public TorvaBexLocalizedText panelTitle;
		public MenuScreenOptionsPanel panel;
		public bool switchOnly;
		public bool pcOnly;
	}

	[SerializeField] private TMPro.TextMeshProUGUI _leftArrowText;
	[SerializeField] private TMPro.TextMeshProUGUI _rightArrowText;
	
	[SerializeField] private List<OptionsMenuPanel> _panels;
	[SerializeField] private MenuButtonHolder _revertToDefaultsButton;

	private int _selectedPanelIndex;
	private bool _visible = false;
	private MainMenu.State _lastScreen;
	/// <summary>
	/// Cooldown in unscaled seconds between tab switches from input. Because it starts at 0.2, tab
	/// input is also ignored for the first 0.2 s.
	/// </summary>
	private float _inputTimer = 0.2f;
	public MainMenu.State LastScreen { get { return _lastScreen; } set { _lastScreen = value; } }

	private void Awake()
	{
		for (int i = 0; i < _panels.Count; ++i)
		{
			// Tab navigation is rebuilt whenever any panel reports that it has initialised,
			// because its topmost control may only exist from then on.
			_panels[i].panel.Initialised += UpdateTabButtonNavigation;
		}
	}

	void Start()
	{
		// Walks the list backwards, so removing a switch-only entry does not skip the entry after
		// it.
		for (int i = _panels.Count - 1; i >= 0; --i)
		{
			OptionsMenuPanel panel = _panels[i];

			if (panel.switchOnly)
			{
				panel.panel._tabButton.gameObject.SetActive(false);
				panel.panel.gameObject.SetActive(false);
				_panels.Remove(panel);
				continue;
			}

			// Call OnPanelSelected on the first panel upon starting up if it's active, otherwise call OnPanelDeselected.
			if (i == _selectedPanelIndex)
				_panels[i].panel.OnPanelSelected();
			else
				_panels[i].panel.OnPanelDeselected();

			panel.panel.gameObject.SetActive(i == _selectedPanelIndex);
		}

		// Listens for device changes only when the input singleton and its event exist. A change
		// refreshes the arrow prompts.
		if (Singleton<GameInput>.Instance != null && Singleton<GameInput>.Instance.lastUsedDeviceChangedEvent != null)
		{
			Singleton<GameInput>.Instance.lastUsedDeviceChangedEvent.AddListener(OnInputDeviceChanged);
		}
	}

	void Update()
	{
		if (_inputTimer > 0)
		{
			// Unscaled time lets the cooldown run while the game is paused.
			_inputTimer -= Time.unscaledDeltaTime;
		}

		if (_visible)
		{
			// Acts on button release. When both actions fire in the same frame, right wins, and
			// each switch restarts the 0.2 s cooldown.
			if (Singleton<GameInput>.Instance.GetButtonUp(GameInput.GameActions.MenuTabRight, GameInput.InputType.Menu) && _inputTimer <= 0)
			{
				OnRightTabButton();
				_inputTimer = 0.2f;
			}
			else if (Singleton<GameInput>.Instance.GetButtonUp(GameInput.GameActions.MenuTabLeft, GameInput.InputType.Menu) && _inputTimer <= 0)
			{
				OnLeftTabButton();
				_inputTimer = 0.2f;
			}
		}
	}

	void OnInputDeviceChanged(InputDevice inputDevice)
    {
		UpdateButtonsPrompt();
    }

	public override void OnSetVisible(bool animate)
	{
		base.OnSetVisible(animate);
		UpdateButtonsPrompt();

		foreach (var panel in _panels)
		{
			if (panel.panel.gameObject.activeSelf)
			{
				panel.panel.SetVisible();
			}
			panel.panel.TabButtonLoad();
			// The tab's index is looked up at click time with IndexOf, not captured when the
			// action is assigned.
			panel.panel.TabButtonAssignAction(() => { OnSelectPanel(_panels.IndexOf(panel)); });
		}

		_visible = true;
	}

	void UpdateButtonsPrompt()
	{
		_rightArrowText.text = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.MenuTabRight, (int)_rightArrowText.fontSize, -1, 150, -0.1f, true);
		_leftArrowText.text = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.MenuTabLeft, (int)_leftArrowText.fontSize, -1, 150, -0.1f, true);
	}

	public override void OnSetInvisible(bool animate)
	{
		base.OnSetInvisible(false);
		if (MainMenu._instance.GetCurrentState() == MainMenu.State.Options)
		{
			UnloadButtons();
		}

		foreach(var panel in _panels)
		{
			if(panel.panel.gameObject.activeSelf)
			{
				panel.panel.SetInvisible();
			}
		}

		_visible = false;
	}

	public void OnApplyChanges()
	{
		// After any switch only the selected panel's object is active, so only that panel applies
		// its changes here.
		foreach(OptionsMenuPanel panel in _panels)
		{
			if(panel.panel.gameObject.activeSelf)
			{
				panel.panel.ApplyChanges(false);
			}
		}
	}

	public void RefreshPanels()
	{
		foreach (var panel in _panels)
		{
			panel.panel.Refresh();
		}
    }

	public void OnSelectPanel(int panelIndex)
	{
		TryChangeTabs(() => SelectPanel(panelIndex));
	}

	void TryChangeTabs(Action swapTabCallback)
	{
		// Only the currently selected panel is checked. Both popup choices settle that panel first
		// and then run the swap callback.
		if (_panels[_selectedPanelIndex].panel.IsDirty)
		{
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_revertToDefaultsButton.ButtonRef.gameObject);

			MainMenu._instance._popup.SetPopup("Interface/INTERFACE_POPUP_003", () =>
			{
				_panels[_selectedPanelIndex].panel.ApplyChanges(false);
				swapTabCallback();
			}, () =>
			{
				_panels[_selectedPanelIndex].panel.Refresh();
				swapTabCallback();
			}, null, MenuScreenPopup.Style.Default);
		}
		else
        {
			swapTabCallback();
		}
	}

	/// <summary>
	/// Same steps as OnRightTab and OnLeftTab, but with an explicit target index.
	/// </summary>
	void SelectPanel(int panelIndex)
	{
		_selectedPanelIndex = panelIndex;

		for (int i = 0; i < _panels.Count; ++i)
		{
			// Call OnPanelSelected on the selected panel, otherwise call OnPanelDeselected.
			if (i == _selectedPanelIndex)
				_panels[i].panel.OnPanelSelected();
			else
				_panels[i].panel.OnPanelDeselected();

			_panels[i].panel.gameObject.SetActive(i == _selectedPanelIndex);
		}

		_panels[_selectedPanelIndex].panel.Refresh();
		UpdateTabButtonNavigation();
	}

	// Button event
	public void OnRightTabButton() => TryChangeTabs(OnRightTab);

	void OnRightTab()
	{
		_selectedPanelIndex++;

		// Wraps to the first tab. With 3 panels, index 2 becomes 3, which is greater than 2, so it
		// resets to 0.
		if (_selectedPanelIndex > _panels.Count - 1)
		{
			_selectedPanelIndex = 0;
		}

		for (int i = 0; i < _panels.Count; ++i)
		{
			// Call OnPanelSelected on the selected panel, otherwise call OnPanelDeselected.
			if (i == _selectedPanelIndex)
				_panels[i].panel.OnPanelSelected();
			else
				_panels[i].panel.OnPanelDeselected();

			_panels[i].panel.gameObject.SetActive(i == _selectedPanelIndex);
		}

		_panels[_selectedPanelIndex].panel.Refresh();
		UpdateTabButtonNavigation();
	}

	// Button event
	public void OnLeftTabButton() => TryChangeTabs(OnLeftTab);

	void OnLeftTab()
	{
		_selectedPanelIndex--;

		// Wraps to the last tab. With 3 panels, index 0 becomes -1, so it is set to 2.
		if (_selectedPanelIndex < 0)
		{
			_selectedPanelIndex = _panels.Count - 1;
		}

		for (int i = 0; i < _panels.Count; ++i)
		{
			// Call OnPanelSelected on the selected panel, otherwise call OnPanelDeselected.
			if (i == _selectedPanelIndex)
				_panels[i].panel.OnPanelSelected();
			else
				_panels[i].panel.OnPanelDeselected();

			_panels[i].panel.gameObject.SetActive(i == _selectedPanelIndex);
		}

		_panels[_selectedPanelIndex].panel.Refresh();
		UpdateTabButtonNavigation();
	}

	public bool GetIsDirty()
	{
		if(_panels == null)
		{
			return false;
		}
		// Unlike TryChangeTabs, this checks every panel and returns true if any one of them is
		// dirty.
		foreach(var panel in _panels)
		{
			if(panel.panel.IsDirty)
			{
				return true;
			}
		}
		return false;
	}

	public void ApplyCRTEffect(bool enabled)
	{
		for (int i = 0; i < _panels.Count; ++i)
		{
			_panels[i].panel.ApplyCRTEffect(enabled);
		}
	}

	private void UpdateTabButtonNavigation()
	{
		if (_panels == null)
			return;

		// Stays null when no panel is active, which leaves every tab's Down target empty.
		Selectable topmostItemOfCurrentPanel = null;

		foreach(var panel in _panels)
		{
			if(panel.panel.gameObject.activeSelf)
			{
				topmostItemOfCurrentPanel = panel.panel.GetTopmostSelectableControl();
				break;
			}
		}

		for (int i = 0; i < _panels.Count; ++i)
		{
			var nav = _panels[i].panel._tabButton.ButtonRef.navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnDown = topmostItemOfCurrentPanel;

			// The tab row wraps: the first tab's Left goes to the last tab, and the last tab's
			// Right goes to the first. With one panel, both point back to itself.
			if (i > 0)
			{
				nav.selectOnLeft = _panels[i - 1].panel._tabButton.ButtonRef;
			}
			else
			{
				nav.selectOnLeft = _panels[_panels.Count - 1].panel._tabButton.ButtonRef;
			}

			if (i < _panels.Count - 1)
			{
				nav.selectOnRight = _panels[i + 1].panel._tabButton.ButtonRef;
			}
			else
			{
				nav.selectOnRight = _panels[0].panel._tabButton.ButtonRef;
			}

			// Navigation is a struct, so the edited copy has to be assigned back to take effect.
			_panels[i].panel._tabButton.ButtonRef.navigation = nav;
		}
	}
}
