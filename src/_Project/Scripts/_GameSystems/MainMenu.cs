// The game's menu state machine: holds every menu screen, shows the screen of the current state and
// hides the others, keeps the back navigation, and runs dialogue, locations and showcases.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public enum State
    {
        None,
        None_NoPause,
        OffScreen,
        BlackScreen,
        Title,
        TitleCard,
        Campaign,
        Mission,
        Level,
        LevelSidequest,
        Inventory,
        Store,
        StoreSidequest,
        Staging,
        DEPLOY,
        Loading,
        Pause,
        Options,
        OptionsRebind,
        Results,
        Dialogue,
        Credits,
        OutroCard,
        Location,
        Map,
        LocationMapTransition,
        TimePassage,
        GlobalNeonScore,
        LevelRush,
        LevelRushComplete,
        LevelRushCompleteFailed,
        Miracle
    }

    /// <summary>
    /// Set by Awake or found lazily by Instance(). It is cleared on destroy only if it still points
    /// at this object.
    /// </summary>
    public static MainMenu _instance;

    public GameObject _backButton;
    public Image _menuIcon;
    public MenuScreenPopup _popup;
    public MenuResourcesDisplay _resourcesDisplay;
    public TorvaBexLocalizedText countdownText_Localized;
    public Color ColorObjectiveMarker = new Color(1f, 0.8f, 0.2f, 1f);

    public MenuScreen _screenBlack;
    public MenuScreenTitle _screenTitle;
    public MenuScreenTitleCard _screenTitleCard;
    public MenuScreenCampaigns _screenCampaigns;
    public MenuScreenMission _screenMission;
    public MenuScreenLevel _screenLevel;
    public MenuScreenInventory _screenInventory;
    public MenuPanelInventoryItem _screenInspector;
    public MenuScreenItemShowcase _screenItemShowcase;
    public MenuScreenStaging _screenStaging;
    public MenuScreenLoading _screenLoading;
    public MenuScreenPause _screenPause;
    public OptionsMenuTabManager _screenOptions;
    public MenuScreenOptionsRebind _screenOptionsRebind;
    public MenuScreen _screenResults;
    public MenuScreenDialogue _screenDialogue;
    public MenuScreenCredits _screenCredits;
    public MenuScreenOutroCard _screenOutroCard;
    public MenuScreenLocation _screenLocation;
    public MenuScreenMap _screenMap;
    public MenuScreenTransition _screenTransition;
    public MenuScreenTimePassage _screenTimePassage;
    public MenuScreenGlobalNeonScore _screenGlobalNeonScore;
    public MenuScreenLevelRush _screenLevelRush;
    public MenuScreenLevelRushComplete _screenLevelRushComplete;
    public MenuScreenMiracle _screenMiracle;
    public MenuCharacterRelationship _screenRelationship;

    public MenuScreen CurrentActiveMenuScreen;
    /// <summary>
    /// A one-shot flag. Update consumes it on the next Start press in the level states instead of
    /// playing a level.
    /// </summary>
    public bool IgnoreNextStartInput;

    private State _currentState = State.None;
    /// <summary>
    /// Holds the requested state for the duration of SetState. Once SetState returns, it equals
    /// _currentState.
    /// </summary>
    private State _nextState = State.None;
    /// <summary>
    /// Changes only when the state actually changes, so re-showing the same state keeps the one
    /// before it.
    /// </summary>
    private State _lastState = State.None;
    /// <summary>
    /// Recorded when a conversation starts from outside Dialogue. OnDialogueEnd returns to it.
    /// </summary>
    private State _stateBeforeDialogue = State.None;
    private State _backButtonState = State.None;
    /// <summary>
    /// Remembers whether Mission was entered from Location or from Campaign. This lets backing out
    /// of Level still reach the right screen.
    /// </summary>
    private State _missionBackState = State.Campaign;
    /// <summary>
    /// While false, the back button is hidden and OnPressBackButton does nothing.
    /// </summary>
    private bool _hasBackButtonState;
    private LocationData _currentLocation;
    private string _lastMissionID;
    private bool _lastPlayFromArchive;
    private bool _showingRelationshipStatus;

    /// <summary>
    /// Falls back to a scene search when Awake has not run yet, or after the instance was cleared.
    /// </summary>
    public static MainMenu Instance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<MainMenu>();
        }
        return _instance;
    }

    private void Awake()
    {
        // Always overwrites the instance. DontDestroyOnLoad keeps the menu alive across scene
        // loads.
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public State GetCurrentState()
    {
        return _currentState;
    }

    public State GetNextState()
    {
        return _nextState;
    }

    public State GetLastMenuState()
    {
        return _lastState;
    }

    /// <summary>
    /// Several states share one screen: Level and LevelSidequest, the three inventory states, and
    /// both LevelRushComplete states. None, None_NoPause, OffScreen and DEPLOY map to null, so
    /// entering them only hides screens.
    /// </summary>
    private MenuScreen GetScreen(State state)
    {
        switch (state)
        {
            case State.BlackScreen: return _screenBlack;
            case State.Title: return _screenTitle;
            case State.TitleCard: return _screenTitleCard;
            case State.Campaign: return _screenCampaigns;
            case State.Mission: return _screenMission;
            case State.Level:
            case State.LevelSidequest: return _screenLevel;
            case State.Inventory:
            case State.Store:
            case State.StoreSidequest: return _screenInventory;
            case State.Staging: return _screenStaging;
            case State.Loading: return _screenLoading;
            case State.Pause: return _screenPause;
            case State.Options: return _screenOptions;
            case State.OptionsRebind: return _screenOptionsRebind;
            case State.Results: return _screenResults;
            case State.Dialogue: return _screenDialogue;
            case State.Credits: return _screenCredits;
            case State.OutroCard: return _screenOutroCard;
            case State.Location: return _screenLocation;
            case State.Map: return _screenMap;
            case State.LocationMapTransition: return _screenTransition;
            case State.TimePassage: return _screenTimePassage;
            case State.GlobalNeonScore: return _screenGlobalNeonScore;
            case State.LevelRush: return _screenLevelRush;
            case State.LevelRushComplete:
            case State.LevelRushCompleteFailed: return _screenLevelRushComplete;
            case State.Miracle: return _screenMiracle;
            default: return null;
        }
    }

    /// <summary>
    /// Skips unassigned screens. A screen shared by several states is yielded once per state, which
    /// SetState de-duplicates.
    /// </summary>
    private IEnumerable<MenuScreen> GetStateScreens()
    {
        foreach (State state in (State[])Enum.GetValues(typeof(State)))
        {
            MenuScreen screen = GetScreen(state);
            if (screen != null)
            {
                yield return screen;
            }
        }
    }

    private static bool IsGameplayState(State state)
    {
        // These are the states in which the level plays with no menu screen of its own.
        return state == State.None || state == State.None_NoPause || state == State.OffScreen;
    }

    private static bool IsInventoryState(State state)
    {
        return state == State.Inventory || state == State.Store || state == State.StoreSidequest;
    }

    // instant: no animation; force: show the screen again even if the state is unchanged;
    // hidePrevious: hide the screens of other states; pauseGame: pause the level behind menus.
    public void SetState(State newState, bool instant = false, bool force = false, bool hidePrevious = true, bool pauseGame = true, bool fromRestart = false, bool fromArchive = false)
    {
        // A restart is always instant.
        instant |= fromRestart;
        // Set first, while _currentState still holds the old state until near the end of the call.
        _nextState = newState;
        MenuScreen target = GetScreen(newState);
        bool changed = newState != _currentState;

        if (hidePrevious && changed && _showingRelationshipStatus)
        {
            // When leaving for another state, the relationship status closes without animation.
            HideRelationshipStatus(false);
        }
        if (hidePrevious)
        {
            HashSet<MenuScreen> hidden = new HashSet<MenuScreen>();
            foreach (MenuScreen screen in GetStateScreens())
            {
                // The target is excluded, so a shared screen stays up (for example, Store to
                // Inventory). The HashSet makes each shared screen be checked once.
                if (screen != target && hidden.Add(screen) && screen.GetIsVisible())
                {
                    screen.SetVisible(false, !instant);
                }
            }
            // The inspector panel belongs only to inventory states. Elsewhere it is hidden at
            // once, without animation.
            if (!IsInventoryState(newState) && _screenInspector != null && _screenInspector.GetIsVisible())
            {
                _screenInspector.SetVisible(false, false);
            }
        }

        // Returning from OptionsRebind leaves LastScreen alone. So Pause, then Options, then
        // OptionsRebind, then Options still backs out to Pause.
        if (newState == State.Options && _screenOptions != null && _currentState != State.OptionsRebind)
        {
            _screenOptions.LastScreen = _currentState;
        }
        // The campaign list is rebuilt from game data each time Campaign is entered.
        if (newState == State.Campaign && _screenCampaigns != null)
        {
            _screenCampaigns.ResetButtons();
            _screenCampaigns.Setup(Singleton<Game>.Instance.GetGameData().campaigns.ToArray());
        }
        if (newState == State.Location && _screenLocation != null)
        {
            _screenLocation.RefreshLocation();
        }
        if (newState == State.LevelRushCompleteFailed && _screenLevelRushComplete != null)
        {
            _screenLevelRushComplete.Failed();
        }
        if (IsGameplayState(newState))
        {
            // Captured on entering gameplay. GoToLastLevelSelected reads it later.
            _lastPlayFromArchive = fromArchive || Singleton<Game>.Instance.IsLevelPlayedFromArchive();
        }

        // The screen is shown when the state changes, when forced, or when it is currently hidden.
        // So repeating a visible state does not replay its show animation.
        if (target != null && (changed || force || !target.GetIsVisible()))
        {
            target.gameObject.SetActive(true);
            target.SetVisible(true, !instant);
        }
        if (IsInventoryState(newState) && _screenInspector != null && !_screenInspector.GetIsVisible())
        {
            _screenInspector.SetVisible(true, !instant);
        }

        // Updated before SetDefaultBackButtonState, which reads _lastState as the state just left.
        if (changed)
        {
            _lastState = _currentState;
        }
        _currentState = newState;
        SetDefaultBackButtonState(newState);

        if (pauseGame)
        {
            // Every menu state pauses, except Loading, BlackScreen and Dialogue. Gameplay states
            // unpause. With pauseGame false, the pause is left as it was.
            PauseGameNoStateChange(!IsGameplayState(newState) && newState != State.Loading && newState != State.BlackScreen && newState != State.Dialogue);
        }
    }

    /// <summary>
    /// Chooses the back target for the state just entered. Any state not listed hides the back
    /// button and disables back.
    /// </summary>
    private void SetDefaultBackButtonState(State state)
    {
        switch (state)
        {
            case State.Campaign:
            case State.Credits:
            case State.LevelRush:
                SetBackButtonState(State.Title);
                break;
            case State.Mission:
                // Coming back from a level keeps the stored target. So Location, then Mission,
                // then Level, then Mission still backs out to Location. Any other entry backs out
                // to Campaign.
                if (_lastState != State.Level && _lastState != State.LevelSidequest)
                {
                    _missionBackState = _lastState == State.Location ? State.Location : State.Campaign;
                }
                SetBackButtonState(_missionBackState);
                break;
            case State.Level:
            case State.LevelSidequest:
                SetBackButtonState(State.Mission);
                break;
            case State.Inventory:
                // Inventory backs out to Staging only if it was entered from Staging. Otherwise it
                // backs out to Location.
                SetBackButtonState(_lastState == State.Staging ? State.Staging : State.Location);
                break;
            case State.Store:
            case State.StoreSidequest:
            case State.GlobalNeonScore:
                SetBackButtonState(State.Location);
                break;
            case State.Location:
                SetBackButtonState(State.Map);
                break;
            case State.Options:
                SetBackButtonState(_screenOptions != null ? _screenOptions.LastScreen : State.Title);
                break;
            case State.OptionsRebind:
                SetBackButtonState(State.Options);
                break;
            case State.Pause:
                // Going back from Pause to None resumes play, because SetState unpauses gameplay
                // states.
                SetBackButtonState(State.None);
                break;
            case State.LevelRushComplete:
            case State.LevelRushCompleteFailed:
                SetBackButtonState(State.LevelRush);
                break;
            default:
                _hasBackButtonState = false;
                if (_backButton != null)
                {
                    _backButton.SetActive(false);
                }
                break;
        }
    }

    /// <summary>
    /// Callers may use this after SetState to replace the default back target, as SelectCampaign
    /// does.
    /// </summary>
    public void SetBackButtonState(State backState)
    {
        _backButtonState = backState;
        _hasBackButtonState = true;
        if (_backButton != null)
        {
            _backButton.SetActive(true);
        }
    }

    /// <summary>
    /// Checks cases in order and takes the first that applies. An open relationship status is
    /// closed on its own, leaving the state unchanged.
    /// </summary>
    public void OnPressBackButton()
    {
        if (!_hasBackButtonState)
        {
            return;
        }
        if (_showingRelationshipStatus)
        {
            HideRelationshipStatus(true);
        }
        else if (_currentState == State.LevelRush && _backButtonState == State.LevelRush)
        {
            _screenLevelRush.OnNavBack();
        }
        else if (_currentState == State.LevelRushComplete || _currentState == State.LevelRushCompleteFailed)
        {
            _screenLevelRushComplete.OnBackButtonPressed();
        }
        else if (_currentState == State.Options && _screenOptions.GetIsDirty())
        {
            // Copied into a local, so both popup actions use the back target as it was when back
            // was pressed.
            State back = _backButtonState;
            // The first action applies the option changes and the second refreshes the panels.
            // Both then leave for the captured state.
            _popup.SetPopup("Interface/INTERFACE_POPUP_003", () =>
            {
                _screenOptions.OnApplyChanges();
                SetState(back);
            }, () =>
            {
                _screenOptions.RefreshPanels();
                SetState(back);
            });
        }
        else if (_currentState == State.Location && _backButtonState == State.Map)
        {
            // Uses GoToMap rather than a plain state change, so the location is cleared and the
            // transition plays.
            GoToMap();
        }
        else
        {
            if (_currentState == State.OptionsRebind)
            {
                // Rebind changes are applied before leaving the rebind screen.
                _screenOptionsRebind.ApplyChanges();
            }
            SetState(_backButtonState);
        }
    }

    /// <summary>
    /// Time and audio are touched only when RM.time exists. The cursor is always set: locked while
    /// unpaused, free while paused.
    /// </summary>
    public void PauseGameNoStateChange(bool pause = true)
    {
        if (RM.time != null)
        {
            RM.time.SetPause(pause);
            Singleton<AudioMixController>.Instance.TransitionToSnapshot(pause ? AudioMixController.Snapshot.Pause : AudioMixController.Snapshot.Default,
                pause ? AudioMixController.SNAPSHOT_TRANSITION_PAUSE_IN : AudioMixController.SNAPSHOT_TRANSITION_PAUSE_OUT);
        }
        Singleton<Game>.Instance.SetCursorLock(!pause);
    }

    private void Update()
    {
        GameInput input = Singleton<GameInput>.Instance;
        // Only None can be paused from here, not None_NoPause or OffScreen. The Game input type
        // lets the console block this. Each frame handles at most one of these inputs, since every
        // branch returns.
        if (_currentState == State.None && RM.GetAcceptInput() && input.GetButtonDown(GameInput.GameActions.Pause, GameInput.InputType.Game))
        {
            SetState(State.Pause);
            return;
        }
        if (_currentState == State.Pause && input.GetButtonDown(GameInput.GameActions.Pause, GameInput.InputType.Menu))
        {
            // Unpausing is instant and forced.
            SetState(State.None, true, true);
            return;
        }
        bool popupActive = _popup != null && _popup.GetIsPopupActive();
        // An open popup takes Cancel first, so back is not triggered beneath it.
        if (popupActive && input.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu))
        {
            _popup.OnGamepadCancel();
            return;
        }
        if (_hasBackButtonState && !popupActive && !GetIsPlayingDialogue() && input.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu))
        {
            OnPressBackButton();
            return;
        }
        // Start on a level screen plays the inspector's sidequest. IgnoreNextStartInput swallows
        // exactly one such press.
        if ((_currentState == State.Level || _currentState == State.LevelSidequest) && !popupActive && input.GetButtonDown(GameInput.GameActions.Start, GameInput.InputType.Menu))
        {
            if (IgnoreNextStartInput)
            {
                IgnoreNextStartInput = false;
            }
            else if (_screenInspector != null && _screenInspector.GetSidequest() != null)
            {
                SelectLevel(_screenInspector.GetSidequest().levelID, true);
            }
        }
    }

    public void SetMenuIcon(Sprite icon)
    {
        if (_menuIcon != null)
        {
            _menuIcon.sprite = icon;
            // A null sprite hides the icon.
            _menuIcon.enabled = icon != null;
        }
    }

    public void SelectCampaign(string campaignID, bool fromHub = false)
    {
        CampaignData campaign = Singleton<Game>.Instance.GetGameData().GetCampaign(campaignID);
        if (campaign == null)
        {
            return;
        }
        _screenMission.ResetButtons();
        _screenMission.Setup(campaign);
        SetState(State.Mission);
        // Coming from the hub keeps the default Mission back target. Otherwise, back is forced to
        // Campaign.
        if (!fromHub)
        {
            SetBackButtonState(State.Campaign);
        }
    }

    public void SelectMission(string missionID, bool animate = true, bool isSidequest = false)
    {
        MissionData mission = Singleton<Game>.Instance.GetGameData().GetMission(missionID);
        if (mission == null)
        {
            return;
        }
        // Kept for GoToLastLevelSelected.
        _lastMissionID = missionID;
        _screenLevel.ResetButtons();
        // shown before its buttons are set up: showing a screen makes all its selectables interactable, and the locks come after
        SetState(isSidequest ? State.LevelSidequest : State.Level, !animate);
        _screenLevel.Setup(mission.levels.ToArray());
    }

    public void SelectLevel(string levelID, bool playLevel = true)
    {
        GameData gameData = Singleton<Game>.Instance.GetGameData();
        LevelData level = gameData.GetLevelData(levelID);
        if (level == null)
        {
            return;
        }
        if (playLevel)
        {
            Singleton<Game>.Instance.PlayLevel(level, !gameData.IsLevelPartOfInProgressMission(level));
        }
        else
        {
            // With playLevel false, the level is only shown in the inspector.
            _screenInspector.SetLevel(null, level, false);
        }
    }

    public void GoToLastLevelSelected()
    {
        // After an archive play with a known mission, this reopens that mission's level list
        // without animation. Otherwise it goes to Title, instantly and forced.
        if (_lastPlayFromArchive && !string.IsNullOrEmpty(_lastMissionID))
        {
            SelectMission(_lastMissionID, false);
        }
        else
        {
            SetState(State.Title, true, true);
        }
    }

    public void OnPressButtonNextLevel()
    {
        Game game = Singleton<Game>.Instance;
        // The next archive level is played only when the current level came from the archive and
        // the next one is unlocked.
        if (game.IsLevelPlayedFromArchive() && game.GetIsNextArchiveLevelUnlocked())
        {
            game.PlayNextArchiveLevel();
        }
        else
        {
            game.PlayCurrentLevel(false);
        }
    }

    public void OnPressButtonResetLevel()
    {
        Game game = Singleton<Game>.Instance;
        if (game.GetCurrentLevel() != null)
        {
            game.PlayLevel(game.GetCurrentLevel(), game.IsLevelPlayedFromArchive(), true);
        }
    }

    public void ReturnToHub()
    {
        Game game = Singleton<Game>.Instance;
        // Plays the first Hub-type level in list order. If there is none, it goes to the map
        // instead.
        foreach (string levelID in game.GetGameData().GetLevelDataIDsList(true))
        {
            LevelData level = game.GetGameData().GetLevelData(levelID);
            if (level != null && level.type == LevelData.LevelType.Hub)
            {
                game.PlayLevel(level.levelID, false);
                return;
            }
        }
        GoToMap();
    }

    public void GoToCredits()
    {
        SetState(State.Credits);
    }

    public LocationData GetCurrentLocation()
    {
        return _currentLocation;
    }

    public void EnterLocation(LocationData location, bool animate = true, bool forceReload = false)
    {
        if (location == null)
        {
            return;
        }
        _currentLocation = location;
        // In-game backgrounds get their setup coroutine started on the Game object.
        if (location.IsIngameBG())
        {
            Game game = Singleton<Game>.Instance;
            game.StartCoroutine(game.LocationSetupRoutine(location, null, forceReload));
        }
        _screenLocation.SetLocation(location, true);
        // Animated entry goes through LocationMapTransition, and unanimated entry goes straight to
        // Location. Both are forced.
        SetState(animate ? State.LocationMapTransition : State.Location, !animate, true);
    }

    public void ClearLocation()
    {
        if (_currentLocation != null && _screenTransition != null)
        {
            // The transition is told which location is being left, but only if there was one.
            _screenTransition.SetExitLocation(_currentLocation);
        }
        _currentLocation = null;
    }

    public void GoToMap()
    {
        ClearLocation();
        // Forced, so the transition screen is shown even when already in that state.
        SetState(State.LocationMapTransition, false, true);
    }

    public bool GetIsPlayingDialogue()
    {
        return _screenDialogue != null && _screenDialogue.GetIsPlaying();
    }

    public bool PlayDialogue(string conversationID, Action onComplete)
    {
        if (_screenDialogue == null)
        {
            return false;
        }
        bool wasPlaying = GetIsPlayingDialogue();
        // Returns false if the dialogue screen refuses the conversation. A null onComplete falls
        // back to OnDialogueEnd.
        if (!_screenDialogue.PlayDialogue(conversationID, onComplete ?? OnDialogueEnd))
        {
            return false;
        }
        // Recorded only when a conversation starts fresh, so chained conversations still return to
        // the screen they began on.
        if (!wasPlaying && _currentState != State.Dialogue)
        {
            _stateBeforeDialogue = _currentState;
            if (_currentState == State.Location)
            {
                _screenLocation.OnConversationStart();
            }
        }
        // Location and Results stay visible beneath the dialogue. Every other screen is hidden.
        SetState(State.Dialogue, false, false, _stateBeforeDialogue != State.Location && _stateBeforeDialogue != State.Results);
        return true;
    }

    public void OnDialogueEnd()
    {
        // A call made outside Dialogue does nothing.
        if (_currentState != State.Dialogue)
        {
            return;
        }
        _screenDialogue.SetVisible(false, false);
        if (_stateBeforeDialogue == State.Location)
        {
            _screenLocation.OnConversationEnd();
        }
        if (_stateBeforeDialogue == State.Results)
        {
            // the results stayed up beneath their dialogue: back to them without playing their sequence again
            _currentState = State.Results;
            PauseGameNoStateChange(true);
            return;
        }
        // The earlier screen is shown again instantly and forced, since the dialogue may have
        // hidden it.
        SetState(_stateBeforeDialogue, true, true);
    }

    public void OnCompleteSidequest(LevelData level)
    {
        // Marked as done before any conversation plays, even when the level has none.
        GameDataManager.GetLevelStats(level.levelID).SetHasCompletedConversationAfter(true);
        if (!string.IsNullOrEmpty(level.conversationAfterLevel))
        {
            RM.time.SetTargetTimescale(1f, true); // the results stopped the clock; the conversation runs on it, as the results' own does
            PlayDialogue(level.conversationAfterLevel, OnDialogueEnd);
        }
    }

    public void OnShowRelationshipStatus(ActorData actor = null, bool animate = true)
    {
        if (_screenRelationship == null)
        {
            return;
        }
        // Activated before setup and before the show coroutine starts on this object. The flag
        // lets back or the next state change close it.
        _screenRelationship.gameObject.SetActive(true);
        _screenRelationship.SetupRelationshipStatus(actor);
        StartCoroutine(_screenRelationship.SetRelationshipVisible(true, animate, MenuCharacterRelationship.ScreenMode.Status));
        _showingRelationshipStatus = true;
    }

    // Closes the relationship status screen, leaving the screen it was opened over.
    private void HideRelationshipStatus(bool animate)
    {
        // Cleared first, so back presses fall through to the normal cases while the hide animation
        // runs.
        _showingRelationshipStatus = false;
        StartCoroutine(_screenRelationship.SetRelationshipVisible(false, animate, MenuCharacterRelationship.ScreenMode.Status));
    }

    public void SetItemShowcaseCard(PlayerCardData card, Action onComplete)
    {
        // A card showcase always pauses the game.
        ShowItemShowcase(true);
        _screenItemShowcase.ShowcaseCard(card, onComplete);
    }

    public void SetItemShowcaseData(ItemData item, Action onComplete, bool pauseGame)
    {
        ShowItemShowcase(pauseGame);
        _screenItemShowcase.ShowcaseItem(item, onComplete);
    }

    private void ShowItemShowcase(bool pauseGame)
    {
        _screenItemShowcase.gameObject.SetActive(true);
        _screenItemShowcase.SetVisible(true, true);
        if (pauseGame)
        {
            PauseGameNoStateChange(true);
        }
    }

    public void StopItemShowcase()
    {
        _screenItemShowcase.SetVisible(false, false);
        // Unpauses only in gameplay states, so a showcase shown over a menu leaves that menu
        // paused.
        if (IsGameplayState(_currentState))
        {
            PauseGameNoStateChange(false);
        }
    }
}
