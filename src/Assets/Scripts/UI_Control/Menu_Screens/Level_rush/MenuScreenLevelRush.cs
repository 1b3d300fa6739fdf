/*
 * Drives the level rush selection screen. Awake wraps five face images, each with its out, in and
 * selected anchor points and its button, in LevelRushImage entries. OnSetVisible resets them, and
 * Update then eases each one toward its current target every frame. Choosing a rush through
 * OnSelectRush moves that face to its selected point, eases the others out, slides the info panel
 * and leaderboard in and rewires gamepad navigation; OnNavBack undoes all of it. m_levelRushType
 * is the shared switch: None means the picker is showing, and any other value means a rush is
 * chosen. StartLevelRush hands the chosen type, heaven or hell mode and shuffle choice to
 * LevelRush.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Score;
using UnityEngine.EventSystems;
using Rewired.UI.ControlMapper;
using static LevelRush;

public class MenuScreenLevelRush : MenuScreen
{
	public Transform leaderboardsTransform;
	/// <summary>
	/// Velocity that SmoothDamp carries between frames while sliding the leaderboard; only Update
	/// touches it.
	/// </summary>
	Vector3 m_leaderboardsVel;
	public Transform leaderboardsIn;
	public Transform leaderboardsOut;
	/// <summary>
	/// Sent to SetLevelRush when the rush starts; OnShuffleLevelsToggle keeps it in step with
	/// shuffleToggle.
	/// </summary>
	bool m_shuffleLevels = true;
		
	//------ Leaderboards:
	public LeaderboardsAndLevelInfo leaderboardsRef;

	//------ Level Rush faces:

	private enum ScreenState
	{
		Selected,
		EasingIntoSelected,
		EasingOutFromSelected
	}

	/// <summary>
	/// Wraps one rush face: its image, three anchor transforms and its button. Its Update moves the
	/// image toward the selected anchor while selected. Otherwise it moves toward the in anchor
	/// while easing in, or the out anchor while easing out. Position and scale both follow the
	/// target anchor.
	/// </summary>
	private class LevelRushImage
	{
		public Image image;
		public Transform outPos;
		public Transform inPos;
		public Transform selectedPos;
		public MenuButtonHolder button;

		public LevelRush.LevelRushType rushType;

		/// <summary>
		/// SmoothDamp reads and writes these velocities every frame; Reset zeroes them so a new
		/// slide does not inherit old momentum.
		/// </summary>
		Vector3 m_vel;
		Vector3 m_scaleVel;

		bool m_easeIn = true;
		float m_revealTime;
		float m_revealVel;
		bool m_selected;

		bool m_reveal = true;

		float m_perlinOffset;

		public LevelRushImage(Image image_INPUT, Transform transitionOut_INPUT, Transform transitionIn_INPUT, Transform selected_INPUT, MenuButtonHolder button_INPUT, LevelRushType rushType_INPUT)
		{
			image = image_INPUT;
			outPos = transitionOut_INPUT;
			inPos = transitionIn_INPUT;
			selectedPos = selected_INPUT;
			button = button_INPUT;
			
			m_perlinOffset = Random.Range(0f, 4f);

			rushType = rushType_INPUT;
		}

		/// <summary>
		/// Snaps the image to the out anchor and sets it to ease in, so the next frames slide it
		/// from outPos toward inPos. Scale is not snapped and keeps easing from its current value.
		/// </summary>
		public void Reset()
		{
			m_selected = false;
			m_easeIn = true;

			image.transform.position = outPos.position;

			m_vel = Vector3.zero;
			m_scaleVel = Vector3.zero;
		}
		
		/// <summary>
		/// The optional callback is passed straight to the button's LoadButton.
		/// </summary>
		public void EaseIn(System.Action<string> readyCallback = null)
		{
			m_easeIn = true;
			button.LoadButton(0.3f, false, readyCallback);
		}

		public void EaseOut()
		{
			m_easeIn = false;
			button.UnloadButton(0f);
		}

		public void SetSelected(bool selected)
		{
			m_selected = selected;
		}

		public void SetRevealed(bool reveal, bool instant)
		{
			m_reveal = reveal;
			m_revealTime = (instant) ? 1f : 0f;
		}

		/// <summary>
		/// A locked rush (reveal false) gets its button deactivated and its image tinted black. An
		/// unlocked one gets an active, loading button and a white image, since Lerp with t 1 gives
		/// white and t 0 gives black.
		/// </summary>
		public void Init(bool reveal)
		{
			m_reveal = reveal;
			m_revealTime = 0f;
			if (reveal)
			{
				button.gameObject.SetActive(true);
				button.LoadButton(0.3f, /*instant*/false);
			}
			else
			{
				button.gameObject.SetActive(false);
			}
			image.color = Color.Lerp(Color.black, Color.white, reveal ? 1 : 0);
		}

		public void Update()
		{
			if (m_selected)
			{
				// Smooth time scales with the unscaled frame time, so at 60 fps (about 0.0167 s)
				// it is about 0.5 s. Unscaled time keeps the faces moving even when the time scale
				// is zero.
				image.transform.position = Vector3.SmoothDamp(image.transform.position, selectedPos.position, ref m_vel, 30f * Time.unscaledDeltaTime);
				image.transform.localScale = Vector3.SmoothDamp(image.transform.localScale, selectedPos.localScale, ref m_scaleVel, 30f * Time.unscaledDeltaTime);
			}
			else
			{
				image.transform.position = Vector3.SmoothDamp(image.transform.position, m_easeIn ? inPos.position : outPos.position, ref m_vel, 30f * Time.unscaledDeltaTime);
				image.transform.localScale = Vector3.SmoothDamp(image.transform.localScale, m_easeIn ? inPos.localScale : outPos.localScale, ref m_scaleVel, 30f * Time.unscaledDeltaTime);
			}
		}
	}

	/// <summary>
	/// Awake fills this in a fixed order: WhiteRush at 0, then Red, Violet, Yellow and Mikey.
	/// OnSelectRush compares these positions with LevelRush.GetIndexFromRushType, so the order must
	/// match that mapping.
	/// </summary>
	LevelRushImage[] m_levelRushImages;

	public Image redImage;
	public MenuButtonHolder redButton;
	public Transform redTransitionOutPoint;
	public Transform redTransitionInPoint;
	public Transform redSelectedPoint;

	public Image yellowImage;
	public MenuButtonHolder yellowButton;
	public Transform yellowTransitionOutPoint;
	public Transform yellowTransitionInPoint;
	public Transform yellowSelectedPoint;

	public Image violetImage;
	public MenuButtonHolder violetButton;
	public Transform violetTransitionOutPoint;
	public Transform violetTransitionInPoint;
	public Transform violetSelectedPoint;

	public Image heavenImage;
	public MenuButtonHolder heavenButton;
	public Transform heavenTransitionOutPoint;
	public Transform heavenTransitionInPoint;
	public Transform heavenSelectedPoint;

	public Image mikeyImage;
	public MenuButtonHolder mikeyButton;
	public Transform mikeyTransitionOutPoint;
	public Transform mikeyTransitionInPoint;
	public Transform mikeySelectedPoint;

	public Button startButton;

	public TorvaBexLocalizedText infoText;
	public TorvaBexLocalizedText titleText;

	public Transform infoHolder;
	public Transform infoHolderEaseIn;
	public Transform infoHolderEaseOut;
	Vector3 infoHolderVel;

	public RawImage heavenBackground;
	public RawImage hellBackground;

	/// <summary>
	/// True selects heaven and false selects hell; it is set back to true whenever the screen opens
	/// or the player backs out.
	/// </summary>
	bool m_heavenMode = true;
	/// <summary>
	/// Alpha starts at 0 so both backgrounds begin hidden; Update changes only the alpha.
	/// </summary>
	Color m_heavenBackgroundColor = new Color(1f, 1f, 1f, 0f);
	Color m_hellBackgroundColor = new Color(1f, 1f, 1f, 0f);

	public CanvasGroup buttonGroup;

	public Toggle heavenToggle;
	public Toggle hellToggle;
	public Image hellToggleLockedIcon;
	public Button startRushButton;
	public Toggle shuffleToggle;

	LevelRush.LevelRushType m_levelRushType = LevelRush.LevelRushType.None;
	/// <summary>
	/// OnNavBack records the chosen type here so the same face's button is highlighted on return.
	/// </summary>
	LevelRush.LevelRushType _lastSelectedRushType = LevelRush.LevelRushType.None;

	bool m_stateInit = false;
	private ScreenState m_state;

	private void SetState(ScreenState newState)
	{
		m_state = newState;

		m_stateInit = false;
	}

	public void Awake()
	{
		// The size 5 matches the five faces built below; every loop in the class walks this array.
		m_levelRushImages = new LevelRushImage[5];

		m_levelRushImages[0] = new LevelRushImage(heavenImage, heavenTransitionOutPoint, heavenTransitionInPoint, heavenSelectedPoint, heavenButton, LevelRushType.WhiteRush);
		m_levelRushImages[1] = new LevelRushImage(redImage, redTransitionOutPoint, redTransitionInPoint, redSelectedPoint, redButton, LevelRushType.RedRush);
		m_levelRushImages[2] = new LevelRushImage(violetImage, violetTransitionOutPoint, violetTransitionInPoint, violetSelectedPoint, violetButton, LevelRushType.VioletRush);
		m_levelRushImages[3] = new LevelRushImage(yellowImage, yellowTransitionOutPoint, yellowTransitionInPoint, yellowSelectedPoint, yellowButton, LevelRushType.YellowRush);
		m_levelRushImages[4] = new LevelRushImage(mikeyImage, mikeyTransitionOutPoint, mikeyTransitionInPoint, mikeySelectedPoint, mikeyButton, LevelRushType.MikeyRush);
	}

	void InitLevelRushImages()
	{
		m_levelRushImages[0].Init(LevelRush.IsLevelRushUnlocked(LevelRushType.WhiteRush));
		m_levelRushImages[1].Init(LevelRush.IsLevelRushUnlocked(LevelRushType.RedRush));
		m_levelRushImages[2].Init(LevelRush.IsLevelRushUnlocked(LevelRushType.VioletRush));
		m_levelRushImages[3].Init(LevelRush.IsLevelRushUnlocked(LevelRushType.YellowRush));
		m_levelRushImages[4].Init(LevelRush.IsLevelRushUnlocked(LevelRushType.MikeyRush));
	}

	/// <summary>
	/// Picks focus in three steps. It first takes the button of lastSelectedRushType if that is not
	/// None. Failing that, it takes the first button in array order that is active in the
	/// hierarchy, and finally the main menu back button. The first step does not check whether that
	/// button is active.
	/// </summary>
	void FindButtonToHighlight(LevelRush.LevelRushType lastSelectedRushType)
	{
		if (lastSelectedRushType != LevelRush.LevelRushType.None)
        {
			for (int i = 0; i < m_levelRushImages.Length; ++i)
			{
				if (m_levelRushImages[i].rushType == lastSelectedRushType)
				{
					EventSystem.current.SetSelectedGameObject(m_levelRushImages[i].button.ButtonRef.gameObject);
					m_levelRushImages[i].button.SetSelected();
					return;
				}
			}
		}

		for (int i = 0; i < m_levelRushImages.Length; ++i)
		{
			if (m_levelRushImages[i].button.ButtonRef.gameObject.activeInHierarchy)
			{
				EventSystem.current.SetSelectedGameObject(m_levelRushImages[i].button.ButtonRef.gameObject);
				m_levelRushImages[i].button.SetSelected();
				return;
			}
		}

		EventSystem.current.SetSelectedGameObject(MainMenu.Instance()._backButton);
	}

	public override void OnSetVisible(bool animate)
    {
		m_heavenMode = true;

		base.OnSetVisible(animate);

		infoHolder.position = infoHolderEaseOut.position;
		heavenToggle.SetIsOnWithoutNotify(true);
		hellToggle.SetIsOnWithoutNotify(false);
		// The toggles and start button stay disabled, and the face buttons take raycasts, until a
		// rush is chosen; OnSelectRush flips these.
		heavenToggle.interactable = false;
		hellToggle.interactable = false;
		startRushButton.interactable = false;
		buttonGroup.blocksRaycasts = true;
		// Preloads the leaderboard with RedRush in heaven mode while it sits hidden off-screen.
		leaderboardsRef.SetModeLevelRush(LevelRushType.RedRush, true);

		// Init runs before Reset. Reset then snaps each image to its out anchor, so the faces
		// slide in from there.
		InitLevelRushImages();
		leaderboardsTransform.position = leaderboardsOut.position;

		for (int i = 0; i < m_levelRushImages.Length; i++)
		{
			m_levelRushImages[i].Reset();
		}

		// With None, Update holds the info panel and leaderboard at their out positions and fades
		// the backgrounds out.
		m_levelRushType = LevelRush.LevelRushType.None;

		m_heavenBackgroundColor.a = 0f;
		m_hellBackgroundColor.a = 0f;

		heavenBackground.color = m_heavenBackgroundColor;
		hellBackground.color = m_hellBackgroundColor;

		leaderboardsTransform.position = leaderboardsOut.position;
		leaderboardsTransform.gameObject.SetActive(false);
		infoHolder.gameObject.SetActive(false);

		FindButtonToHighlight(_lastSelectedRushType);
	}

	public void Update()
	{
		// Nothing animates while the screen is hidden; the images resume from wherever they
		// stopped.
		if (!GetIsVisible())
			return;

		for (int i = 0; i < m_levelRushImages.Length; i++)
		{
			m_levelRushImages[i].Update();
		}

		// Fixed 0.125 s smooth time; the target switches between the in and out anchors depending
		// on whether a rush is chosen.
		infoHolder.position = Vector3.SmoothDamp(infoHolder.position, (m_levelRushType != LevelRushType.None) ? infoHolderEaseIn.position : infoHolderEaseOut.position, ref infoHolderVel, 0.125f);
		
		if (m_levelRushType != LevelRushType.None)
		{
			// At 2 per second a background fades fully in or out in 0.5 s, so heaven and hell
			// cross-fade as the mode changes.
			m_heavenBackgroundColor.a = Mathf.MoveTowards(m_heavenBackgroundColor.a, m_heavenMode ? 1f : 0f, Time.unscaledDeltaTime * 2);
			m_hellBackgroundColor.a = Mathf.MoveTowards(m_hellBackgroundColor.a, m_heavenMode ? 0f : 1f, Time.unscaledDeltaTime * 2);
		}
		else
		{
			// With no rush chosen both fade faster, at 5 per second, so from full alpha they
			// vanish in 0.2 s.
			m_heavenBackgroundColor.a = Mathf.MoveTowards(m_heavenBackgroundColor.a, 0f, Time.unscaledDeltaTime * 5f);
			m_hellBackgroundColor.a = Mathf.MoveTowards(m_hellBackgroundColor.a, 0f, Time.unscaledDeltaTime * 5f);
		}

		hellBackground.color = m_hellBackgroundColor;
		heavenBackground.color = m_heavenBackgroundColor;

		leaderboardsTransform.position = Vector3.SmoothDamp(leaderboardsTransform.position, (m_levelRushType != LevelRushType.None) ? leaderboardsIn.position : leaderboardsOut.position, ref m_leaderboardsVel, 0.125f);
	}
    
	/// <summary>
	/// Called through the per-colour wrappers below. The panels are activated before focus moves to
	/// the start button. The mode toggles are reset to heaven without raising events, so
	/// OnHardModeToggle does not fire.
	/// </summary>
	public void OnSelectRush(LevelRush.LevelRushType levelRushType)
	{
		leaderboardsTransform.gameObject.SetActive(true);
		infoHolder.gameObject.SetActive(true);

		TryDeselectSelectedElement();
		EventSystem.current.SetSelectedGameObject(startRushButton.gameObject);

		m_levelRushType = levelRushType;
		leaderboardsRef.SetModeLevelRush(levelRushType, m_heavenMode);

        MainMenu.Instance().SetBackButtonState(MainMenu.State.LevelRush);

		heavenToggle.SetIsOnWithoutNotify(true);
		hellToggle.SetIsOnWithoutNotify(false);
		// Face buttons stop taking raycasts while a rush is chosen. The hell toggle is enabled
		// only if LevelRush reports hell unlocked for this type, and the lock icon shows
		// otherwise.
		buttonGroup.blocksRaycasts = false;
		heavenToggle.interactable = true;
		hellToggle.interactable = LevelRush.IsHellRushUnlocked(levelRushType);
		hellToggleLockedIcon.gameObject.SetActive(!hellToggle.interactable);

		// The hell label is drawn black while the toggle is usable and white while it is locked.
		hellToggle.transform.GetComponentInChildren<TextMeshProUGUI>().color = hellToggle.IsInteractable() ? Color.black : Color.white;
		startRushButton.interactable = true;

		for (int i = 0; i < m_levelRushImages.Length; i++)
		{
			// The chosen face moves to its selected anchor, and its button unloads at once without
			// clearing its key callback; every other face eases out. All five buttons are then
			// deactivated, so none can be clicked or navigated to.
			if (i == LevelRush.GetIndexFromRushType(levelRushType))
			{
				m_levelRushImages[i].SetSelected(true);
				m_levelRushImages[i].button.UnloadButton(/*instant*/0f, /*clearKeyCallback*/false);
			}
			else
			{
				m_levelRushImages[i].SetSelected(false);
				m_levelRushImages[i].EaseOut();
			}

			m_levelRushImages[i].button.gameObject.SetActive(false);
		}

		SetInfoText();

		AudioController.Play("UI_RELATIONSHIP_STATUS_WIPE");

		//Setup the manual back button navigation because it's gonna be different than the automatic one
		BackButtonAccessor.Instance.SetManualNavigation(startRushButton, shuffleToggle);

		//Now override SOME of the navigation settings of the currently visible buttons (dont touch the mechanics leaderboards buttons because other screens share it)
		Navigation heavenToggleNav = heavenToggle.navigation;
		// Navigation is a struct, so these are copies; edits take effect only when they are
		// assigned back at the end.
		Navigation hellToggleNav = hellToggle.navigation;
		Navigation shuffleToggleNav = shuffleToggle.navigation;
		Navigation startRushButtonNav = startRushButton.navigation;

		//Setup nav between top panel level selector and info holder
		heavenToggleNav.selectOnDown = shuffleToggle;
		// With hell open the left-to-right chain is heaven, hell, start. When hell is locked, its
		// mode None takes it out of directional navigation and heaven links straight to start.
		if (hellToggle.interactable)
		{
			//Make the hell toggle AND the start button interactable by the heaven toggle
            heavenToggleNav.selectOnRight = hellToggle;
			startRushButtonNav.selectOnLeft = hellToggle;
			hellToggleNav.mode = Navigation.Mode.Explicit;
			hellToggleNav.selectOnLeft = heavenToggle;
			hellToggleNav.selectOnRight = startRushButton;
		}
		else
		{
			//This is locked down, shuld be impossible to reach from the mode selector
			heavenToggleNav.selectOnRight = startRushButton;
			hellToggleNav.mode = Navigation.Mode.None;
			startRushButtonNav.selectOnLeft = heavenToggle;
		}

		shuffleToggleNav.selectOnUp = heavenToggle;
		// Down from both the shuffle toggle and the start button leads to the Button found under
		// the main menu back button object.
		shuffleToggleNav.selectOnDown = MainMenu.Instance()._backButton.gameObject.GetComponentInChildren<Button>();

		startRushButtonNav.selectOnDown = MainMenu.Instance()._backButton.gameObject.GetComponentInChildren<Button>();
		// Up from start goes to the leaderboard's friends button only while the leaderboard is
		// active in the hierarchy; otherwise selectOnUp keeps its previous value.
		if (leaderboardsRef.leaderboardsRef.gameObject.activeInHierarchy)
		{
			if (leaderboardsRef.leaderboardsRef.userButton.gameObject.activeInHierarchy && leaderboardsRef.leaderboardsRef.userButton.interactable)
				startRushButtonNav.selectOnUp = leaderboardsRef.leaderboardsRef.friendsButton;
			else
				startRushButtonNav.selectOnUp = leaderboardsRef.leaderboardsRef.friendsButton;
		}

		//Submit the overrides!
		heavenToggle.navigation = heavenToggleNav;
		hellToggle.navigation = hellToggleNav;
		shuffleToggle.navigation = shuffleToggleNav;
		startRushButton.navigation = startRushButtonNav;
	}

	/// <summary>
	/// Chooses localization keys for the title and description from the chosen type and the heaven
	/// or hell mode. With None no branch matches and the texts keep their previous keys.
	/// </summary>
	void SetInfoText()
	{
		if (m_levelRushType == LevelRush.LevelRushType.WhiteRush)
		{
			titleText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_14_WHITE_TITLE_HEAVEN" : "Interface/LEVELRUSH_13_WHITE_TITLE_HELL");
			infoText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_16_WHITE_DESCR_HEAVEN" : "Interface/LEVELRUSH_15_WHITE_DESCR_HELL");
		}
		else if (m_levelRushType == LevelRush.LevelRushType.RedRush)
		{
			titleText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_10_RED_TITLE_HEAVEN" : "Interface/LEVELRUSH_09_RED_TITLE_HELL");
			infoText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_12_RED_DESCR_HEAVEN" : "Interface/LEVELRUSH_11_RED_DESCR_HELL");
		}
		else if (m_levelRushType == LevelRush.LevelRushType.VioletRush)
		{
			titleText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_22_VIOLET_TITLE_HEAVEN" : "Interface/LEVELRUSH_21_VIOLET_TITLE_HELL");
			infoText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_24_VIOLET_DESCR_HEAVEN" : "Interface/LEVELRUSH_23_VIOLET_DESCR_HELL");
		}
		else if (m_levelRushType == LevelRush.LevelRushType.YellowRush)
		{
			titleText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_18_YELLOW_TITLE_HEAVEN" : "Interface/LEVELRUSH_17_YELLOW_TITLE_HELL");
			infoText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_20_YELLOW_DESCR_HEAVEN" : "Interface/LEVELRUSH_19_YELLOW_DESCR_HELL");
			
		}
		else if (m_levelRushType == LevelRush.LevelRushType.MikeyRush)
		{
			titleText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_26_MIKEY_TITLE_HEAVEN" : "Interface/LEVELRUSH_25_MIKEY_TITLE_HELL");
			infoText.SetKey(m_heavenMode ? "Interface/LEVELRUSH_28_MIKEY_DESCR_HEAVEN" : "Interface/LEVELRUSH_27_MIKEY_DESCR_HELL");
		}

	}

	public void OnSelectRush_Red()
	{
		OnSelectRush(LevelRushType.RedRush);
	}

	public void OnSelectRush_Yellow()
	{
		OnSelectRush(LevelRushType.YellowRush);
	}

	public void OnSelectRush_Violet()
	{
		OnSelectRush(LevelRushType.VioletRush);
	}

	public void OnSelectRush_White()
	{
		OnSelectRush(LevelRushType.WhiteRush);
	}

	public void OnSelectRush_Mikey()
	{
		OnSelectRush(LevelRushType.MikeyRush);
	}

	/// <summary>
	/// Reverses OnSelectRush. The chosen type is stored in _lastSelectedRushType before being
	/// cleared, so FindButtonToHighlight can refocus that face.
	/// </summary>
	public void OnNavBack()
	{
		m_heavenMode = true;
		heavenToggle.SetIsOnWithoutNotify(true);
		hellToggle.SetIsOnWithoutNotify(false);
		heavenToggle.interactable = false;
		hellToggle.interactable = false;
		startRushButton.interactable = false;
		buttonGroup.blocksRaycasts = true;
		_lastSelectedRushType = m_levelRushType;
		m_levelRushType = LevelRush.LevelRushType.None;

        System.Action<string> allMyLevelRushesAreBack = OnReadyForSelection;
        // Length - 1 is 4, the MikeyRush entry. Only that face's EaseIn passes
        // OnReadyForSelection; the others pass null.
        int heavenId = m_levelRushImages.Length - 1;
		TryDeselectSelectedElement();

        for (int i = 0; i < m_levelRushImages.Length; ++i)
		{
			// Every button is reactivated here. InitLevelRushImages then deactivates the buttons
			// of locked rushes again and reloads the unlocked ones.
			m_levelRushImages[i].button.gameObject.SetActive(true);
			m_levelRushImages[i].SetSelected(false);
			m_levelRushImages[i].EaseIn(i == heavenId ? allMyLevelRushesAreBack : null);
		}

		InitLevelRushImages();
		FindButtonToHighlight(_lastSelectedRushType);
		MainMenu.Instance().SetBackButtonState(MainMenu.State.Title);
		leaderboardsTransform.gameObject.SetActive(false);
		infoHolder.gameObject.SetActive(false);

        //Return backAccessor to automatic mode 
        BackButtonAccessor.Instance.ReturnToAutomaticNavigation();
	}

	public void OnHardModeToggle(bool val)
	{
		// The mode comes from heavenToggle.isOn rather than val, so the result is the same
		// whichever toggle raised the event. Focus moves to the start button before the visibility
		// check, but the leaderboard and texts refresh only while the screen is visible.
		m_heavenMode = heavenToggle.isOn;
		TryDeselectSelectedElement();
		EventSystem.current.SetSelectedGameObject(startRushButton.gameObject);

		if (!GetIsVisible())
			return;
		leaderboardsRef.SetModeLevelRush(m_levelRushType, heavenToggle.isOn);

		SetInfoText();

	}

	public void OnShuffleLevelsToggle(bool val)
	{
		// Reads the toggle itself rather than val.
		m_shuffleLevels = shuffleToggle.isOn;
	}

	/// <summary>
	/// Stops music, clears previous stats and passes the chosen type, mode and shuffle flag to
	/// SetLevelRush, then plays the current mission. These are LevelRush methods reached through
	/// the static import.
	/// </summary>
	public void StartLevelRush()
	{
		Singleton<Audio>.Instance.StopMusic();
		ClearLevelRushStats();
		SetLevelRush(m_levelRushType, m_heavenMode, m_shuffleLevels);
		PlayCurrentLevelRushMission();
	}
}
