/*
 * Drives the staging screen shown before a level starts. When it becomes visible, it fills in the
 * title, the start prompt and the localized texts. It then picks one of two layouts: a level rush
 * layout with a counter and a three second auto-start countdown, or the normal layout with
 * leaderboards and, depending on level stats, a complete-mission or next-level button. While
 * visible, Update manages menu selection by input device and releases the game from waiting on
 * staging when Start is released. Completing a mission loads the dialogue scene, plays the
 * after-level conversation, records mission progress and then loads the mission complete scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AiryUIAnimations;
/// <summary>
/// Screen shown before the game starts,
/// Allow player to either start the game, or select an initial insight.
/// </summary>
public class MenuScreenStaging : MenuScreen, TorvaBexLocalizedTextObject_Interface
{
    public TextMeshProUGUI startingTimerText;
    public LeaderboardsAndLevelInfo _leaderboardsAndLevelInfoRef;

    public UITipsWindow tipsWindow;
    public TextMeshProUGUI levelTitleText;
    public TorvaBexLocalizedText levelTitleText_Localized;
    public TextMeshProUGUI levelEnvironmentText;
    public TorvaBexLocalizedText backHint;
    public TextMeshProUGUI levelRushText;
    public GameObject levelRushDisplayHolder;
    public MenuButtonHolder nextLevelButton;
    public MenuButtonHolder completeMissionButton;
    public TorvaBexLocalizedText startButton_Localized;
    public UnityEngine.UI.Toggle insightInitialSelection;
    /// <summary>
    /// Start is acted on when the button is released, checked in Update with GetButtonUp.
    /// </summary>
    const GameInput.GameActions StartInputAction = GameInput.GameActions.Start;

    /// <summary>
    /// Below zero means the base font id of levelEnvironmentText has not been looked up yet.
    /// Localize and ChangeFont fill it on first use, and ChangeFont uses it to fetch the
    /// replacement font.
    /// </summary>
    private int m_fontIndex = -1;

    public void Awake()
    {
        // Registers this object with the localized text manager, which holds the objects that
        // implement Localize and ChangeFont.
        TorvaBexLocalizedTextLord.GetInstance().AddText(this);
    }

    public void Localize()
    {
        if (m_fontIndex < 0)
        {
            m_fontIndex = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetBaseId(levelEnvironmentText.font);
        }
        // The environment line is only written when a level is loaded. Otherwise it keeps its
        // previous text.
        if (Game.Instance.GetCurrentLevel()!= null)
        {
            levelEnvironmentText.text = "" + LocalizationManager.GetTranslation("Interface/STAGING_DISTRICT") + " " + LocalizationManager.GetTranslation(Game.Instance.GetCurrentLevel().GetLevelEnvironmentDisplayName());
        }
        // The key glyph is sized to the hint's rounded font size, so a font size of 36.4 requests
        // a glyph for 36.
        backHint.textMeshProUGUI.text = GameInput.Instance.GetKey(GameInput.GameActions.Pause, Mathf.RoundToInt(backHint.textMeshProUGUI.fontSize)) + " " + LocalizationManager.GetTranslation("Interface/INTERFACE_PAUSE_04");

        if (LocalizationManager.CurrentLanguage == "Japanese")
        {
            // For Japanese, every 120% size tag in the hint is reduced to 85%.
            backHint.textMeshProUGUI.text = backHint.textMeshProUGUI.text.Replace("<size=120%>", "<size=85%>");
        }
        // Runs after the texts are set, so the fonts match the current language.
        ChangeFont();
    }
    public void OnPressButtonNextLevel()
    {
        MainMenu.Instance().OnPressButtonNextLevel();
    }
    public void ChangeFont()
    {
        if (m_fontIndex < 0)
        {
            m_fontIndex = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetBaseId(levelEnvironmentText.font);
        }
        if (Game.Instance.GetCurrentLevel() != null)
        {
            levelEnvironmentText.font = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetReplacement_TMP_FONT(m_fontIndex);
        }
        backHint.ChangeToLocalizedFont();
    }
    public void SetKey(string key)
    {
        
    }

    /// <summary>
    /// Level rush countdown length in seconds. OnSetVisible resets timerCurrent to this value each
    /// time the screen is shown.
    /// </summary>
    float timerMax = 3.0f;
    float timerCurrent;

    public override void OnSetVisible(bool animate)
    {
        // The current level is used here without a null check, so a level must be loaded before
        // this screen is shown.
        levelTitleText_Localized.SetKey(Game.Instance.GetCurrentLevel().GetLevelDisplayName());

        string buttonIcon = GameInput.Instance.GetKey(GameInput.GameActions.Start, startButton_Localized.GetFontSize());
        // Replaces the "[{0}]" placeholder in the jump prompt with the Start button icon. The flag
        // passed is true when the icon string contains "Interface".
        startButton_Localized.SetKey("Interface/STAGING_JUMP", new TorvaBexReplacementPair("[{0}]", buttonIcon, buttonIcon.Contains("Interface")));
        Localize();
        // Both flags are decided first and only applied after base.OnSetVisible has run.
        bool showCompleteMissionOption = false;
        bool showNextLevelPlayedQuicklyOption = false;
        if (LevelRush.IsLevelRush())
        {
            int countLevelsInLevelRush = LevelRush.GetNumLevelsInRush(LevelRush.GetCurrentLevelRushType());
            // The rush index is zero based, so one is added for display.
            int currentLevelIndex = LevelRush.GetCurrentLevelRushLevelIndex() + 1;
            levelRushDisplayHolder.SetActive(true);
            // With more than nine levels, single-digit positions get a leading zero. Level 3 of 12
            // shows "#03/12", while level 3 of 8 shows "#3/8".
            if (countLevelsInLevelRush>9)
            {
                levelRushText.text = "#" + (currentLevelIndex <= 9? "0" + currentLevelIndex: currentLevelIndex.ToString()) + "/" + countLevelsInLevelRush;
            }
            else
            {
                levelRushText.text = "#" + currentLevelIndex + "/" + countLevelsInLevelRush;
            }
            // Level rush hides the leaderboards, every loadable button, and the next-level and
            // complete-mission buttons.
            _leaderboardsAndLevelInfoRef.gameObject.SetActive(false);
            for (int i = 0; i < buttonsToLoad.Count; i++)
            {
                buttonsToLoad[i].gameObject.SetActive(false);
            }
            nextLevelButton.UnloadButton();
            nextLevelButton.gameObject.SetActive(false);
            completeMissionButton.gameObject.SetActive(false);

        }
        else
        {
            levelRushDisplayHolder.SetActive(false);
            _leaderboardsAndLevelInfoRef.gameObject.SetActive(true);
            for (int i = 0; i < buttonsToLoad.Count; i++)
            {
                buttonsToLoad[i].gameObject.SetActive(true);
            }
            _leaderboardsAndLevelInfoRef.SetLevel(Game.Instance.GetCurrentLevel(),false);

            GameData gameData = Game.Instance.GetGameData();
            LevelStats levelStats = gameData.GetLevelStats(Game.Instance.GetCurrentLevel().levelID);

            bool showingLeaderboards = false;
            LevelData currentLevel = Game.Instance.GetCurrentLevel();
            LevelInformation levelInformation = gameData.GetLevelInformation(currentLevel);
            // The level's own after-level conversation is the default. The first mission dialogue
            // entry with the same level index that does not play before the level replaces it.
            string afterLevelDialogueString = currentLevel.conversationAfterLevel;
            if (levelInformation != null)
            {
                MissionData missionData = gameData.GetMission(levelInformation.missionID);
                for (int i = 0; i < missionData.missionDialogues.Count; i++)
                {
                    if (missionData.missionDialogues[i].levelIndex == levelInformation.levelIndex && !missionData.missionDialogues[i].playBeforeLevel)
                    {
                        afterLevelDialogueString = missionData.missionDialogues[i].dialogueID;
                        break;
                    }
                }
            }
            var leaderboards = _leaderboardsAndLevelInfoRef.leaderboardsRef;
            Button globalButtonElement = leaderboards.globalButton;
            Button friendsButtonElement = leaderboards.friendsButton;

            // Complete mission is offered only on the last level of a mission, outside the
            // archive, when a conversation exists, the level is completed, and its after-level
            // conversation has not yet been marked done.
            if (!LevelRush.IsLevelRush()
                && !Game.Instance.IsLevelPlayedFromArchive()
                && afterLevelDialogueString != ""
                && levelInformation != null
                && levelInformation.order == LevelInformation.Order.LastLevel
                && levelStats.GetCompleted()
                && !levelStats.HasCompletedConversationAfter())
            {
                showCompleteMissionOption = true;
              
                showingLeaderboards = true;
                // The complete-mission button takes focus, and pressing up from either leaderboard
                // button leads to it.
                _firstNavElement = completeMissionButton.ButtonRef.gameObject;

                // Navigation is a struct, so it is copied, edited and assigned back. Editing it in
                // place would change nothing on the buttons.
                var gNav = globalButtonElement.navigation;
                var fnav = friendsButtonElement.navigation;
                gNav.selectOnUp = completeMissionButton.ButtonRef;
                fnav.selectOnUp = completeMissionButton.ButtonRef;
                globalButtonElement.navigation = gNav;
                friendsButtonElement.navigation = fnav;
            }
            else
            {
                showCompleteMissionOption = false;
            }

            // Next level is offered only when complete mission is not, for a completed level
            // outside the archive that is not the final level and whose id is not "TUT_ORIGIN".
            if (!showingLeaderboards
                && levelStats.GetCompleted()
                && !Game.Instance.IsLevelPlayedFromArchive()
                && !currentLevel.isFinalLevel
                && currentLevel.levelID != "TUT_ORIGIN"
                )
            {
                showNextLevelPlayedQuicklyOption = true;
                _firstNavElement = nextLevelButton.ButtonRef.gameObject;
            }
            else
            {
                showNextLevelPlayedQuicklyOption = false;
            }
        }
        // Resets the countdown so the text shows "3" on entry.
        timerCurrent = timerMax;
        startingTimerText.text = FormatCountdown();

        // An interactable insight toggle overrides any focus chosen above.
        if (insightInitialSelection.interactable)
        {
            _firstNavElement = insightInitialSelection.gameObject;
        }

        // _firstNavElement is not cleared here. When nothing above sets it, the value from an
        // earlier showing is kept.
        if (_firstNavElement != null)
        {
            // Inactive objects are not selected.
            if (_firstNavElement.activeSelf)
                EventSystem.current.SetSelectedGameObject(_firstNavElement);
        }
        base.OnSetVisible(animate);

        // Each button is activated before LoadButton and unloaded before deactivation.
        if (showCompleteMissionOption)
        {
            completeMissionButton.gameObject.SetActive(true);
            completeMissionButton.LoadButton();
        }
        else
        {
            completeMissionButton.UnloadButton();
            completeMissionButton.gameObject.SetActive(false);
        }
        if (showNextLevelPlayedQuicklyOption)
        {
            nextLevelButton.gameObject.SetActive(true);
            nextLevelButton.LoadButton();
        }
        else
        {
            nextLevelButton.UnloadButton();
            nextLevelButton.gameObject.SetActive(false);
        }

        // When mouse or keyboard was last used, nothing is selected, so no button shows a
        // highlight. While the console is open the selection is left alone.
        if (GameInput.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse || GameInput.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Keyboard)
        {
            if (GameConsole.GetIsConsoleOpen())
            {
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

        }
    }

    /// <summary>
    /// Runs as a coroutine so the scene load can finish before the dialogue starts.
    /// </summary>
    public void CompleteMission()
    {
        StartCoroutine(CompleteMission_Co());
    }
    public IEnumerator CompleteMission_Co()
    {
        GameData gameData = Game.Instance.GetGameData();
        LevelData d = Game.Instance.GetCurrentLevel();
        LevelInformation currentLevelInfo = gameData.GetLevelInformation(d);
        string afterLevelDialogueString = d.conversationAfterLevel;
        // Same dialogue lookup as in OnSetVisible. The two copies must stay in step or the button
        // and the played conversation will disagree.
        if (currentLevelInfo != null)
        {
            MissionData missionData = gameData.GetMission(currentLevelInfo.missionID);

            for (int i = 0; i < missionData.missionDialogues.Count; i++)
            {
                if (missionData.missionDialogues[i].levelIndex == currentLevelInfo.levelIndex && !missionData.missionDialogues[i].playBeforeLevel)
                {
                    afterLevelDialogueString = missionData.missionDialogues[i].dialogueID;
                    break;
                }
            }
        }

        SceneManager.LoadScene("DialogueScene");
        // LoadScene finishes on the following frame, so waiting one frame lets PlayDialogue run in
        // the loaded dialogue scene.
        yield return 0;
        Debug.Log("This level has a conversation after you play: " + afterLevelDialogueString);
        // Restores input and normal time scale before the dialogue plays.
        RM.acceptInput = true;
        RM.time.SetTargetTimescale(1.0f, true);
     
        MainMenu.Instance().PlayDialogue(afterLevelDialogueString, OnEndingDialogueComplete);
       
    }
    /// <summary>
    /// Callback passed to PlayDialogue. It runs once the after-level conversation has ended.
    /// </summary>
    public void OnEndingDialogueComplete()
    {
        MainMenu.Instance().OnDialogueEnd();
     
        LevelData level = Game.Instance.GetCurrentLevel();
        // Marking the conversation complete makes the OnSetVisible check fail later, so the
        // complete-mission button is not offered again for this level.
        GameDataManager.GetLevelStats(level.levelID).SetHasCompletedConversationAfter(true);
        // This path is reached from the complete-mission button, which is only offered when level
        // information exists.
        LevelInformation infoLevel = Game.Instance.GetGameData().GetLevelInformation(level);

        GameDataManager.campaignStats[infoLevel.campaignID].SetFarthestMission(infoLevel.mission);
        GameDataManager.SetHubVariable("MISSION_IN_PROGRESS", 0);

        GameDataManager.missionStats[infoLevel.missionID].SetMissionInProgress(false);
        GameDataManager.missionStats[infoLevel.missionID].SetFarthestLevel(infoLevel.levelIndex);
        GameDataManager.missionStats[infoLevel.missionID].UnlockArchive();

        Audio.Instance.StopMusic();

        // The menu state is cleared before switching to the mission complete scene.
        MainMenu.Instance().SetState(MainMenu.State.None, true, true, false, false);
        SceneManager.LoadScene("MissionCompleteScene");

	}

    /// <summary>
    /// Ends the wait for staging. Holding FireCard clears the drifter's wait for jump release. A
    /// jump pressed this frame sets that wait instead. Otherwise the flag is left unchanged.
    /// </summary>
    public void OnPressButtonPlay()
    {
        Singleton<Game>.Instance.SetWaitForStaging(false);
        if (Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.FireCard))
        {
            RM.drifter.SetWaitForJumpRelease(false);
        }
        else if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu))
        {
            RM.drifter.SetWaitForJumpRelease(true);
        }
    }

    /// <summary>
    /// Everything here runs only while the screen is visible.
    /// </summary>
    void Update()
    {
        if (GetIsVisible())
        {
            if (GameInput.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse || GameInput.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Keyboard)
            {
                if (GameConsole.GetIsConsoleOpen())
                {
                    
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }

            }

            // With a controller or other non-mouse device, a lost selection is restored to the
            // first navigation element, but only while the insight toggle is interactable.
            if (insightInitialSelection.interactable && 
                GameInput.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Mouse && GameInput.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Keyboard && 
                EventSystem.current.currentSelectedGameObject == null)
            {
                EventSystem.current.SetSelectedGameObject(_firstNavElement);
            }
            if (Singleton<GameInput>.Instance.GetButtonUp(StartInputAction))
            {
                Singleton<Game>.Instance.SetWaitForStaging(false);
                // Unpauses without changing the menu state.
                MainMenu.Instance().PauseGameNoStateChange(false);
                if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu))
                {
                    RM.drifter.SetWaitForJumpRelease(true);
                }     
            }
            // Holding FireCard on this screen sets the mech controller's wait-to-stop-firing flag
            // at level start.
            if (Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.FireCard))
            {
                RM.mechController.LevelStartWaitToStopFiring=true;
            }

            // The countdown only runs during level rush.
            if (LevelRush.IsLevelRush())
            {
                UpdateTimer();
            }
        }
    }

    private void UpdateTimer()
    {
        // Uses unscaled time, so the countdown advances even when the time scale is zero.
        timerCurrent -= Time.unscaledDeltaTime;

        startingTimerText.text = FormatCountdown();
        // Once at or below zero, the timer is pinned to 0. It stays there, so OnPressButtonPlay is
        // called on this and every later frame while the screen is visible in level rush.
        if (timerCurrent<=0)
        {
            timerCurrent = 0;
            OnPressButtonPlay();
        }
    }
    string FormatCountdown()
    {
        // Rounds up with a floor of 1. For example, 2.3 shows "3", 0.4 shows "1", and 0 still
        // shows "1".
        return Mathf.Max(Mathf.CeilToInt(timerCurrent), 1).ToString();
    }


    public void OnPressButtonInventory()
    {
        Debug.Log("Pressed inventory");
        // Switches the main menu to its inventory state.
        MainMenu.Instance().SetState(MainMenu.State.Inventory);
    }
}
