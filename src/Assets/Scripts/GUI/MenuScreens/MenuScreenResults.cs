/*
 * Drives the results screen shown after a level is won. SetMode and SetMedal store the mode,
 * medal, money and rank values that OnSetVisible and LevelCompleteRoutine read later. OnSetVisible
 * picks the title, times and visible buttons for story, standalone, sidequest or level-rush runs,
 * then starts LevelCompleteRoutine. That routine blocks input and sets the target timescale to
 * zero, plays jingles and voice barks, reveals medal and insight progress, and shows rank-ups. It
 * then hands off to dialogue, the credits or the next rush level, or it loads the buttons and
 * restores input. OnEndingDialogueComplete and the complete-mission button coroutine finish story
 * progression once an after-level conversation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using eToile;
using Debug = UnityEngine.Debug;

public class MenuScreenResults : MenuScreen {
    /// <summary>
    /// Chosen by SetMode before the screen is shown. It decides which buttons appear in
    /// OnSetVisible and which rank-up type LevelCompleteRoutine passes to the rank display.
    /// </summary>
    public enum Mode {
        WonStandaloneLevel,
        WonStoryLevel,
        WonStoryMission,
    }

    public MenuButtonHolder _buttonContine;
    public MenuButtonHolder _buttonReplay;
    public MenuButtonHolder _buttonReturnToHub;
    public MenuButtonHolder _buttonReturnToHubTop;
    public MenuButtonHolder _buttonJobArchive;
    public MenuButtonHolder _buttonReturnToSidequestShop;
    public MenuButtonHolder _buttonFinishMission;

    public Image characterImage;
    public Sprite white;
    public Sprite red;
    public Sprite yellow;
    public Sprite violet;
    public Sprite mikey;
    public LeaderboardsAndLevelInfo leaderboardsAndLevelInfoRef;
    public GameObject timersHolder;
    /// <summary>
    /// Set only through SetMode. It defaults to WonStandaloneLevel, the enum's first value, if
    /// SetMode was never called.
    /// </summary>
    MenuScreenResults.Mode _mode;

    public TextMeshProUGUI _resultsScreenLevelTime;
    public GameObject _resultsScreenNewBestTimeIndicator;

    public Animator _levelCompleteAnimator;
    public Animator _medalAnimator;
    /// <summary>
    /// Filled by SetMedal and read in LevelCompleteRoutine to pick voice barks and to decide
    /// whether the rank-up display runs (only when _oldRank is greater than _newRank).
    /// </summary>
    bool _nearMissMedal;
    int _oldRank;
    int _newRank;

    public Image _levelCompleteMedalImage;
    public TextMeshProUGUI _levelCompleteMedalText;
    public TorvaBexLocalizedText _levelCompleteMedalText_Localized;
    public TorvaBexLocalizedText _insightEarned_Localized;
    public TorvaBexLocalizedText _pityEarned_Localized;
    public TorvaBexLocalizedText levelComplete_Localized;
    public TextMeshProUGUI _levelCompleteStatsText;
    public GameObject _levelCompleteNewBestText;

    public GameObject _bestTimeHolder;
    public TextMeshProUGUI _levelCompleteBestStatsText;
    public CanvasGroup _levelCompleteAnimRaycastBlocker;
    public Color _newBestColor;
    public Color _standardColor;
    /// <summary>
    /// Colour given to the stats text whenever the time is not a new best. In the non-rush path,
    /// _standardColor goes to the separate level-time label instead.
    /// </summary>
    Color _startColor = Color.white;

    public EvilEye evilEye;

    public FadeCanvasGroup medalDivider;
    public FadeCanvasGroup insightDivider;

    public MenuScreenRankUpDisplay rankDisplay;
    
    /// <summary>
    /// Set by OnPressButtonCompleteMission so the completion coroutine starts at most once per
    /// showing. OnSetVisible clears it again.
    /// </summary>
    bool m_completeMissionPressed;

    const string MUSIC_JINGLE_LEVEL_COMPLETE_MEDAL = "MUSIC_JINGLE_LEVEL_COMPLETE_MEDAL";
    const string MUSIC_JINGLE_LEVEL_COMPLETE = "MUSIC_JINGLE_LEVEL_COMPLETE";
    const string MUSIC_JINGLE_LEVEL_COMPLETE_NEW_BEST = "MUSIC_JINGLE_LEVEL_COMPLETE_NEW_BEST";

    /// <summary>
    /// Handle to the running LevelCompleteRoutine, so ClearLevelCompleteRoutine can stop it. The
    /// shown code never sets it back to null.
    /// </summary>
    Coroutine _levelCompleteRoutine;

    /// <summary>
    /// These hold -1 until SetMedal runs. At -1, every medal comparison in LevelCompleteRoutine
    /// treats the run as having no medal.
    /// </summary>
    int _medalEarned = -1;
    int _lastMedal = -1;
    int _moneyEarned = -1;
    /// <summary>
    /// Call this before the screen becomes visible, because LevelCompleteRoutine reads the fields
    /// it stores. medalEarned runs from 0 (completed, no medal) to 4 (ace). Values outside 0..4
    /// leave the medal text key as it was from an earlier call.
    /// </summary>
    public void SetMedal(int medalEarned, int moneyEarned, int oldInsightLevel, int oldRank, int newRank, int previousMedal,
    bool nearMissMedal) {
        // Both secondary keys are cleared first, so text from an earlier result does not stay on
        // screen when this result sets no key of its own.
        _pityEarned_Localized.SetKey("");
        _insightEarned_Localized.SetKey("");

        switch (medalEarned) {
            // A plain completion shows the partial-insight line only when some money was earned.
            // Medals 1 to 4 show their own insight line only when the medal is above
            // oldInsightLevel.
            case 0: _levelCompleteMedalText_Localized.SetKey("Interface/RESULTS_MEDAL_COMPLETE");  if (moneyEarned > 0) { _insightEarned_Localized.SetKey("Interface/RESULTS_INSIGHT_PARTIAL"); } break;
            case 1: _levelCompleteMedalText_Localized.SetKey("Interface/RESULTS_MEDAL_BRONZE"); if (medalEarned > oldInsightLevel) { _insightEarned_Localized.SetKey("Interface/RESULTS_MEDAL_BRONZE_INSIGHT"); } break;
            case 2: _levelCompleteMedalText_Localized.SetKey("Interface/RESULTS_MEDAL_SILVER"); if (medalEarned > oldInsightLevel) { _insightEarned_Localized.SetKey("Interface/RESULTS_MEDAL_SILVER_INSIGHT"); } break;
            case 3: _levelCompleteMedalText_Localized.SetKey("Interface/RESULTS_MEDAL_GOLD"); if (medalEarned > oldInsightLevel) { _insightEarned_Localized.SetKey("Interface/RESULTS_MEDAL_GOLD_INSIGHT"); } break;
            case 4: _levelCompleteMedalText_Localized.SetKey("Interface/RESULTS_MEDAL_ACE"); if (medalEarned > oldInsightLevel) { _insightEarned_Localized.SetKey("Interface/RESULTS_MEDAL_ACE_INSIGHT"); } break;
            default: break;
        }

        // A medal at or below the insight level already held replaces any insight text set above.
        // Example: medal 2 with oldInsightLevel 3 skips the silver-insight key in the switch, then
        // shows the already-reached text with "[{0}]" replaced by 2, plus the partial-insight
        // line.
        if (medalEarned > 0 && medalEarned <= oldInsightLevel) {
            _insightEarned_Localized.SetKey("Interface/RESULTS_INSIGHT_ALREADY_REACHED", new TorvaBexReplacementPair("[{0}]", medalEarned));
            _pityEarned_Localized.SetKey("Interface/RESULTS_INSIGHT_PARTIAL");
        }

        // The sprite is set even for medal 0. What it returns for 0 depends on GetSpriteForMedal.
        _levelCompleteMedalImage.sprite = Singleton<Game>.Instance.GetGameData().GetSpriteForMedal(medalEarned);
        _medalEarned = medalEarned;
        _lastMedal = previousMedal;
        _nearMissMedal = nearMissMedal;
        _moneyEarned = moneyEarned;
        _oldRank = oldRank;
        _newRank = newRank;
    }

    public void SetMode(MenuScreenResults.Mode m) {
        this._mode = m;
    }

    void Start() {
        // The blocker starts out letting clicks through. LevelCompleteRoutine turns it on while
        // the animation plays and turns it off again at each exit.
        _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;
    }

    /// <summary>
    /// Runs on every showing. It lays out text and buttons first, then restarts
    /// LevelCompleteRoutine. Within the button setup, later steps override earlier ones: mode
    /// first, then sidequest, then level rush.
    /// </summary>
    public override void OnSetVisible(bool animate) {
        m_completeMissionPressed = false;

        LevelData cur = Singleton<Game>.Instance.GetCurrentLevel();
        // This indexer lookup needs an entry for the current level ID. The same levelStats entry
        // is read again throughout LevelCompleteRoutine.
        LevelStats stats = GameDataManager.levelStats[cur.levelID];
        bool levelRushfinalCompleted;

        if (LevelRush.IsLevelRush() == true)
        {
            levelRushfinalCompleted = LevelRush.HasBeatenFinalLevelRushLevel_PreadvanceCheck();
        }
        else
        {
            levelRushfinalCompleted = false;
        }
        

            // In a rush, the screen shows the running rush total instead of the level's own times,
            // and hides best-time and insight displays.
            if (LevelRush.IsLevelRush() == true)
            {
                levelComplete_Localized.SetKey("Interface/LEVELRUSH_COMPLETE_TITLE");
                _bestTimeHolder.SetActive(false);
                _levelCompleteNewBestText.SetActive(false);
                // The portrait follows the rush type. A type matching none of these five keeps
                // whatever sprite was assigned last.
                if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.RedRush)            { characterImage.sprite = red; }
                else if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.VioletRush)    { characterImage.sprite = violet; }
                else if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.YellowRush)    { characterImage.sprite = yellow; }
                else if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.WhiteRush)     { characterImage.sprite = white; }
                else if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush)     { characterImage.sprite = mikey; }
                // The stats text copies the already-formatted label text, so both show the same
                // rush timer value.
                _resultsScreenLevelTime.text = Game.GetTimerFormatted(LevelRush.GetCurrentLevelRushTimerMicroseconds());
                _levelCompleteStatsText.text = _resultsScreenLevelTime.text;
                _levelCompleteStatsText.color = _startColor;
                _resultsScreenLevelTime.color = _standardColor;
                StartCoroutine(evilEye.xpBar.SetVisible(false, false));
                insightDivider.SetVisible(false, false);
                medalDivider.SetVisible(false, false);
            }
            else
            {
                // A normal level shows its last run time. The insight bar is initialised with the
                // last stored value as both arguments, so LevelCompleteRoutine can later animate
                // from that value.
                characterImage.sprite = white;
                levelComplete_Localized.SetKey("Interface/RESULTS_TITLE_LEVELCOMPLETE");
                _resultsScreenLevelTime.text = Game.GetTimerFormatted(stats.GetTimeLastMicroseconds());
                StartCoroutine(evilEye.xpBar.SetVisible(false, false));
                insightDivider.SetVisible(false, false);
                medalDivider.SetVisible(false, false);
                evilEye.xpBar.Init(stats._insightXpLastValue, InsightXpBar.InsightXpBarType.Level, stats._insightXpLastValue);
                // A new best tints both time labels and shows the indicator. Otherwise the best
                // time is shown beside the last time in standard colours.
                if (stats.IsNewBest())
                {
                    _levelCompleteStatsText.color = _newBestColor;
                    _bestTimeHolder.SetActive(false);
                    _resultsScreenLevelTime.color = _newBestColor;
                    _resultsScreenNewBestTimeIndicator.SetActive(true);
                }
                else
                {
                    _bestTimeHolder.SetActive(true);
                    _levelCompleteBestStatsText.text = Game.GetTimerFormatted(stats.GetTimeBestMicroseconds());
                    _levelCompleteStatsText.color = _startColor;
                    _resultsScreenLevelTime.color = _standardColor;
                    _resultsScreenNewBestTimeIndicator.SetActive(false);
                }
                _levelCompleteStatsText.text = Game.GetTimerFormatted(stats.GetTimeLastMicroseconds());
                _levelCompleteNewBestText.SetActive(stats.IsNewBest());
            }

        // WonStandaloneLevel focuses Replay first. Continue appears only when the next archive
        // level is unlocked.
        if (_mode == MenuScreenResults.Mode.WonStandaloneLevel) {
            _firstNavElement = _buttonReplay.gameObject;
            _buttonJobArchive.gameObject.SetActive(true);
            _buttonContine.gameObject.SetActive(Singleton<Game>.Instance.GetIsNextArchiveLevelUnlocked());
            _buttonReturnToHub.gameObject.SetActive(true);
            _buttonReturnToHubTop.gameObject.SetActive(false);
            _buttonFinishMission.gameObject.SetActive(false);
        } else if (_mode == MenuScreenResults.Mode.WonStoryLevel) {
            _firstNavElement = _buttonContine.gameObject;
            _buttonJobArchive.gameObject.SetActive(false);
            _buttonContine.gameObject.SetActive(true);
            _buttonReturnToHub.gameObject.SetActive(true);
            _buttonReturnToHubTop.gameObject.SetActive(false);
            _buttonFinishMission.gameObject.SetActive(false);

            // For this one story mission ID, Return to Hub stays hidden, leaving Continue and
            // Replay.
            if (Singleton<Game>.Instance.GetGameData().GetCurrentStoryMission(false) == "M_MISSION1") {
                _buttonReturnToHub.gameObject.SetActive(false);
            }
        } else if (_mode == MenuScreenResults.Mode.WonStoryMission) {
            // WonStoryMission leaves only Finish Mission and Replay among these buttons. Focus
            // starts on Finish Mission, which calls OnPressButtonCompleteMission.
            _firstNavElement = _buttonFinishMission.gameObject;
            _buttonJobArchive.gameObject.SetActive(false);
            _buttonContine.gameObject.SetActive(false);
            _buttonFinishMission.gameObject.SetActive(true);
            _buttonReturnToHub.gameObject.SetActive(false);
            _buttonReturnToHubTop.gameObject.SetActive(false);
            _buttonReplay.gameObject.SetActive(true);
        }

        // This runs after the mode setup, so a sidequest always shows the shop button and hides
        // the job archive, whatever the mode set.
        _buttonReturnToSidequestShop.gameObject.SetActive(cur.isSidequest);

        if (cur.isSidequest) {
            _buttonJobArchive.gameObject.SetActive(false);
            LevelData nextArchiveLevelData = Singleton<Game>.Instance.GetGameData().GetNextArchiveLevel();

            // Continue stays only if the next archive level belongs to the same mission as this
            // sidequest and is force-unlocked. If there is no next archive level, Continue keeps
            // the state the mode gave it.
            if (nextArchiveLevelData != null) {
                if (Singleton<Game>.Instance.GetGameData().GetLevelInformation(cur).missionID == Singleton<Game>.Instance.GetGameData().GetLevelInformation(nextArchiveLevelData).missionID) {
                    _buttonContine.gameObject.SetActive(GameDataManager.levelStats[nextArchiveLevelData.levelID].GetForceUnlocked());
                } else {
                    _buttonContine.gameObject.SetActive(false);
                }
            }
        }

        // A rush overrides everything above: only Continue remains among these buttons, and Replay
        // is hidden further down.
        if (LevelRush.IsLevelRush())
        {
            _buttonContine.gameObject.SetActive(true);
            _buttonJobArchive.gameObject.SetActive(false);
            _buttonReturnToHub.gameObject.SetActive(false);
            _buttonReturnToHubTop.gameObject.SetActive(false);
            _buttonReturnToSidequestShop.gameObject.SetActive(false);
            _buttonFinishMission.gameObject.SetActive(false);
        }

        

        // The buttons are unloaded here and brought back only through LoadButtons at the end of
        // LevelCompleteRoutine. Stopping any earlier run first makes a repeated showing restart
        // the sequence.
        ForceUnloadButtons();
        ClearLevelCompleteRoutine();
        _levelCompleteRoutine = StartCoroutine(LevelCompleteRoutine());

        if (!LevelRush.IsLevelRush())
        {
            _buttonReplay.gameObject.SetActive(true);
            // Level times are shown only when the archive is unlocked for the current level.
            // Otherwise the timers and the new-best indicator are hidden.
            if (!Singleton<Game>.Instance.GetGameData().IsArchiveUnlockedForCurrentLevel())
            {
                timersHolder.SetActive(false);
                _resultsScreenLevelTime.gameObject.SetActive(false);
                _resultsScreenNewBestTimeIndicator.SetActive(false);
            }
            else
            {
                timersHolder.SetActive(true);
                _resultsScreenLevelTime.gameObject.SetActive(true);
            }
            leaderboardsAndLevelInfoRef.gameObject.SetActive(true);
        }
        else
        {
            timersHolder.SetActive(true);
            _resultsScreenLevelTime.gameObject.SetActive(true);
            _buttonReplay.gameObject.SetActive(false);
            _resultsScreenNewBestTimeIndicator.SetActive(false);
            leaderboardsAndLevelInfoRef.gameObject.SetActive(false);
        }
    }

    public override void OnSetInvisible(bool animate) {
        // Stops the sequence when the screen is hidden, so it cannot keep changing audio,
        // animators or scene state in the background.
        ClearLevelCompleteRoutine();
    }

    // needed to properly reset the screen 
    void ClearLevelCompleteRoutine() {
        // Does nothing until a routine has been started once. After that it resets the animators,
        // the click blocker and the leaderboard panel on every call, even when the routine has
        // already ended.
        if (_levelCompleteRoutine != null) {
            StopCoroutine(_levelCompleteRoutine);
            _medalAnimator.SetBool("ON", false);
            _levelCompleteAnimator.SetBool("ON", false);
            _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;
            leaderboardsAndLevelInfoRef.gameObject.SetActive(true);
            leaderboardsAndLevelInfoRef.levelInfoRef.ResetState();
        }
    }

    /// <summary>
    /// Runs the whole post-level sequence as a coroutine. It sets the target timescale to zero, so
    /// every wait uses unscaled delta time or WaitForSecondsRealtime. It ends in one of four ways:
    /// dialogue hand-off, next rush level or rush-complete state, credits, or loading the buttons.
    /// </summary>
    IEnumerator LevelCompleteRoutine() {
        string barkEvent = "";

        LevelData _currentLevel = Singleton<Game>.Instance.GetCurrentLevel();

        // Input and element selection stay off until the sequence finishes. Each exit path turns
        // them back on or leaves the screen.
        RM.acceptInput = false;
        IsAllowedToSelectElement = false;
        RM.time.SetTargetTimescale(0.0f);
        

        // This is checked before AdvanceCurrentLevelRushMission runs near the end, so it answers
        // whether this level was the rush's last one.
        bool completedLevelRush = LevelRush.IsLevelRush() && LevelRush.HasBeatenFinalLevelRushLevel_PreadvanceCheck();
        bool newBestScore = GameDataManager.levelStats[_currentLevel.levelID].IsNewBest();
        
        // Stops clicks from reaching the UI underneath while the level-complete animation plays.
        _levelCompleteAnimRaycastBlocker.blocksRaycasts = true;

        

        if (!LevelRush.IsLevelRush())
        {
            AudioController.Play("LEVEL_COMPLETE");

            // Jingle choice: medal 3 or higher plays the medal jingle, medal 1 or 2 or a new best
            // plays the new-best jingle, and anything else plays the plain one. Example: no medal
            // but a new best time plays the new-best jingle.
            if (_medalEarned >= 3) {
                AudioController.Play(MUSIC_JINGLE_LEVEL_COMPLETE_MEDAL);
            } else if ((_medalEarned > 0 && _medalEarned < 3) || newBestScore) {
                AudioController.Play(MUSIC_JINGLE_LEVEL_COMPLETE_NEW_BEST);
            } else {
                AudioController.Play(MUSIC_JINGLE_LEVEL_COMPLETE);
            }

            // Voice reactions apply only to regular story levels: not sidequests, not the
            // TUT_ORIGIN level, not a final level. At most one bark is chosen.
            if (!_currentLevel.isSidequest && _currentLevel.levelID != "TUT_ORIGIN" && !_currentLevel.isFinalLevel && !LevelRush.IsLevelRush()) {
                if (_medalEarned >= 3) {
                    if (_medalEarned == (int)Game.Medal.Ace) {
                        // An ace picks its bark by history: a previous medal of 0 or less gives
                        // the first-try line; otherwise the choice depends on whether
                        // GetFarthestMission is above 0. The silver and bronze lines below follow
                        // the same medal match. A near miss with no new best and no earlier ace
                        // gives the mad line. No medal but a new best, on a level already aced,
                        // gives the personal-best line.
                        if (_lastMedal <= 0) { barkEvent = "BARK_WHITE_REACTION_ACE_FIRST_TRY"; } else if (GameDataManager.GetFarthestMission() > 0) { barkEvent = "BARK_WHITE_REACTION_ACE"; } else {
                            barkEvent = "BARK_WHITE_REACTION_ACE_NO_RED";
                        }
                    }
                    else if (_medalEarned == (int)Game.Medal.Gold)     { barkEvent = "BARK_WHITE_REACTION_GOLD";   }
                } else if (_medalEarned == (int)Game.Medal.Silver)     { barkEvent = "BARK_WHITE_REACTION_SILVER";   } 
                else if (_medalEarned == (int)Game.Medal.Bronze)       { barkEvent = "BARK_WHITE_REACTION_BRONZE";   } 
                else if (_nearMissMedal && _lastMedal < (int)Game.Medal.Ace && !newBestScore) { barkEvent = "BARK_WHITE_REACTION_MAD";     }
                else if (_medalEarned <= 0 && _lastMedal >= (int)Game.Medal.Ace && newBestScore) { barkEvent = "BARK_WHITE_REACTION_PERSONALBEST"; }
        
                // An empty string means no case above matched, so no bark plays.
                if (barkEvent != "") {
                    AudioController.Play(barkEvent, 1.0f, 2.0f);
                }
            }
        }

        // A rush plays the completion sounds and stops the music only when the final rush level
        // has been beaten. Intermediate rush levels stay silent here.
        if (LevelRush.IsLevelRush() && completedLevelRush)
        {
            AudioController.Play("LEVEL_COMPLETE");
            AudioController.Play("MUSIC_JINGLE_MISSION_COMPLETE");
            Singleton<Audio>.Instance.StopMusic(0.5f);
        }

        StartCoroutine(evilEye.xpBar.SetVisible(false, false));
        insightDivider.SetVisible(false, false);
        medalDivider.SetVisible(false, false);

        _levelCompleteAnimator.keepAnimatorControllerStateOnDisable = true;
        _levelCompleteAnimator.SetBool("ON", true);
        _medalAnimator.gameObject.SetActive(false);

        // Starts true, so the two-second wait below is skipped in a rush or when the time is not a
        // new best. For a new best outside a rush, that wait runs until two seconds pass or a
        // button is pressed.
        bool scoreUploaded = false;

        if (LevelRush.IsLevelRush() || !GameDataManager.levelStats[_currentLevel.levelID].IsNewBest()) {
            scoreUploaded = true;
        }

        // An unfinished rush skips this pause and moves straight on to the next level.
        if (!LevelRush.IsLevelRush() || completedLevelRush)
        {
            // wait between 0 and 1 seconds, skip if player presses submit / jump / m / spacebar / any button
            for (float waitTime = 1.0f; waitTime > 0; waitTime -= Time.unscaledDeltaTime) {
                // waitTime starts at 1.0 and loses the unscaled frame time each frame. A press of
                // jump, fire, submit or cancel subtracts another 10, so the loop ends at the next
                // check. Example: a press 0.3 s in leaves about 0.7 - 10, which is below zero.
                yield return null;
                if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu) ||
                    Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Menu) || 
                    Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) || 
                    Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu)) {
                    waitTime -= 10.0f;
                }
            }
        }

        bool showMedal = false;

        // The medal panel shows for any medal, or when insight XP rose above its last stored
        // value. It never shows for sidequests or rushes.
        showMedal = _medalEarned > 0 || GameDataManager.levelStats[_currentLevel.levelID]._insightXp > GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue;
        if (_currentLevel.isSidequest || LevelRush.IsLevelRush()) {
            showMedal = false;
        }
        // The medal animator object stays inactive from the start of the animation until this
        // decision. The medal sound plays only for a real medal, not for an XP rise alone.
        _medalAnimator.gameObject.SetActive(showMedal);
        medalDivider.SetVisible(showMedal, showMedal);

        if (showMedal && !LevelRush.IsLevelRush())
        {
            if (_medalEarned > 0)
            {
                AudioController.Play("UI_MEDAL_EARN");
            }
            _medalAnimator.SetBool("ON", true);
        }

        // start animating drain - which we only need to do if we've increased the bar
        bool didInsightIncrease = GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue != GameDataManager.levelStats[_currentLevel.levelID]._insightXp && !LevelRush.IsLevelRush() && !_currentLevel.isSidequest;

        // The XP bar appears only when insight changed or a medal is shown. With a medal, the
        // timing is 0.5 s before the bar and 1.0 s after it; without one, it is 0 s and 0.5 s.
        if (!LevelRush.IsLevelRush() && (didInsightIncrease || showMedal) ) {
            yield return new WaitForSecondsRealtime(_medalEarned <= 0 ? 0.0f : 0.5f);
            StartCoroutine(evilEye.xpBar.SetVisible(true, true));
            insightDivider.SetVisible(true, true);
            yield return new WaitForSecondsRealtime(_medalEarned <= 0 ? 0.5f : 1.0f);
        }

        if (!LevelRush.IsLevelRush())
        {
            Singleton<AudioMixController>.Instance.TransitionToSnapshot(AudioMixController.Snapshot.Default, 3.0f);
        }

        // The eye animation runs from the last stored XP to the new XP. This coroutine polls
        // IsDone every 0.05 s of real time and does not continue until it finishes.
        if (!_currentLevel.isSidequest && (didInsightIncrease || showMedal)) {
            evilEye.Activate(GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue, GameDataManager.levelStats[_currentLevel.levelID]._insightXp);

            while (!evilEye.IsDone()) {
                yield return new WaitForSecondsRealtime(0.05f);
            }
        }

        // Second skip-able wait. It follows the same rule as the first: a button press subtracts
        // 10 s. It ends at once when scoreUploaded is already true.
        float acceptableWaitTime;

        // wait 2 seconds for score upload - skip out early if the player gets bored/impatient, or score is uploaded, or if we don't need to
        for (acceptableWaitTime = 2.0f; !scoreUploaded && acceptableWaitTime > 0; acceptableWaitTime -= Time.unscaledDeltaTime) {
            yield return null;
            if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu) ||
                Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Menu) || 
                Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) || 
                Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu)) {
                acceptableWaitTime -= 10.0f;
            }
        }





        // Rank-ups and the all-aces unlock apply only to normal story or archive levels.
        // Sidequests and rushes take the timed wait in the else branch instead.
        if (!_currentLevel.isSidequest && !LevelRush.IsLevelRush()) {
            GameData gameData = Singleton<Game>.Instance.GetGameData();
            // The check is true when gold medals meet or exceed the current story mission's
            // requirement. Example: 10 required and 12 gold gives -2, which is true.
            bool hasEnoughMedalsForNextMission = (gameData.GetMission(gameData.GetCurrentStoryMission()).medalsRequired - gameData.GetGoldMedals()) <= 0;
            
            MenuScreenRankUpDisplay.RankUpType rankUpType = MenuScreenRankUpDisplay.RankUpType.Normal;
            // Story modes, or any run while a story mission is in progress, use the Normal
            // rank-up. A standalone win instead shows either mission-unlocked or the ranks still
            // needed, based on the medal check above.
            if (_mode == MenuScreenResults.Mode.WonStoryLevel || _mode == MenuScreenResults.Mode.WonStoryMission || Singleton<Game>.Instance.GetGameData().GetStoryStatus() == StoryStatus.MissionInProgress) {
                rankUpType = MenuScreenRankUpDisplay.RankUpType.Normal;
            } else if (_mode == MenuScreenResults.Mode.WonStandaloneLevel) {
                if (hasEnoughMedalsForNextMission) 
                {   rankUpType = MenuScreenRankUpDisplay.RankUpType.MissionUnlocked; } 
                else 
                {   rankUpType = MenuScreenRankUpDisplay.RankUpType.DisplayRanksRequiredForNextMission; }
            }
        
            
            // The rank-up display runs only when _oldRank is greater than _newRank. The sequence
            // waits for it to finish before going on.
            if (_oldRank > _newRank) {
                yield return rankDisplay.PlayRankUp(_oldRank, _newRank, rankUpType, GameDataManager.GetMedalsRequiredForNextMission());
            }

            // if the player has all ace medals, the secret mikey rush level should be displayed and played!
            bool waitForPopup = false;
            // This popup can appear at most once, because the rush is unlocked immediately below
            // and the condition requires it to be still locked.
            if (Singleton<Game>.Instance.GetGameData().GetHasAllAceMedals() == true && 
                LevelRush.IsLevelRushUnlocked(LevelRush.LevelRushType.MikeyRush) == false)
            {
                string testRun = I2.Loc.LocalizationManager.GetTranslation("Interface/INTERFACE_POPUP_008", true, 0, true, false, null, null, true);
                string titleHell = I2.Loc.LocalizationManager.GetTranslation("Interface/LEVELRUSH_25_MIKEY_TITLE_HELL", true, 0, true, false, null, null, true);
                string titleHeaven = I2.Loc.LocalizationManager.GetTranslation("Interface/LEVELRUSH_26_MIKEY_TITLE_HEAVEN", true, 0, true, false, null, null, true);


                // The title is the bold heading line followed by the heaven title. The hell title
                // is appended after a tab only when that variant is unlocked.
                string popupTitle = "<b>" + testRun + "</b>\n" + titleHeaven;
                

                if (LevelRush.IsHellRushUnlocked(LevelRush.LevelRushType.MikeyRush) == true)
                {
                    popupTitle = popupTitle + "\t" + titleHell;
                }

                // The popup callback clears this flag, and the loop below yields each frame until
                // it does, so the sequence waits for the player to close the popup.
                waitForPopup = true;
                LevelRush.UnlockLevelRush(LevelRush.LevelRushType.MikeyRush);
                MainMenu.Instance()._popup.SetPopup(popupTitle, () => { waitForPopup = false; }, null, null);

                while (waitForPopup)
                {
                    yield return null;
                }
            }
        } else if (!LevelRush.IsLevelRush() || completedLevelRush) {
            // A sidequest waits 2 s. A completed rush waits 5 s. An unfinished rush falls through
            // with no wait.
            yield return new WaitForSecondsRealtime(completedLevelRush ? 5.0f : 2.0f);
        }

        GameData gameData1 = Singleton<Game>.Instance.GetGameData();
        LevelInformation levelInfo = gameData1.GetLevelInformation(_currentLevel);
        MissionData missionData = gameData1.GetMission(levelInfo.missionID);

        // The level's own after-level conversation is the default. It is replaced by the first
        // mission dialogue for this level index that is not flagged to play before the level. The
        // complete-mission coroutine repeats this same lookup.
        string afterLevelDialogue = _currentLevel.conversationAfterLevel;
        for (int i = 0; i < missionData.missionDialogues.Count; i++) {
            if (missionData.missionDialogues[i].levelIndex == levelInfo.levelIndex && !missionData.missionDialogues[i].playBeforeLevel) {
                afterLevelDialogue = missionData.missionDialogues[i].dialogueID;
                break;
            }
        }

        // The leaderboard panel is filled in before any hand-off. The last argument is the inverse
        // of the new-best flag read at the start of the sequence.
        if (!LevelRush.IsLevelRush()) {
            leaderboardsAndLevelInfoRef.SetLevel(_currentLevel, false, true, false, !newBestScore);
        }

        if (!LevelRush.IsLevelRush())
        {
            // Outside the archive, only final levels and the TUT_ORIGIN level play their
            // after-level conversation here. Other levels with a conversation continue to the
            // buttons, and a WonStoryMission level plays its conversation through the Finish
            // Mission button instead.
            if (afterLevelDialogue != "" && !Singleton<Game>.Instance.IsLevelPlayedFromArchive())
            {
                if (_currentLevel.isFinalLevel || _currentLevel.levelID == "TUT_ORIGIN")
                {
                    // The dialogue scene is loaded additively on top of the results screen. The
                    // yield gives Unity the frame it needs to finish a LoadScene call before
                    // PlayDialogue uses it.
                    SceneManager.LoadScene("DialogueScene", LoadSceneMode.Additive);

                    yield return null;
                    Debug.Log("This level has a conversation after you play: " + afterLevelDialogue);

                    // Input, selection and normal timescale are restored before the conversation
                    // starts. When the conversation ends, OnEndingDialogueComplete takes over the
                    // rest of the flow.
                    RM.acceptInput = true;
                    IsAllowedToSelectElement = true;
                    RM.time.SetTargetTimescale(1.0f, true);

                    MainMenu.Instance().PlayDialogue(afterLevelDialogue, OnEndingDialogueComplete);

                    // This repeats the teardown done at the normal end of the sequence, because
                    // the yield break below skips that code.
                    _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;

                    _medalAnimator.SetBool("ON", false);
                    _levelCompleteAnimator.SetBool("ON", false);
                    if (evilEye.xpBar.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(evilEye.xpBar.SetVisible(false, false));
                    }
                    evilEye.FadeOut();

                    medalDivider.SetVisible(false, false);
                    insightDivider.SetVisible(false, false);

                    yield break;
                }
            }
            else if (_currentLevel.isSidequest) {
                // This is reached only when there is no after-level conversation or the level was
                // played from the archive. The sidequest hand-off happens on the first completion,
                // or every time when GS.replayDialogues is set.
                if (!GameDataManager.GetLevelStats(_currentLevel.levelID).HasCompletedConversationAfter() || GS.replayDialogues) {
                    Debug.Log("Finished a sidequest for the first time");
                    MainMenu.Instance().OnCompleteSidequest(_currentLevel);
                }
            }
        }

        // Shared teardown for every path still running: the blocker releases clicks, the animators
        // turn off, and the eye and dividers fade out.
        _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;

        _medalAnimator.SetBool("ON", false);
        _levelCompleteAnimator.SetBool("ON", false);
        if (evilEye.xpBar.gameObject.activeInHierarchy)
        {
            StartCoroutine(evilEye.xpBar.SetVisible(false, false));
        }

        evilEye.FadeOut();

        medalDivider.SetVisible(false, false);
        insightDivider.SetVisible(false, false);

        if (LevelRush.IsLevelRush())
        {
            // Advancing happens here and nowhere else in this file. After it,
            // HasBeatenFinalLevelRushLevel decides between the rush-complete state and the next
            // level. The button loading at the end never runs for a rush.
            LevelRush.AdvanceCurrentLevelRushMission();
            ClearLevelCompleteRoutine();

            Debug.Log(LevelRush.GetNumLevelsInRush(LevelRush.GetCurrentLevelRushType()).ToString() + "    " 
                    + LevelRush.GetCurrentLevelRushLevelIndex().ToString() + "    " 
                    + LevelRush.HasBeatenFinalLevelRushLevel().ToString());

            if (LevelRush.HasBeatenFinalLevelRushLevel())
            {
                MainMenu.Instance().SetState(MainMenu.State.LevelRushComplete);
            }
            else
            {
                LevelRush.PlayCurrentLevelRushMission();
            }
            yield break;
        }

        // A final story level played outside the archive goes straight to the credits without
        // showing the results buttons.
        if (_currentLevel.isFinalLevel && !Singleton<Game>.Instance.IsLevelPlayedFromArchive()) {
            MainMenu.Instance().SetState(MainMenu.State.Credits);
            yield break;
        }

        // A short realtime pause after the teardown, then the buttons unloaded in OnSetVisible are
        // loaded and input returns. This is the only path where the screen stays up for the
        // player.
        yield return new WaitForSecondsRealtime(0.25f);

        LoadButtons();
        RM.acceptInput = true;
        IsAllowedToSelectElement = true;
    }

    public void Update() {
        // A restart press (detected on button release) replays the current level, keeping the
        // archive flag, once the sequence has restored selection and input. It is ignored during
        // rushes.
        if (IsAllowedToSelectElement && Singleton<GameInput>.Instance.GetButtonUp(GameInput.GameActions.Restart, GameInput.InputType.Menu) && RM.GetAcceptInput() && !LevelRush.IsLevelRush()) {
            Singleton<Game>.Instance.PlayLevel(Singleton<Game>.Instance.GetCurrentLevel(), Singleton<Game>.Instance.IsLevelPlayedFromArchive());
        }
    }

    /// <summary>
    /// Called when an after-level conversation ends. It can come from LevelCompleteRoutine (final
    /// or TUT_ORIGIN levels) or from the complete-mission coroutine. It marks the conversation as
    /// done before choosing where to go next.
    /// </summary>
    public void OnEndingDialogueComplete() {
        MainMenu.Instance().OnDialogueEnd();

        LevelData cur = Singleton<Game>.Instance.GetCurrentLevel();
        GameDataManager.GetLevelStats(cur.levelID).SetHasCompletedConversationAfter(true);

        // Read before any of the state changes below, so the leaderboard refresh at the end uses
        // the result of this run.
        bool isNewBest = GameDataManager.levelStats[cur.levelID].IsNewBest();

        if (!LevelRush.IsLevelRush()) 
        {
            // Only a story mission won outside the archive records progress: the farthest mission
            // and farthest level, the cleared in-progress flags, and the mission's archive unlock.
            if (!Singleton<Game>.Instance.IsLevelPlayedFromArchive() && _mode == MenuScreenResults.Mode.WonStoryMission) {
                LevelInformation levelInfo = Singleton<Game>.Instance.GetGameData().GetLevelInformation(cur);
                GameDataManager.campaignStats[levelInfo.campaignID].SetFarthestMission(levelInfo.mission);
                GameDataManager.SetHubVariable("MISSION_IN_PROGRESS", 0);
                GameDataManager.missionStats[levelInfo.missionID].SetMissionInProgress(false);
                GameDataManager.missionStats[levelInfo.missionID].SetFarthestLevel(levelInfo.levelIndex);
                GameDataManager.missionStats[levelInfo.missionID].UnlockArchive();
            }
        }

            

            // Three routes follow. A story mission blacks out the background and loads either the
            // credits (final level) or the mission-complete scene. TUT_ORIGIN outside the archive
            // calls PlayCurrentLevel. Every other case returns to the results screen.
            if (!LevelRush.IsLevelRush() && !Singleton<Game>.Instance.IsLevelPlayedFromArchive() && (_mode == MenuScreenResults.Mode.WonStoryMission)) {
                ClearLevelCompleteRoutine();
                _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;
                Singleton<Audio>.Instance.StopMusic();
                _medalAnimator.SetBool("ON", false);
                _levelCompleteAnimator.SetBool("ON", false);
                LocationBGManager.BlackoutBGRigs();
                MainMenu.Instance().SetState(MainMenu.State.None);
                // A final level reloads the dialogue scene additively before going to the credits.
                if (cur.isFinalLevel) {
                    SceneManager.LoadScene("DialogueScene", LoadSceneMode.Additive);
                    MainMenu.Instance().GoToCredits();
                } else {
                    SceneManager.LoadScene("MissionCompleteScene", LoadSceneMode.Additive);
                }
            }
            else if (!LevelRush.IsLevelRush() && !Singleton<Game>.Instance.IsLevelPlayedFromArchive() && cur.levelID == "TUT_ORIGIN") {
                // Same teardown as the story-mission route, plus fading the eye and dividers. Then
                // the game is unpaused without a state change and PlayCurrentLevel is called.
                ClearLevelCompleteRoutine();
                _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;
                Singleton<Audio>.Instance.StopMusic();
                _medalAnimator.SetBool("ON", false);
                _levelCompleteAnimator.SetBool("ON", false);
                LocationBGManager.BlackoutBGRigs();
                medalDivider.SetVisible(false, false);
                insightDivider.SetVisible(false, false);
                evilEye.FadeOut();
                MainMenu.Instance().PauseGameNoStateChange(false);
                Singleton<Game>.Instance.PlayCurrentLevel(false);
            }
            // Place Standard Level Goes To
            else {
                // The results state is set again and the screen is re-shown through the base
                // class, not through this class's OnSetVisible, so LevelCompleteRoutine does not
                // restart. The leaderboard panel is then refreshed for the current level.
                MainMenu.Instance().SetState(MainMenu.State.Results);
                
                ClearLevelCompleteRoutine();
                IsAllowedToSelectElement = true;
                evilEye.FadeOut();
                _levelCompleteAnimRaycastBlocker.blocksRaycasts = false;
                Singleton<Audio>.Instance.StopMusic(1.5f);
                _medalAnimator.SetBool("ON", false);
                _levelCompleteAnimator.SetBool("ON", false);
                StartCoroutine(evilEye.xpBar.SetVisible(false, false));
                medalDivider.SetVisible(false, false);
                insightDivider.SetVisible(false, false);

                base.OnSetVisible(true);
                leaderboardsAndLevelInfoRef.SetLevel(cur, false, true, true, !isNewBest);
            }
    }

    public void OnPressButtonCompleteMission() {
        // Repeated presses are ignored until OnSetVisible clears the flag on the next showing.
        if (!m_completeMissionPressed) {
            m_completeMissionPressed = true;
            StartCoroutine(OnPressButtonCompleteMission_Coroutine());
        }
    }
    /// <summary>
    /// Plays the after-level conversation only for a WonStoryMission level outside a rush and
    /// outside the archive, and only when a conversation exists. If any of these conditions fails,
    /// the coroutine ends without doing anything.
    /// </summary>
    IEnumerator OnPressButtonCompleteMission_Coroutine() {
        LevelData cur = Singleton<Game>.Instance.GetCurrentLevel();
        GameData gameData = Singleton<Game>.Instance.GetGameData();
        LevelInformation levelInfo = gameData.GetLevelInformation(cur);
        MissionData missionData = gameData.GetMission(levelInfo.missionID);

        string afterLevelDialogue = cur.conversationAfterLevel;
        for (int i = 0; i < missionData.missionDialogues.Count; i++) {
            if (missionData.missionDialogues[i].levelIndex == levelInfo.levelIndex && !missionData.missionDialogues[i].playBeforeLevel) {
                afterLevelDialogue = missionData.missionDialogues[i].dialogueID;
                break;
            }
        }

        if (!LevelRush.IsLevelRush() && _mode == MenuScreenResults.Mode.WonStoryMission && afterLevelDialogue != "" && !Singleton<Game>.Instance.IsLevelPlayedFromArchive()) {
            SceneManager.LoadScene("DialogueScene", LoadSceneMode.Additive);

            // One frame for the additive dialogue scene to finish loading. Input and timescale are
            // then restored, and OnEndingDialogueComplete finishes mission progression when the
            // conversation ends.
            yield return null;

            RM.acceptInput = true;
            IsAllowedToSelectElement = true;
            RM.time.SetTargetTimescale(1.0f, true);

            MainMenu.Instance().PlayDialogue(afterLevelDialogue, OnEndingDialogueComplete);

            yield break;
        }
    }
}
