/*
 * Runs the game's startup sequence and the loading of levels, and scores each level win.
 * Initialize moves a state enum from Uninitialized to Start, and callbacks and Update then step it
 * through prefs, the menu holder scene, save data and additional scenes until Complete.
 * LevelSetupRoutine plays any post-level or pre-level dialogue for a level. It then loads either a
 * hub or a combat level, holds at staging and starts a LevelPlaythrough that Update times each
 * frame. WinRoutine reads that playthrough to set the results mode, medal, money, saved stats and
 * a medal log. _currentLevel, _currentPlaythrough, _levelSetup, _waitForStaging and the RM input
 * flags are the state shared along this path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ClockStone;
using ch.sycoforge.Decal;
using Steamworks;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Other code reaches it as Singleton&lt;Game&gt;.Instance, as this class does itself. Unity's
/// Update, OnApplicationQuit and OnApplicationFocus callbacks drive its per-frame work and its
/// saving.
/// </summary>
public class Game : Singleton<Game>
{
    // References need to be fetched from the Initialize() function instead of OnEnable(), etc.
    GameConsole _gameConsole;
    /// <summary>
    /// This is the level last set up by LevelSetupRoutine or set by OverrideCurrentLevel.
    /// WinRoutine, GetCurrentLevelType and GetIsCurrentLevelStandalone all read it.
    /// </summary>
    LevelData _currentLevel;
    /// <summary>
    /// Only SetGameData assigns this, so it stays null until that has been called.
    /// </summary>
    GameData _gameData;
    DialogueData _dialogueData;
    /// <summary>
    /// This is false while a level loads and true once setup has finished. Update advances the
    /// playthrough timer only while it is true.
    /// </summary>
    bool _levelSetup = false;
    /// <summary>
    /// A new instance is made for each non-hub level load. OnEnemyKill checks it for null, but the
    /// timer getters expect a combat level to have been set up already.
    /// </summary>
    LevelPlaythrough _currentPlaythrough = null;
    /// <summary>
    /// While this is set, LevelSetupRoutine skips both kinds of dialogue and WinRoutine treats the
    /// win as standalone.
    /// </summary>
    bool _levelPlayedFromArchive = false;
    
    /// <summary>
    /// This scene and the next two are loaded additively during startup.
    /// </summary>
    const string MENU_SCENE_NAME = "MenuHolder";
    const string AUDIO_SCENE_NAME = "Audio";
    const string ENEMIES_SCENE_NAME = "Enemies";
    const string DEBUG_SCENE_NAME = "Debug";
    
    public const float MUSIC_DUCK_AMOUNT_ON_DEATH = 0.25f;
    public const float SFX_DUCK_AMOUNT_ON_PAUSE = 0.0f;
    public const float MUSIC_DUCK_AMOUNT_ON_PAUSE = 0.40f;
    /// <summary>
    /// The hub variable is set to 1 when a mission is accepted and back to 0 after the closing
    /// dialogue of that mission's last level.
    /// </summary>
    public const string HUB_VARIABLE_MISSION_IN_PROGRESS = "MISSION_IN_PROGRESS";
    /// <summary>
    /// This is 100 centiseconds, which is one second. A gold or silver finish that comes within
    /// this margin of the next better medal time is flagged as a near miss.
    /// </summary>
    public const float GAME_MEDAL_NEARMISS_CENTISECONDS = 100f;

    float _lastMusicTime = 0;
    
    /// <summary>
    /// The integers from 1 to 4 that WinRoutine uses for medals follow this order: None is 0,
    /// Bronze 1, Silver 2, Gold 3 and Ace 4.
    /// </summary>
    public enum Medal { None, Bronze, Silver, Gold, Ace }

    /// <summary>
    /// The order of these values matters, because Initialized and MenuHolderReady compare against
    /// them with &gt;=.
    /// </summary>
    enum InitializationState {
        Uninitialized,
        Start,
        PrefsLoaded,
        MenuHolderLoading,
        MenuHolderLoaded,
        SaveDataLoading,
        SaveDataLoaded,
        AdditionalScenesLoading,
        AdditionalScenesLoaded,
        Complete,
    }
    /// <summary>
    /// Initialize, the load callbacks and UpdateInitializationState change this value.
    /// </summary>
    InitializationState _initializationState = InitializationState.Uninitialized;

    protected Game() { } // guarantee this will be always a singleton only - can't use the constructor!

    /// <summary>
    /// It is raised once from CompleteInitialization, before the state becomes Complete, so
    /// handlers that run during it still see Initialized as false.
    /// </summary>
    public event Action OnInitializationComplete;
    /// <summary>
    /// It is raised at the end of both hub and combat setup. It is not raised when setup ends by
    /// jumping to the mission-complete scene.
    /// </summary>
    public event Action OnLevelLoadComplete;

    /// <summary>
    /// OnLevelWin and OnLevelWin_FROMDEBUG call this before stopping audio and starting WinRoutine.
    /// </summary>
    public System.Action winAction;

    public bool Initialized {
        get { return _initializationState >= InitializationState.Complete; }
    }
    
    /// <summary>
    /// This is also true in every later state, including Complete.
    /// </summary>
    public bool MenuHolderReady {
        get { return _initializationState >= InitializationState.MenuHolderLoaded; }
    }

    /// <summary>
    /// PlayHubActionPlaylist polls this flag. Each action's completion callback sets it through
    /// SetActionCompleted.
    /// </summary>
    public bool actionCompleted = false;
    /// <summary>
    /// WinRoutine calls this and clears it in place of showing results, but only for a level whose
    /// sidequest giver ID is "GREEN".
    /// </summary>
    public System.Action storedPlaylistAction;

    /// <summary>
    /// It holds the routine started by the LevelData overload of PlayLevel and by
    /// PlayCurrentLevelFromContinue. The string overload of PlayLevel starts its routine without
    /// storing it here.
    /// </summary>
    Coroutine _levelSetupCoroutine = null;

    /// <summary>
    /// Update converts this each frame and passes it to the playthrough. For example, 900 s becomes
    /// 900,000,000 µs.
    /// </summary>
    public int maxLevelTime = 900; // in seconds

    /// <summary>
    /// Only the first call does anything, because every later call finds the state past
    /// Uninitialized and returns. This lets GetGameData and the other getters call it freely. The
    /// prefs callback sets PrefsLoaded, and Update takes over from that state.
    /// </summary>
    public void Initialize() {
        if (_initializationState != InitializationState.Uninitialized)
            return;
        
        SetInitializationState(InitializationState.Start);
        
        InitializePlatform();
        
        GameDataManager.LoadPrefs(() => { SetInitializationState(InitializationState.PrefsLoaded); });
        GameDataManager.LoadPowerPrefs(null);
    }

    void SetInitializationState(InitializationState initializationState) {
        _initializationState = initializationState;
    }
    
    /// <summary>
    /// Starts the additive Audio scene, and the Enemies scene as well when RM.enemyManager is still
    /// null. It then waits for whichever load finishes last before moving to
    /// AdditionalScenesLoaded.
    /// </summary>
    void OnGameDataLoaded() {
        AsyncOperation loadEnemies = null;
        AsyncOperation loadDebug = null;
        
        AsyncOperation loadAudio = SceneManager.LoadSceneAsync(AUDIO_SCENE_NAME, LoadSceneMode.Additive);
        if (RM.enemyManager == null) {
            loadEnemies = SceneManager.LoadSceneAsync(ENEMIES_SCENE_NAME, LoadSceneMode.Additive);
        }

        // Every operation runs this same handler, so each completion checks all pending loads.
        // Only the final completion finds them all done, and a load that was never started, left
        // null, counts as done.
        Action<AsyncOperation> loadingComplete = (op) => {
            if (loadAudio.isDone) {
                if (loadEnemies == null || loadEnemies.isDone) {
                    if (loadDebug == null || loadDebug.isDone) {
                        SetInitializationState(InitializationState.AdditionalScenesLoaded);
                    }
                }
            }
        };
        
        loadAudio.completed += loadingComplete;
        if (loadEnemies != null) {
            loadEnemies.completed += loadingComplete;
        }
        
        if (loadDebug != null) {
            loadDebug.completed += loadingComplete;
        }
        
        GameDataManager.ApplyShadowPrefs();
    }

    /// <summary>
    /// UpdateInitializationState calls this once, when the state is AdditionalScenesLoaded and just
    /// before it sets Complete.
    /// </summary>
    private void CompleteInitialization() {
        Singleton<Audio>.Instance.Initialize();
        
        ObjectManager.Instance.Reset();

        OnInitializationComplete?.Invoke();
    }

    private void InitializePlatform()
    {
    }

    private void FinalizePlatform()
    {
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        FinalizePlatform();
    }

    public bool IsLevelPlayedFromArchive()
    {
        return _levelPlayedFromArchive;
    }

    public void SetLevelPlayedFromArchive(bool val)
    {
        _levelPlayedFromArchive = val;
    }
    
    /// <summary>
    /// With a gamepad the cursor is always locked and hidden, whatever the argument. With a mouse
    /// the lock follows the argument, the system cursor stays hidden, and the in-game pointer shows
    /// only while unlocked.
    /// </summary>
    public void SetCursorLock(bool locked)
    {
        if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Gamepad) {
            Cursor.lockState = CursorLockMode.Locked;
            if (RM.Pointer != null) {
                RM.Pointer.Visible = false;
                Cursor.visible = false;
            }

            return;
        }
        else {
            Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
            if (RM.Pointer != null)
            {
                if (locked == false) {
                    RM.Pointer.Visible = true;
                    Cursor.visible = false;
                }
                else {
                    RM.Pointer.Visible = false;
                    Cursor.visible = false;
                }

                return;
            }   
        }
        
        // This line is reached only for a non-gamepad device when RM.Pointer is null. The system
        // cursor is then visible exactly when it is unlocked.
        if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Gamepad) {
            Cursor.visible = !locked;
        }
    }
    
    /// <summary>
    /// Returns whatever SetGameData stored. Calling Initialize here only starts startup if it has
    /// not begun yet.
    /// </summary>
    public GameData GetGameData()
    {
        Initialize();
        return _gameData;
    }
    
    public DialogueData GetDialogueData()
    {
        Initialize();
        return _dialogueData;
    }

    /// <summary>
    /// Builds one upper-case story asset ID per line, each followed by a newline. For example,
    /// assets "a" and "b" give "A\nB\n", and an empty list gives "".
    /// </summary>
    public string GetDialogueIDs() {
        Initialize();
        
        string toret = "";
        for (int i = 0; i < _dialogueData.storyAssets.Count; i++) {
            toret = toret + _dialogueData.storyAssets[i].ID.ToUpperInvariant()+"\n";
        }
        
        return toret;
    }

    /// <summary>
    /// Saves first, then records the archive flag and stops any stored setup. It starts
    /// LevelSetupRoutine with true as its restart argument whatever fromRestart holds. The routine
    /// then skips the post-level dialogue check and reuses a Player scene that is already loaded.
    /// </summary>
    public void PlayLevel(LevelData newLevel, bool fromArchive, bool fromRestart = false)
    {
        GameDataManager.SaveGame();
        
        _levelPlayedFromArchive = fromArchive;
        CancelLevelSetup();
        RM.acceptInput = true;
        _levelSetupCoroutine = StartCoroutine(LevelSetupRoutine(newLevel, null, true));
    }

    /// <summary>
    /// An ID missing from the level database only logs a warning and loads nothing. This overload
    /// forwards the callback and fromArchive, passes false for restart, and leaves RM.acceptInput
    /// unchanged.
    /// </summary>
    public void PlayLevel(string newLevelID, bool fromArchive, Action onLevelLoadComplete = null)
    {
        GameDataManager.SaveGame();
        
        _levelPlayedFromArchive = fromArchive;
        CancelLevelSetup();
        LevelData ld = _gameData.GetLevelData(newLevelID);
        if (ld) {
            StartCoroutine(LevelSetupRoutine(ld, onLevelLoadComplete, false, fromArchive));
        }
        else {
            Debug.LogWarning("Tried to load level with ID: "+newLevelID + " but it doesn't exist in Level Database");
        }
    }
    
    /// <summary>
    /// Continues the story at the current story level with the travel loading screen. The mission
    /// ID check below replaces that level for one mission.
    /// </summary>
    public void PlayCurrentLevelFromContinue() {
        MainMenu.Instance()._screenLoading.SetLoadingType(MenuScreenLoading.LoadingType.CharacterTravel);
        CancelLevelSetup();
        _levelPlayedFromArchive = false;
        CancelLevelSetup();
        RM.acceptInput = true;
        LevelData toPlay = _gameData.GetLevelData(_gameData.GetCurrentStoryLevel());
        // For this mission, continuing always restarts at its first level. Both conversation flags
        // of that level are cleared, so its dialogues play again.
        if (_gameData.GetCurrentStoryMission(false) == "M_MISSION12") {
            Debug.Log("In mission 12, forcing continue level to be the first one, no matter what.");
            toPlay = _gameData.GetMission("M_MISSION12").levels[0];
            GameDataManager.GetLevelStats(toPlay.levelID)._completedConversationBefore = false;
            GameDataManager.GetLevelStats(toPlay.levelID)._completedConversationAfter = false;
        }
        _levelSetupCoroutine = StartCoroutine(LevelSetupRoutine(toPlay));
    }

    /// <summary>
    /// Replays the current story level as a non-archive play, with the travel or normal loading
    /// screen.
    /// </summary>
    public void PlayCurrentLevel(bool useTravelLoad = true)
    {
        MainMenu.Instance()._screenLoading.SetLoadingType(useTravelLoad ? MenuScreenLoading.LoadingType.CharacterTravel : MenuScreenLoading.LoadingType.Normal);
        CancelLevelSetup();
        PlayLevel(_gameData.GetLevelData(_gameData.GetCurrentStoryLevel()), false);
    }
    /// <summary>
    /// GetNextArchiveLevel picks the level to play, and the archive flag is set.
    /// </summary>
    public void PlayNextArchiveLevel() {
        MainMenu.Instance()._screenLoading.SetLoadingType(MenuScreenLoading.LoadingType.Normal);
        CancelLevelSetup();
        PlayLevel(_gameData.GetNextArchiveLevel(), true);
    }

    /// <summary>
    /// Returns false when there is no next archive level, or when that level's archive is not
    /// unlocked.
    /// </summary>
    public bool GetIsNextArchiveLevelUnlocked() {
        LevelData ld = _gameData.GetNextArchiveLevel();
        if (ld == null) {
            return false;
        }
        if (_gameData.IsArchiveUnlockedForLevel(ld)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Input is re-enabled only when a stored routine is stopped, because the stopped routine may
    /// have disabled it partway through.
    /// </summary>
    public void CancelLevelSetup()
    {
        if (_levelSetupCoroutine != null)
        {
            StopCoroutine(_levelSetupCoroutine);
            RM.acceptInput = true;
        }
    }

    /// <summary>
    /// Setting the farthest level to -1 makes a win on level index 0 count as new progress in
    /// WinRoutine, since -1 &lt; 0. Any HubGate in the scene is refreshed before saving.
    /// </summary>
    public void AcceptCurrentMission()
    {
        GameDataManager.SetHubVariable(HUB_VARIABLE_MISSION_IN_PROGRESS, 1);
        GameDataManager.missionStats[GetGameData().GetCurrentStoryMission()].SetMissionInProgress(true);
        GameDataManager.missionStats[GetGameData().GetCurrentStoryMission()].SetFarthestLevel(-1);
        HubGate g = FindObjectOfType<HubGate>();
        if (g) {
            g.Refresh();
        }
        GameDataManager.SaveGame();
    }

    /// <summary>
    /// Goes through the string overload with no callback, so a hub level that loads this way runs
    /// its startup playlist.
    /// </summary>
    public void PlayCurrentMission() {
        PlayLevel(_gameData.GetCurrentStoryLevel(), false);
    }

    public void SetActionCompleted() {
        actionCompleted = true;
    }

    /// <summary>
    /// Runs each enabled action in turn and waits for its completion callback before moving to the
    /// next. Disabled actions are skipped and logged.
    /// </summary>
    public IEnumerator PlayHubActionPlaylist(HubActionPlaylist playlist) {
        actionCompleted = false;
        for (int i = 0; i < playlist.actionPlaylist.Length; i++) {
            if (playlist.actionPlaylist[i].GetActionState() == HubAction.ActionState.Enabled) {
                // The flag is cleared before Invoke, so an action that completes synchronously
                // inside Invoke leaves it true and the loop does not wait.
                actionCompleted = false;
                playlist.actionPlaylist[i].SetOnCompleteCallback(SetActionCompleted);
                playlist.actionPlaylist[i].GetAction().Invoke();
                while (!actionCompleted) {
                    yield return null;
                }
                Debug.Log("Playlist item complete: "+i);
            }
            else {
                Debug.Log("Playlist skipped item due to conditions not met: "+playlist.actionPlaylist[i].ID);
            }
        }
    }
    
    /// <summary>
    /// Compares the names of loaded scenes with the location's two scenes. If either is missing, or
    /// forceReload is set, it reloads the environment as the single scene and then adds the level
    /// scene.
    /// </summary>
    public IEnumerator LocationSetupRoutine(LocationData location, Action onLevelLoadComplete, bool forceReload)
    {
        MenuScreenLoading screenLoading = MainMenu.Instance()._screenLoading;

        Singleton<EnvironmentManager>.Instance.OnLoadLevel();
        screenLoading.SetUpMissionProgressBar(null, null);

        //check if location is already loaded and the right one; only load if mismatch
        bool environmentMatch = false;
        bool levelMatch = false;
        for(int i = 0; i < SceneManager.sceneCount; i++)
        {
            Debug.Log("the scene name is: "+SceneManager.GetSceneAt(i).name);
            Debug.Log("the scene path is: "+SceneManager.GetSceneAt(i).path);
            Debug.Log(" my env scene name is: "+location.ingameEnvironmentScene.SceneName);
            Debug.Log("Checking against: "+location.ingameEnvironmentScene.SceneName);
            Debug.Log("Checking against: "+location.ingameLevelScene.SceneName);
            if(SceneManager.GetSceneAt(i).name == location.ingameEnvironmentScene.SceneName)
            {
                environmentMatch = true;
                Debug.Log("Found env match: "+SceneManager.GetSceneAt(i).name);
            }
            if(SceneManager.GetSceneAt(i).name == location.ingameLevelScene.SceneName)
            {
                levelMatch = true;
                Debug.Log("Found level match: "+SceneManager.GetSceneAt(i).name);
            }
        }

        // A null scene reference, or one with a null or empty name, skips the load.
        if(((!environmentMatch || !levelMatch) || forceReload) && location.ingameEnvironmentScene != null && (location.ingameEnvironmentScene.SceneName!=null && location.ingameEnvironmentScene.SceneName!=""))
        {
            yield return StartCoroutine(LoadScene(location.ingameEnvironmentScene.SceneName, false, false, false));
        }

        // This runs between the two loads whether or not anything was reloaded.
        ObjectManager.Instance.Reset();

        if(((!environmentMatch || !levelMatch) || forceReload) && location.ingameLevelScene != null && (location.ingameLevelScene.SceneName!=null && location.ingameLevelScene.SceneName!=""))
        {
            // LoadSceneAdditive also does nothing when a scene of this name is already loaded.
            yield return StartCoroutine(LoadSceneAdditive(location.ingameLevelScene.SceneName, true));
        }

        if (onLevelLoadComplete != null)
        {
            onLevelLoadComplete();
        }
    }

    /// <summary>
    /// Finds the dialogues to play around the level. It may finish a mission by playing its closing
    /// dialogue and loading MissionCompleteScene, and it may play the opening dialogue. It then
    /// loads the level through either the hub branch or the combat branch.
    /// </summary>
    IEnumerator LevelSetupRoutine(LevelData newLevel, Action onLevelLoadComplete = null, bool fromRestart = false, bool fromArchive = false)
    {
        MainMenu mm = MainMenu.Instance();
        MenuScreenLoading screenLoading = mm._screenLoading;
        mm.SetState(MainMenu.State.None, fromRestart: fromRestart, fromArchive:fromArchive);
        
        Singleton<EnvironmentManager>.Instance.OnLoadLevel();

        // This is null when the level is not listed in any mission. In that case mission dialogue
        // overrides and the progress bar are skipped.
        LevelInformation levelInfo = _gameData.GetLevelInformation(newLevel);

        LevelStats levelStatsRef = GameDataManager.GetLevelStats(newLevel.levelID);
        string beforeLevelDialogue = newLevel.conversationBeforeLevel;
        if (levelInfo != null)
        {
            //override the dialogue if it has been specified by levels in mission
            MissionData md = _gameData.GetMission(levelInfo.missionID);
            // The first mission dialogue for this level index marked playBeforeLevel replaces the
            // level's own conversationBeforeLevel.
            for (int i = 0; i < md.missionDialogues.Count; i++)
            { 
                if (md.missionDialogues[i].levelIndex == levelInfo.levelIndex && md.missionDialogues[i].playBeforeLevel)
                {
                    beforeLevelDialogue = md.missionDialogues[i].dialogueID;
                    Debug.Log("Dialogue before level " + beforeLevelDialogue);

                    break;
                }
            }
            screenLoading.SetUpMissionProgressBar(newLevel, md);
        }
        else {
            screenLoading.SetUpMissionProgressBar(null, null);
        }
        
        bool resumingPostLevelDialog = false;
        // The first matching mission dialogue that does not play before the level replaces
        // conversationAfterLevel.
        string afterLevelDialogue = newLevel.conversationAfterLevel;
        if (levelInfo != null)
        {
            MissionData md = _gameData.GetMission(levelInfo.missionID);
            for (int i = 0; i < md.missionDialogues.Count; i++)
            { 
                if (md.missionDialogues[i].levelIndex == levelInfo.levelIndex && !md.missionDialogues[i].playBeforeLevel)
                {
                    afterLevelDialogue = md.missionDialogues[i].dialogueID;

                    break;
                }
            }
        }
        
        // This resumes a closing dialogue that is still pending. It happens only for a
        // non-restart, non-rush, non-archive play of a mission's last level that is already
        // completed but whose after-level conversation has not finished. An example is a player
        // who won that level before its ending conversation ran.
        if (!fromRestart && !LevelRush.IsLevelRush() && !Singleton<Game>.Instance.IsLevelPlayedFromArchive()) {
            if (afterLevelDialogue != "" && levelInfo != null) {
                if (levelInfo.order == LevelInformation.Order.LastLevel) {
                    if (levelStatsRef.GetCompleted()) {
                        if (!levelStatsRef.HasCompletedConversationAfter()) {
                            resumingPostLevelDialog = true;
                            GameConsole.CloseConsole();
                            Singleton<Audio>.Instance.StopAll(1f);

                            yield return StartCoroutine(LoadScene("DialogueScene", false));

                            Debug.Log("This level has a conversation after you play: " +
                                      afterLevelDialogue);
                            
                            //assume we're in the correct scene, post level dialogu scene
                            MainMenu.Instance().PlayDialogue(afterLevelDialogue, ((MenuScreenResults)MainMenu.Instance()._screenResults).OnEndingDialogueComplete);
                            // The callback clears this local flag, and the loop below checks it
                            // once per frame.
                            bool isPlayingDialogue = true;
                            MainMenu.Instance().PlayDialogue(afterLevelDialogue, ()=> {isPlayingDialogue = false;});
                            MainMenu.Instance()._screenLocation.Fade(true);
                            
                            while (isPlayingDialogue) {
                                yield return null;
                            }
                            
                            MainMenu.Instance().OnDialogueEnd();
                            
                            // These steps record the mission as finished only after the closing
                            // dialogue ends. WinRoutine defers this for a first win on a last
                            // level.
                            GameDataManager.GetLevelStats(newLevel.levelID).SetHasCompletedConversationAfter(true);
                            
                            LevelInformation data = Singleton<Game>.Instance.GetGameData()
                                .GetLevelInformation(newLevel);
                            GameDataManager.campaignStats[data.campaignID].SetFarthestMission(data.mission);
                            
                            GameDataManager.SetHubVariable(HUB_VARIABLE_MISSION_IN_PROGRESS, 0);
                            GameDataManager.missionStats[data.missionID].SetMissionInProgress(false);
                            GameDataManager.missionStats[data.missionID].SetFarthestLevel(data.levelIndex);
                            GameDataManager.missionStats[data.missionID].UnlockArchive();
                            
                            MainMenu.Instance().SetState(MainMenu.State.None); //remove loading screen
                            // The routine stops here, so neither the callback nor
                            // OnLevelLoadComplete runs on this path.
                            SceneManager.LoadScene("MissionCompleteScene");


                            //cancel rest of level setup
                            yield break;
                        }
                    }
                }
            }
        }

        //has a before level dialogue triggers
        if (beforeLevelDialogue != "" && !resumingPostLevelDialog && !Singleton<Game>.Instance.IsLevelPlayedFromArchive()) {
            // The opening dialogue plays on a final level, on a first visit, or when
            // GS.replayDialogues is set. It never plays during a level rush.
            if ((newLevel.isFinalLevel || !levelStatsRef.HasCompletedConversationBefore()) || GS.replayDialogues) {
                if (!LevelRush.IsLevelRush()) {
                    GameConsole.CloseConsole();
                    Singleton<Audio>.Instance.StopAll(1f);

                    yield return StartCoroutine(LoadScene("DialogueScene", false));

                    Debug.Log("This level has a conversation before you play: " + beforeLevelDialogue);
                    
                    bool isPlayingDialogue = true;
                    MainMenu.Instance().PlayDialogue(beforeLevelDialogue, ()=> {isPlayingDialogue = false;});
                    MainMenu.Instance()._screenLocation.Fade(true);
                    
                    while (isPlayingDialogue) {
                        yield return null;
                    }
                    
                    // The flag is set only after the dialogue ends, so a setup that is cancelled
                    // mid-dialogue shows it again next time.
                    levelStatsRef.SetHasCompletedConversationBefore(true);
                    
                    MainMenu.Instance().OnDialogueEnd();
                }
            }
        }

        if (resumingPostLevelDialog) {
            yield break; //no more level setup needed
        }
        // In the hub branch the environment replaces all scenes first, and the hub level scene is
        // then added. Input stays off until both have loaded.
        if (newLevel.type == LevelData.LevelType.Hub) {
            _waitForStaging = false;
            RM.acceptInput = false;
            RM.acceptInputPauseMenu = false;
            _levelSetup = false;
            
            _currentLevel = newLevel;

            yield return StartCoroutine(LoadScene(newLevel.environmentScene.SceneName, false, false, false));

            ObjectManager.Instance.Reset();

            yield return StartCoroutine(LoadSceneAdditive(newLevel.levelScene.SceneName));

            GameConsole.CloseConsole();

            _levelSetup = true;
            RM.acceptInput = true;
            RM.acceptInputPauseMenu = true;
            
            MainMenu.Instance()._screenMap.PPAnim.SetWeight(1f);

            mm.SetState(MainMenu.State.Map, true, false);

            // Without a callback, the current mission's startup playlist plays when the story
            // status is NoMission and the list is not empty. The map is then shown. With a
            // callback, the playlist is skipped.
            if (onLevelLoadComplete == null) {
                HubContentData cData = _gameData.GetMission(_gameData.GetCurrentStoryMission()).hubContentData;

                MainMenu.Instance().countdownText_Localized.SetKey(cData.countdownText);
                
                HubActionPlaylist actionPlaylist = cData.actionPlaylist;
                
                Debug.Log("Attempting to play playlist from "+_gameData.GetCurrentStoryMission()+". Current story status: "+_gameData.GetStoryStatus().ToString());
                
                if (_gameData.GetStoryStatus() == StoryStatus.NoMission && actionPlaylist.actionPlaylist.Length > 0) {
                    yield return StartCoroutine(PlayHubActionPlaylist(actionPlaylist)); ///play the startup playlist for the current mission
                }
                MainMenu.Instance()._screenLocation._bgManager.SetBGActive(false);
                
                MainMenu.Instance()._screenMap.PPAnim.SetWeight(0f, true);
                MainMenu.Instance().PauseGameNoStateChange();
                mm.SetState(MainMenu.State.Map, true, true);
                OnLevelLoadComplete?.Invoke();
            }
            else {
                MainMenu.Instance().PauseGameNoStateChange();
                onLevelLoadComplete();
                OnLevelLoadComplete?.Invoke();
            }
        }
        else {
            // In the combat branch the routine holds at staging until _waitForStaging is cleared
            // from outside.
            _waitForStaging = true;
            RM.acceptInput = false;
            RM.acceptInputPauseMenu = false;
            _levelSetup = false;
            
            _currentLevel = newLevel;

            _currentPlaythrough = new LevelPlaythrough(newLevel);

            // The time taken by the loads is later passed to the Player load as time already spent
            // loading.
            float startTime = Time.realtimeSinceStartup;

            Utils.ClearPreloadedObjectsFromResources();
            
            AudioObjectSplineMover.ReleaseAudioObjects();
            
            // Unlike the hub, the level scene replaces all scenes first, and the environment is
            // then added.
            yield return StartCoroutine(LoadScene(newLevel.levelScene.SceneName, false, true, false, fromRestart:fromRestart));
            yield return StartCoroutine(LoadSceneAdditive(newLevel.environmentScene.SceneName, false, false, fromRestart:fromRestart));

            FindObjectOfType<Setup>().SetSceneContents();

            DirectionalLightOverride dlOV = FindObjectOfType<DirectionalLightOverride>();
            if (dlOV != null) {
                dlOV.SunLight._canonicalRotation = dlOV.transform.rotation;
                dlOV.SunLight.SetCanonicalRotation();
            }

            // Loads the optional alternate environment, then activates whichever scene sits at
            // index 1 of the loaded-scene list.
            if(newLevel.environmentSceneAlt != null && newLevel.environmentSceneAlt.SceneName != "") {
                yield return StartCoroutine(LoadSceneAdditive(newLevel.environmentSceneAlt.SceneName, false, false, fromRestart:fromRestart));
                SetActiveScene(1);
            }
            
            ObjectManager.Instance.Reset();

            // A restart skips the accumulated-time argument that a fresh load passes.
            if (fromRestart) {
                yield return StartCoroutine(LoadSceneAdditive("Player", true, false, fromRestart:true)); // won't reload due to ref count
            }
            else {
                float toWait = Time.realtimeSinceStartup - startTime;

                yield return StartCoroutine(LoadSceneAdditive("Player", true, true, toWait));
            }
            
            GameConsole.CloseConsole();
            
            // Setup then waits for the UI, runs encounter setup and waits for ghost data before
            // prewarming pools.
            while (RM.ui == null) {
                yield return null;
            }

            EnemyEncounter[] encounters = FindObjectsOfType<EnemyEncounter>();
            for (int i = 0; i < encounters.Length; i++) {
                encounters[i].Setup();
            }
            
            yield return null;//wait a frame to ensure everything is loaded

            while (GhostPlayback.IsLoadingData) {
                yield return null;
            }
            
            
            //move prewarm candidates
            LevelData.ParticlePrewarmPair[] particlePrewarmCandidates = newLevel.particlePrewarmCounts;
            // Each listed particle and prefab is preloaded in its set count, so the pools are
            // filled before play begins.
            foreach (LevelData.ParticlePrewarmPair prewarmPair in particlePrewarmCandidates) {
                RM.exploder.PrewarmParticlePool(prewarmPair.particle, prewarmPair.count);
            }

            LevelData.PrefabPrewarmPair[] prefabPrewarmCandidates = newLevel.prefabPrewarmCounts;
            foreach (LevelData.PrefabPrewarmPair prefabPair in prefabPrewarmCandidates) {
                ObjectPool.Preload(prefabPair.prefab, prefabPair.count);
            }
            
            // From here on, Update may advance the timer, but only while the mech is alive.
            _levelSetup = true;

            if (newLevel.ambience != "") {
                Debug.Log("ambience: "+newLevel.ambience);
                AudioController.PlayAmbienceSound(newLevel.ambience);
            }

            // A shuffled level rush restarts the shuffle track only if it is not already playing.
            // Otherwise the level's own music resumes from its last timestamp.
            if (LevelRush.IsLevelRush() && LevelRush.GetShuffleMode()) {
                Singleton<Audio>.Instance.PlayMusic("MUSIC_GAMEPLAY_LEVELRUSH_SHUFFLE", Audio.AudioMusicPlaybackMode.PlayFromStartIfNotAlreadyPlaying);
            }
            else if (newLevel.music != "") {
                Singleton<Audio>.Instance.PlayMusic(newLevel.music, Audio.AudioMusicPlaybackMode.PlayFromLastTimestamp);
            }
            
            AudioObject music = AudioController.GetCurrentMusic();
            if (music) {
                music.transform.parent = MainMenu.Instance().transform;
            }

            // Time scale is 0 during staging. The loop ends only after SetWaitForStaging(false)
            // has been called and the menu is in Staging.
            mm.SetState(MainMenu.State.Staging, fromRestart: fromRestart);
            RM.time.SetTargetTimescale(0f);
            
            while (_waitForStaging || mm.GetCurrentState() != MainMenu.State.Staging) {
                yield return null;
            }
            //wait for mech to be setup before paying attention to user input; and make sure it has updated overdrive energy images
            yield return RM.mechController.ForceSetup();
            
            AudioController.Play("MECH_ENTER");

            RM.time.SetTargetTimescale(1f);
            
            mm.SetState(MainMenu.State.None, fromRestart: fromRestart); //default state constitutes playing gameplay

            // The playthrough is reset after staging, so time spent in staging is not counted.
            _currentPlaythrough.Reset();
            
            // A level rush carries its running timer into this level.
            if (LevelRush.IsLevelRush()) {
                _currentPlaythrough.SetLevelRushTimeMicroseconds(LevelRush.GetCurrentLevelRushTimerMicroseconds());

                if (LevelRush.IsHellRush()) {
                    if (!LevelRush.GetLevelRushDataByType(LevelRush.GetCurrentLevelRushType()).seenHellRushHint) {
                        // The hint card spawns until it is picked up. Its pickup callback marks
                        // the hint as seen and saves.
                        CardPickup.Spawn(Singleton<Game>.Instance.GetGameData().GetCard("TUTORIAL_MIRACLE"), RM.drifter.GetFeetPosition(), out CardPickup pickup, ()=> {
                            LevelRush.GetLevelRushDataByType(LevelRush.GetCurrentLevelRushType()).seenHellRushHint = true;
                            GameDataManager.SaveGame();
                        });
                    }
                }
            }
            
            RM.acceptInput = true;
            RM.acceptInputPauseMenu = true;
            
            OnLevelLoadComplete?.Invoke();
            
            m_autoWinFrames = 0;
        }
    }

    /// <summary>
    /// Only a valid scene is activated. EnvironmentManager then receives that scene's name.
    /// </summary>
    public void SetActiveScene(int activeSceneIndex)
    {
        var scene = SceneManager.GetSceneAt(activeSceneIndex); 
        if (scene.IsValid()) {
            SceneManager.SetActiveScene(scene);
            Singleton<EnvironmentManager>.Instance.SetActiveScene(scene.name);
        }
    }
    
    /// <summary>
    /// LevelSetupRoutine sets this to true for a combat level and to false for a hub.
    /// </summary>
    bool _waitForStaging = true;

    public void SetWaitForStaging(bool s)
    {
        _waitForStaging = s;
    }

    public LevelData GetCurrentLevel()
    {
        return _currentLevel;
    }

    public void OverrideCurrentLevel(LevelData ld) {
        _currentLevel = ld;
    }

    /// <summary>
    /// Returns None until a level has been set or overridden.
    /// </summary>
    public LevelData.LevelType GetCurrentLevelType()
    {
        if (_currentLevel != null)
        {
            return _currentLevel.type;
        }

        return LevelData.LevelType.None;
    }

    /// <summary>
    /// Matches by scene name against every loaded scene.
    /// </summary>
    private bool SceneLoaded(string scene) {
        for (int i = 0; i < SceneManager.sceneCount; ++i) {
            if (SceneManager.GetSceneAt(i).name == scene) {
                return true;
            }
        }

        return false;
    }
    
    public delegate void LoadCallback();

    /// <summary>
    /// Loads in Single mode unless neverReloadSameScene is set and the scene is already loaded. It
    /// shows the loading state, may lift it to None, and then runs the callback. Note that
    /// fromRestart defaults to true here.
    /// </summary>
    public IEnumerator LoadScene(string scene, bool neverReloadSameScene, bool liftScreenAfterLoad = true, bool enforceMinimumTime = true, LoadCallback callback = null, bool frontloadWait = false, bool fromRestart = true)
    {
        if ((neverReloadSameScene && !SceneLoaded(scene)) || !neverReloadSameScene) {
            MainMenu mm = MainMenu.Instance();
            MenuScreenLoading screenLoading = mm._screenLoading;

            mm.SetState(MainMenu.State.Loading, fromRestart:fromRestart);
            yield return StartCoroutine(screenLoading.LoadScene(scene, LoadSceneMode.Single, enforceMinimumTime, frontloadWait:frontloadWait));
            if (liftScreenAfterLoad)
            {
                mm.SetState(MainMenu.State.None, fromRestart:fromRestart);
            }
            if (callback != null) {
                callback();
            }
        }
    }
    
    /// <summary>
    /// Does nothing when a scene of that name is already loaded. Otherwise it enters the Loading
    /// state and loads additively through the loading screen.
    /// </summary>
    IEnumerator LoadSceneAdditive(string scene, bool liftScreenAfterLoad = true, bool enforceMinimumTime = true, float accumulatedLoadTime = 0, bool fromRestart = false)
    {
        if (!SceneLoaded(scene)) {
            MainMenu mm = MainMenu.Instance();
            MenuScreenLoading screenLoading = mm._screenLoading.GetComponent<MenuScreenLoading>();

            mm.SetState(MainMenu.State.Loading, fromRestart:fromRestart);
            yield return StartCoroutine(screenLoading.LoadScene(scene, LoadSceneMode.Additive, enforceMinimumTime, false, accumulatedLoadTime));
        }
    }

    /// <summary>
    /// This must be called before any level function uses _gameData. The dialogue data is
    /// initialized before startup begins.
    /// </summary>
    public void SetGameData(GameData gameData, DialogueData dialogueData)
    {
        _gameData = gameData;
        _dialogueData = dialogueData;
        _dialogueData.Initialize();
        Initialize();
    }

    string _lastMusicID = "";

    /// <summary>
    /// Startup advances every frame. Play-time counting and level timing run only after
    /// initialization is complete.
    /// </summary>
    void Update()
    {
        UpdateInitializationState();
        UpdatePlatform();

        if (!Initialized)
        {
            return;
        }

        if (MainMenu.Instance().GetCurrentState() != MainMenu.State.Loading &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.Title &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.TitleCard &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.LevelRush &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.LevelRushComplete &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.LevelRushCompleteFailed &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.None_NoPause &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.BlackScreen &&
            MainMenu.Instance().GetCurrentState() != MainMenu.State.Credits && 
            !LevelRush.IsLevelRush()) {
            // Unscaled time keeps play time counting while time scale is 0. For example, a 0.016 s
            // frame adds 16,000 µs. The excluded states above and level rush add nothing.
            GameDataManager.saveData._playTime += Utils.ConvertSeconds_FloatToMicroseconds(Time.unscaledDeltaTime);
        }

        if (_levelSetup) {
            if (RM.mechController && RM.mechController.GetIsAlive()) {
                _currentPlaythrough.Update(Utils.ConvertSecondsToMicroseconds(maxLevelTime));
            }
        }
    }

    /// <summary>
    /// Both timers read _currentPlaythrough directly.
    /// </summary>
    public long GetCurrentLevelTimerMicroseconds()
    {
        return _currentPlaythrough.GetCurrentTimeMicroseconds();
    }

    public long GetCurrentLevelTimerCentiseconds() {
        return _currentPlaythrough.GetCurrentTimeCentiseconds();
    }

    /// <summary>
    /// This formats with two fractional digits, and the millisecond version below uses three.
    /// </summary>
    public static string GetTimerFormatted(long timeInMicroSeconds) {
        return Utils.LongToTime(timeInMicroSeconds, "#0:00.00");
    }
    
    public static string GetTimerFormattedMillisecond(long timeInMicroSeconds) {
        return Utils.LongToTime(timeInMicroSeconds, "#0:00.000");
    }

    /// <summary>
    /// Saves, stops audio, then loads Menu only if it is not already loaded, keeping the loading
    /// screen up. The callback cancels Setup's menu coroutine and sets the target state.
    /// </summary>
    public void QuitToTitle(MainMenu.State targetState = MainMenu.State.Title) {

        GameDataManager.SaveGame();
        
        OnQuit();

        StartCoroutine(LoadScene("Menu", true, false, true, () => {
            FindObjectOfType<Setup>().CancelMenuStateCoroutine();
            MainMenu.Instance().SetState(targetState, true, true); 
        },true));
    }
    
    /// <summary>
    /// Unlike QuitToTitle, this path makes no save call before OnQuit.
    /// </summary>
    public void QuitToLastLevelSelected() {
        OnQuit();

        StartCoroutine(LoadScene("Menu", true, false, true, MainMenu.Instance().GoToLastLevelSelected, true));
    }

    /// <summary>
    /// Sound effects stop at once, music fades over 2 s, the screen goes black, and any stored
    /// level setup is stopped.
    /// </summary>
    private void OnQuit()
    {
        AudioController.StopCategory("SFX", 0.0f);
        Singleton<Audio>.Instance.StopMusic(2.0f);
        MainMenu.Instance().SetState(MainMenu.State.BlackScreen, true, true);

        CancelLevelSetup();
    }

    /// <summary>
    /// A level outside any mission counts as standalone. For the current mission, a first-time win
    /// is not standalone: for example, farthest 1 and index 2 gives false. Replaying the farthest
    /// level gives true only for a last or only level: for example, farthest 2 and index 2 as the
    /// last level gives true.
    /// </summary>
    public bool GetIsCurrentLevelStandalone() {
        GameData gd = Singleton<Game>.Instance.GetGameData();
        LevelInformation levelInformation = gd.GetLevelInformation(_currentLevel);

        if (levelInformation == null) //if we didn't play a level that belongs to a mission, then it is of standalone type always
            return true;

        if (gd.GetCurrentStoryMission() == levelInformation.missionID && (GameDataManager.missionStats[levelInformation.missionID].GetFarthestLevel() <= levelInformation.levelIndex)) {
            if (GameDataManager.missionStats[levelInformation.missionID].GetFarthestLevel() < levelInformation.levelIndex) {//first time experience earning it
                return false;
            }
            if (levelInformation.order == LevelInformation.Order.LastLevel || levelInformation.order == LevelInformation.Order.OnlyLevel) {
                return true;
            }
            else {
                return false;
            }
        }

        return true; //is standalone
    }

    /// <summary>
    /// Clears any alert, runs winAction, fades out everything except music over 3 s, and starts
    /// WinRoutine.
    /// </summary>
    public void OnLevelWin()
    {
        RM.alertManager?.ClearAlert();

        if (winAction != null) {
            winAction();
        }
        
        Singleton<Audio>.Instance.StopAllExceptMusic(3f);
        
        StartCoroutine(WinRoutine());
    }

    /// <summary>
    /// dev maps to 1 and false to 0. A normal win passes -1, the default.
    /// </summary>
    public void OnLevelWin_FROMDEBUG(bool dev) {
        RM.alertManager?.ClearAlert();

        if (winAction != null) {
            winAction();
        }
        
        Singleton<Audio>.Instance.StopAllExceptMusic(3f);

        StartCoroutine(WinRoutine(dev ? 1 : 0));
    }

    /// <summary>
    /// Picks the results mode, records the time, awards a medal, money and XP, writes the medal
    /// log, saves, and shows Results. It does not show Results for the "GREEN" playlist case or for
    /// unlisted levels.
    /// </summary>
    private IEnumerator WinRoutine(int fromDebug = -1) {

        // This path ends the win without results, medal or saving.
        if (GetCurrentLevel().sidequestGiver != null && GetCurrentLevel().sidequestGiver.ID == "GREEN" && storedPlaylistAction != null) { //is this a special scable level - in which case don't spawn the results - we're done
            
            storedPlaylistAction();
            storedPlaylistAction = null;

            yield break; //return since no post level spawn event
        }
        
        

        GameData gd = GetGameData();
        LevelInformation levelInformation = gd.GetLevelInformation(_currentLevel);
        
        MenuScreenResults sr = (MenuScreenResults) MainMenu.Instance()._screenResults;
        
        sr.SetMode(MenuScreenResults.Mode.WonStandaloneLevel);
        
        
        // An unlisted level only freezes time. Nothing is recorded and the state stays unchanged.
        if (levelInformation == null) {
            Debug.LogWarning("You just won an unlisted level");
            RM.time.SetTargetTimescale(0);
            
            yield break; //sequence completed
        }

        //if we're in archive, skip everything else, as we don't care
        if (IsLevelPlayedFromArchive() || levelInformation == null) {
            sr.SetMode(MenuScreenResults.Mode.WonStandaloneLevel);
        }
        else if (!LevelRush.IsLevelRush() && gd.GetCurrentStoryMission() == levelInformation.missionID)  {
            if (GameDataManager.missionStats[levelInformation.missionID].GetFarthestLevel() <= levelInformation.levelIndex) {
                if (GameDataManager.missionStats[levelInformation.missionID].GetFarthestLevel() < levelInformation.levelIndex) {
                    // A first win on a mission's last level leaves progress unchanged here. The
                    // closing dialogue in LevelSetupRoutine records it.
                    if (levelInformation.order == LevelInformation.Order.LastLevel || levelInformation.order == LevelInformation.Order.OnlyLevel) {
                        Debug.Log("Delaying till after conversation");
                        sr.SetMode(MenuScreenResults.Mode.WonStoryMission);
                    }
                    else {
                        GameDataManager.missionStats[levelInformation.missionID].SetMissionInProgress(true);
                        GameDataManager.missionStats[levelInformation.missionID].SetFarthestLevel(levelInformation.levelIndex);
                        sr.SetMode(MenuScreenResults.Mode.WonStoryLevel);
                        Debug.Log("You won a story level.");
                        
                    }
                }
                else {
                    Debug.Log("The player replayed the latest level. They should be able to advance, but they didn't make progress per se.");
                    if (levelInformation.order == LevelInformation.Order.LastLevel || 
                        levelInformation.order == LevelInformation.Order.OnlyLevel) {
                        Debug.Log("This means they just replayed the last level of a mission. Don't let them advance, just send them back.");
                        sr.SetMode(MenuScreenResults.Mode.WonStoryMission);
                    }
                    else {
                        GameDataManager.missionStats[levelInformation.missionID].SetMissionInProgress(true);
                        GameDataManager.missionStats[levelInformation.missionID].SetFarthestLevel(levelInformation.levelIndex);
                        sr.SetMode(MenuScreenResults.Mode.WonStoryLevel);
                        
                    }
                }
            }
            else {
                // The mode stays WonStandaloneLevel.
                Debug.Log("This must be a past level. You're fine. Don't need to do anything.");
            }
        }
        else {
            // This branch is also taken in a level rush, and it sets only the mode.
            Debug.Log("This level isn't from the current mission. You can do nothing.");
            if (levelInformation.order == LevelInformation.Order.LastLevel || levelInformation.order == LevelInformation.Order.OnlyLevel) {
                sr.SetMode(MenuScreenResults.Mode.WonStoryMission);
            }
            else {

                sr.SetMode(MenuScreenResults.Mode.WonStoryLevel);
            }
        }

        long completionTimeCentiseconds = _currentPlaythrough.GetCurrentTimeCentiseconds();
        long completionTimeMicroseconds = _currentPlaythrough.GetCurrentTimeMicroseconds();
        if (!LevelRush.IsLevelRush()) {
            // A normal win records the real time. Debug wins go through the clamp below.
            if (fromDebug < 0) {
                GameDataManager.levelStats[_currentLevel.levelID].UpdateTimeMicroseconds(completionTimeMicroseconds);
            }
            else {
                // A dev win records the dev time minus 0.01 s. A non-dev debug win raises a time
                // at or under ace up to the ace time. For example, with ace at 30 s, a 25 s run
                // records 30 s, while a 40 s run records 40 s.
                float force = fromDebug > 0 ? _currentLevel.GetTimeDev() - 0.01f : _currentLevel.GetTimeAce();
                if (completionTimeCentiseconds <= Utils.ConvertSeconds_FloatToCentiseconds(force) || fromDebug > 0) {
                    completionTimeCentiseconds = Utils.ConvertSeconds_FloatToCentiseconds(force);
                    completionTimeMicroseconds = Utils.ConvertSeconds_FloatToMicroseconds(force);
                }

                GameDataManager.levelStats[_currentLevel.levelID].UpdateTimeMicroseconds(completionTimeMicroseconds);
            }

            // The playthrough is stored with the level's stats.
            GameDataManager.levelStats[_currentLevel.levelID].SetLastPlaythrough(_currentPlaythrough);//store last experience in case we got evcited
        }
        else {
            // In a level rush the time feeds the rush timer, and in a hell rush the current health
            // is also kept.
            LevelRush.UpdateLevelRushTimerMicroseconds(completionTimeMicroseconds);
            if (LevelRush.IsHellRush()) {
                LevelRush.SetHellRushHealth(RM.mechController.currentHealth);
            }
        }
        
        // Thresholds are inclusive, and the values mirror the Medal enum. For example, with ace at
        // 30.00 s (3000 cs), a 30.80 s run (3080 cs) earns gold. Since 3080 - 3000 = 80 < 100, it
        // is also a near miss.
        int medalAchieved = 1;
        bool awardedMedalNearMiss = false;
        int moneyReward = 0;

        if (completionTimeCentiseconds <= Utils.ConvertSeconds_FloatToCentiseconds(_currentLevel.GetTimeAce())) {
            medalAchieved = 4;
        }
        else if (completionTimeCentiseconds <= Utils.ConvertSeconds_FloatToCentiseconds(_currentLevel.GetTimeGold())) {
            medalAchieved = 3;
            if (completionTimeCentiseconds - Utils.ConvertSeconds_FloatToCentiseconds(_currentLevel.GetTimeAce()) <
                GAME_MEDAL_NEARMISS_CENTISECONDS) {
                awardedMedalNearMiss = true;
            }
        }
        else if (completionTimeCentiseconds <= Utils.ConvertSeconds_FloatToCentiseconds(_currentLevel.GetTimeSilver())) {
            medalAchieved = 2;
            if (completionTimeCentiseconds - Utils.ConvertSeconds_FloatToCentiseconds(_currentLevel.GetTimeGold()) <
                GAME_MEDAL_NEARMISS_CENTISECONDS) {
                awardedMedalNearMiss = true;
            }
        }
        else {
            medalAchieved = 1;
        }

        //not Free Range or Level Rush
        if (!LevelRush.IsLevelRush()) {

            // Medal, money and XP are only changed outside a level rush.
            int previouslyAchieved = GameDataManager.levelStats[_currentLevel.levelID].GetMedalAchieved();

            if (_currentLevel.isSidequest) {
                // A sidequest level grants 4 XP on every win, before the check for a better medal.
                GameDataManager.levelStats[_currentLevel.levelID].RewardInsightXp(4);
            }

            // Money pays every tier between the old medal and the new one. For example, going from
            // bronze (1) to ace (4) pays silver + gold + ace.
            if (medalAchieved > previouslyAchieved) {
                //add money
                if (medalAchieved == 4) {
                    if (previouslyAchieved == 3) { //was previously gold
                        moneyReward += gd.moneyAce;
                    }
                    else if (previouslyAchieved == 2) { //was previously silver
                        moneyReward += gd.moneyGold + gd.moneyAce;
                    }
                    else if (previouslyAchieved == 1) { //was previously bronze
                        moneyReward += gd.moneySilver + gd.moneyGold + gd.moneyAce;
                    }
                    else if (previouslyAchieved <= 0) { //was never beaten
                        moneyReward += gd.moneyBronze + gd.moneySilver + gd.moneyGold + gd.moneyAce;
                    }
                }
                else if (medalAchieved == 3) {
                    if (previouslyAchieved == 2) { //was previously silver
                        moneyReward += gd.moneyGold;
                    }
                    else if (previouslyAchieved == 1) { //was previously bronze
                        moneyReward += gd.moneySilver + gd.moneyGold;
                    }
                    else if (previouslyAchieved <= 0) { //was never beaten
                        moneyReward += gd.moneyBronze + gd.moneySilver + gd.moneyGold;
                    }
                }
                else if (medalAchieved == 2) {
                    if (previouslyAchieved == 1) { //was previously bronze
                        moneyReward += gd.moneySilver;
                    }
                    else if (previouslyAchieved == 0) { //was never beaten
                        moneyReward += gd.moneyBronze + gd.moneySilver;
                    }
                }
                else if (medalAchieved == 1) {
                    moneyReward += gd.moneyBronze;
                }

                // The rank is read before and after the medal is stored, so the results screen can
                // show the change.
                int prevRank = Singleton<Game>.Instance.GetGameData().GetNeonRankForDisplay();

                GameDataManager.levelStats[_currentLevel.levelID].SetMedalAchieved(medalAchieved);
                GameDataManager.levelStats[_currentLevel.levelID].RewardInsightXp(medalAchieved);

                           int newRank = Singleton<Game>.Instance.GetGameData().GetNeonRankForDisplay();

                ((MenuScreenResults)MainMenu.Instance()._screenResults)
                    .SetMedal(
                        medalAchieved,
                        GameDataManager.levelStats[_currentLevel.levelID]._insightXp - GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue,
                        GameDataManager.levelStats[_currentLevel.levelID].GetInsightLevel(GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue),
                        prevRank,
                        newRank,
                        previouslyAchieved, awardedMedalNearMiss);
                
                GameDataManager.saveData.ModifyMoneySidequest(moneyReward);

                if (medalAchieved == 4) {
                    Achievements.IncrementAceMedals();
                }
            }
            else {
                // With no better medal, 0 XP is awarded and the results screen gets medal 0.
                GameDataManager.levelStats[_currentLevel.levelID].RewardInsightXp(0);
                ((MenuScreenResults)MainMenu.Instance()._screenResults)
                    .SetMedal(0, 1, GameDataManager.levelStats[_currentLevel.levelID].GetInsightLevel(GameDataManager.levelStats[_currentLevel.levelID]._insightXpLastValue), 0, 0, previouslyAchieved, awardedMedalNearMiss);
            }

            // Lore money is paid on every non-rush win, whether or not the medal improved.
            if (_currentLevel.reward_loreMoney > 0) {
                GameDataManager.saveData.ModifyMoneyLore(_currentLevel.reward_loreMoney);
            }
        }
    

        // Each non-rush win appends one line to medallog.txt under persistentDataPath in a folder
        // named for the Steam ID, or "NOUSERNAME". The line holds the level ID, time in seconds,
        // silver, gold and ace times, medal and insight level, separated by spaces.
        if (!LevelRush.IsLevelRush()) {
            //log progress
            string username = "NOUSERNAME";
            if (Application.isPlaying && SteamManager.Initialized) {
                // Any exception from the Steam calls is swallowed, and the default folder name is
                // kept.
                try {
                    SteamUser.BLoggedOn();
                    username = SteamUser.GetSteamID().ToString();
                }
                catch {
                }
            }

            string logPath = Path.GetFullPath(Application.persistentDataPath) + Path.DirectorySeparatorChar + username +
                             Path.DirectorySeparatorChar + "medallog.txt";

            string textToWrite = _currentLevel.levelID + " " +
                                 Utils.ConvertMicrosecondsToSeconds_Float(completionTimeMicroseconds) + " " +
                                 _currentLevel.GetTimeSilver() + " " +
                                 _currentLevel.GetTimeGold() + " " +
                                 _currentLevel.GetTimeAce() + " " + medalAchieved
                                 + " " + GameDataManager.levelStats[_currentLevel.levelID].GetInsightLevel()
                                 + Environment.NewLine;

            // Both calls need the per-user folder to exist already, since File.WriteAllText and
            // File.AppendAllText do not create directories.
            if (File.Exists(logPath))
                File.AppendAllText(logPath, textToWrite);
            else
                File.WriteAllText(logPath, textToWrite);
        }

        // The save runs after every stat, money and medal change above.
        GameDataManager.SaveGame();

        Achievements.Sync100PercentAchievement();

        if (_currentLevel.isSidequest) {
            Achievements.SyncCharacterQuests(true, _currentLevel.sidequestGiver);
        }
        
        Singleton<Audio>.Instance.StopAllExceptMusic(0f);
        
        // Everything except music stops at once before Results is shown.
        MainMenu.Instance().SetState(MainMenu.State.Results);

        yield return null;
    }

    /// <summary>
    /// Kills are ignored until the first combat level has created a playthrough.
    /// </summary>
    public void OnEnemyKill(BaseDamageable.DamageableType enemyType)
    {
        if (_currentPlaythrough != null) {
            _currentPlaythrough.OnEnemyKill(enemyType);
        }
    }

    /// <summary>
    /// Moves at most one step per frame. Loading states are left only by their callbacks, while the
    /// loaded states start the next load.
    /// </summary>
    void UpdateInitializationState()
    {
        switch (_initializationState) {
            case InitializationState.PrefsLoaded:
                Singleton<GameInput>.Instance.Initialize();

                AsyncOperation loadMenuHolder = SceneManager.LoadSceneAsync(MENU_SCENE_NAME, LoadSceneMode.Additive);
                loadMenuHolder.completed += (load) => {
                    SetInitializationState(InitializationState.MenuHolderLoaded);
                };
                
                // Leaving PrefsLoaded stops this case from starting a second menu load on the next
                // frame.
                SetInitializationState(InitializationState.MenuHolderLoading);
                break;
            case InitializationState.MenuHolderLoaded:
                // The state is set before LoadGame, so a callback that runs synchronously is not
                // overwritten back to SaveDataLoading.
                SetInitializationState(InitializationState.SaveDataLoading);

                GameDataManager.LoadGame(() => {
                    SetInitializationState(InitializationState.SaveDataLoaded);
                });
                break;
            case InitializationState.SaveDataLoaded:
                OnGameDataLoaded();
                
                SetInitializationState(InitializationState.AdditionalScenesLoading);
                break;
            case InitializationState.AdditionalScenesLoaded:
                CompleteInitialization();
                SetInitializationState(InitializationState.Complete);
                break;
        }
    }

    /// <summary>
    /// Saves on quit only in the gameplay and menu states listed, and only when save data exists.
    /// </summary>
    void OnApplicationQuit()
    {
        if((MainMenu.Instance().GetCurrentState() == MainMenu.State.Map || MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging || MainMenu.Instance().GetCurrentState() == MainMenu.State.None || MainMenu.Instance().GetCurrentState() == MainMenu.State.LocationMapTransition || MainMenu.Instance().GetCurrentState() == MainMenu.State.Location || MainMenu.Instance().GetCurrentState() == MainMenu.State.Mission || MainMenu.Instance().GetCurrentState() == MainMenu.State.GlobalNeonScore || MainMenu.Instance().GetCurrentState() == MainMenu.State.Pause)) { 
            if (GameDataManager.saveData != null) {
                GameDataManager.SaveGame();
            }
        }
    }

    /// <summary>
    /// Uses the same states as quitting, but saves only when focus is lost.
    /// </summary>
    void OnApplicationFocus(bool hasFocus) {
        if((MainMenu.Instance().GetCurrentState() == MainMenu.State.Map || MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging || MainMenu.Instance().GetCurrentState() == MainMenu.State.None || MainMenu.Instance().GetCurrentState() == MainMenu.State.LocationMapTransition || MainMenu.Instance().GetCurrentState() == MainMenu.State.Location || MainMenu.Instance().GetCurrentState() == MainMenu.State.Mission || MainMenu.Instance().GetCurrentState() == MainMenu.State.GlobalNeonScore || MainMenu.Instance().GetCurrentState() == MainMenu.State.Pause)) { 
            if (GameDataManager.saveData != null) {
                if (!hasFocus) {
                    GameDataManager.SaveGame();
                }
            } 
        }
    }

    void UpdatePlatform() {
    }

    int m_autoWinFrames;
}
