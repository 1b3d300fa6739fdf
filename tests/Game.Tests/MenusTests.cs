/*
 * Drives the game's menus end to end as xUnit tests: each test boots the game, sets saved
 * progress, then presses input actions or invokes button click handlers directly and steps the
 * engine loop until it can assert on menu state, the visible screen and game data. The helpers
 * share the MainMenu instance and the GameInput singleton, and they build on each other. Tap gives
 * one frame with an action held and one after release. PlaceFloor registers how a level's scene is
 * built, IntoPlay goes from staging to live play, and WinThenWaitFor walks into the gate to the
 * results. GameHarness.Boot has to come first, and PlaceFloor has to be registered before the
 * level it names is played.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenusTests
{
    /// <summary>
    /// Re-fetched on every access, so after each Boot it refers to whatever MainMenu.Instance()
    /// returns at that moment rather than to an instance cached by an earlier test.
    /// </summary>
    static MainMenu Menu => MainMenu.Instance();

    internal static void Tap(GameInput.GameActions action)
    {
        // The action is looked up by the enum member's name, so each GameActions name must match
        // an action in the controls; the true argument makes a missing name throw instead of
        // returning null.
        InputAction input = Singleton<GameInput>.Instance.Controls.FindAction(action.ToString(), true);
        // A step after the press and another after the release put the held state and the release
        // on separate frames, so the menus see a full tap rather than both changes in one frame.
        input.Press(null);
        EngineLoop.Step();
        input.Release();
        EngineLoop.Step();
    }

    // Boots with the first mission reached (farthest mission index) and opens the campaign list.
    static void BootToCampaigns(int farthestMission)
    {
        // Every test that touches the menus boots this way first, each time with the folder that
        // NewDataFolder returns.
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The farthest mission index counts from zero and -1 means none reached:
        // LevelsLockUntilTheirMissionIsReached expects farthestMission + 1 mission buttons, so -1
        // lists none and 1 lists two.
        GameDataManager.campaignStats["C_MAINQUEST"].SetFarthestMission(farthestMission);
        Menu.SetState(MainMenu.State.Campaign);
        // Five frames let the campaign screen come up before callers look at it.
        EngineLoop.Run(5);
    }

    static T[] Shown<T>(MenuScreen screen) where T : MenuButtonLockable
    {
        // With includeInactive false, Unity returns only buttons whose objects are active in the
        // hierarchy, so hidden or locked-away entries are not counted.
        return screen.GetComponentsInChildren<T>(false);
    }

    // The level's scene as a level designer placed it: its Setup and a floor under the start, and if asked
    // the finish gate 30 m ahead, then whatever place adds.
    internal static void PlaceFloor(string levelID, bool gate = false, Action place = null)
    {
        // Only registers the builder under levelID; the lambda's objects are made later, once the
        // scene for that level is built, which is why callers register it before playing the
        // level.
        SceneManager.RegisterBuilder(levelID, scene =>
        {
            EngineLoop.FillBlanks(new GameObject("Setup").AddComponent<Setup>().gameObject);
            BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
            // A 200 by 200 m slab 1 m thick centred at y -1.5, so its top face sits at y -1.0,
            // under the player's start at the origin.
            floor.size = new Vector3(200f, 1f, 200f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            if (gate)
            {
                LevelGate levelGate = new GameObject("LevelGate").AddComponent<LevelGate>();
                // 30 m along +z, the direction that holding MoveVertical at 1 drives the player,
                // as the pause test's z > 1 check after 20 frames shows.
                levelGate.transform.position = new Vector3(0f, 0f, 30f);
                // The gate's own collider is a trigger, while the Barrier child below is a
                // separate non-trigger collider held in _collider.
                levelGate.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                levelGate._collider = new GameObject("Barrier").AddComponent<BoxCollider>();
                // Passing false keeps the Barrier's local position at zero, so it sits exactly at
                // the gate 30 m out rather than keeping its world position at the origin.
                levelGate._collider.transform.SetParent(levelGate.transform, false);
                EngineLoop.FillBlanks(levelGate.gameObject);
                new GameObject("Enemy Encounter").AddComponent<EnemyEncounter>();
            }
            // The caller's extra objects are placed after the floor and gate, so they can rely on
            // those existing in the scene.
            place?.Invoke();
        });
    }

    // Walks into the level's gate and waits on the results until the given button is offered.
    internal static void WinThenWaitFor(MenuButtonHolder offered)
    {
        InputAction forward = Singleton<GameInput>.Instance.Controls.FindAction(GameInput.GameActions.MoveVertical.ToString(), true);
        // Forward is held, not tapped, and stays at 1 until the results state is reached or 300
        // waits pass.
        forward.SetValue(1f, null);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.Results, 300);
        // Forward is released before waiting on the results, so the held value does not carry into
        // the next level that Continue plays.
        forward.SetValue(0f, null);
        // Waits, within 1500, until both RM.acceptInput holds and the given button's object is
        // active, so the caller can click it at once.
        GameHarness.RunUntil(() => RM.acceptInput && offered.gameObject.activeSelf, 1500);
    }

    // From the level's staging screen into play with the start input.
    internal static void IntoPlay()
    {
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.Staging);
        Tap(GameInput.GameActions.Start);
        // Play counts as started only when no menu state is active and RM.acceptInput holds; state
        // None alone is not enough.
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.None && RM.acceptInput);
    }

    // Boots with the given farthest mission and plays the level: from the mission's level list (its first
    // level, with the start input) or else straight through Game.PlayLevel.
    static void BootAndPlay(int farthestMission, string levelID, string fromMissionList = null)
    {
        BootToCampaigns(farthestMission);
        PlaceFloor(levelID);
        // On the mission-list path the Start tap plays the list's first level, so levelID has to
        // be that first level for the floor registered just above to be the one built.
        if (fromMissionList != null)
        {
            Menu.SelectCampaign("C_MAINQUEST");
            Menu.SelectMission(fromMissionList);
            EngineLoop.Run(5);
            Tap(GameInput.GameActions.Start);
        }
        else
        {
            // The direct path passes false here, whereas the sidequest test passes true for a
            // sidequest played on its own.
            Singleton<Game>.Instance.PlayLevel(levelID, false);
        }
        IntoPlay();
    }

    /// <summary>
    /// Returns null for a hidden button, so a chained GetComponent call then throws and fails the
    /// test instead of clicking a button the player could not see.
    /// </summary>
    static GameObject Shown(GameObject button) => button.activeSelf ? button : null;

    [Fact]
    public void CampaignMissionLevelStagingIntoTheLevel()
    {
        // With farthest mission 0 exactly one mission is listed, and its index text reads "1".
        BootToCampaigns(0);
        Assert.Equal(Menu._screenCampaigns, Menu.CurrentActiveMenuScreen);
        Shown<MenuButtonCampaign>(Menu._screenCampaigns).First()._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.Mission, Menu.GetCurrentState());
        MenuButtonMission mission = Shown<MenuButtonMission>(Menu._screenMission).Single();
        Assert.Equal("1", mission._textMissionIndex.text);

        mission._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.Level, Menu.GetCurrentState());
        MenuButtonLevel[] levels = Shown<MenuButtonLevel>(Menu._screenLevel);
        Assert.Equal(new[] { "TUT_MOVEMENT", "TUT_SHOOTINGRANGE" }, levels.Select(l => l.GetLevelData().levelID));
        Assert.All(levels, l => Assert.False(l.GetLocked()));

        // Clicking the second level shows it in the inspector, and the first Start tap below
        // leaves the state at Level; only the second tap moves on to Staging.
        levels[1]._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal("TUT_SHOOTINGRANGE", Menu._screenInspector.GetSidequest().levelID);
        Tap(GameInput.GameActions.Start);
        Assert.Equal(MainMenu.State.Level, Menu.GetCurrentState());
        Tap(GameInput.GameActions.Start);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.Staging);
        Assert.Equal(Menu._screenStaging, Menu.CurrentActiveMenuScreen);
        // A third Start, on the staging screen, goes into play, and the level then running is the
        // one chosen in the list.
        Tap(GameInput.GameActions.Start);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.None && RM.acceptInput);
        Assert.Equal("TUT_SHOOTINGRANGE", Singleton<Game>.Instance.GetCurrentLevel().levelID);
    }

    // A mission not reached is not listed; a level of a mission not reached and not completed is locked and
    // its button opens nothing (the list's first level is shown in the inspector either way).
    [Theory]
    [InlineData(-1, "M_MISSION1", true)]
    [InlineData(0, "M_MISSION2", true)]
    [InlineData(1, "M_MISSION2", false)]
    public void LevelsLockUntilTheirMissionIsReached(int farthestMission, string missionID, bool locked)
    {
        // The rows trace as follows: -1 lists no missions and M_MISSION1's level is locked; 0
        // lists one and M_MISSION2's is locked; 1 lists two and M_MISSION2's is open.
        BootToCampaigns(farthestMission);
        Menu.SelectCampaign("C_MAINQUEST");
        EngineLoop.Run(5);
        Assert.Equal(farthestMission + 1, Shown<MenuButtonMission>(Menu._screenMission).Length);

        // SelectMission is called even for a mission that is not listed, so the level screen can
        // be checked for an unreached mission.
        Menu.SelectMission(missionID);
        EngineLoop.Run(5);
        MenuButtonLevel level = Shown<MenuButtonLevel>(Menu._screenLevel).Last();
        // Read before the click, so that a locked button's click can be shown to leave the
        // inspector on the list's first level.
        LevelData first = Menu._screenInspector.GetSidequest();
        Assert.Equal(locked, level.GetLocked());
        Assert.Equal(!locked, level._button.interactable);
        level._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(locked ? first : level.GetLevelData(), Menu._screenInspector.GetSidequest());
    }

    [Fact]
    public void BackButtonReturnsOneScreenAtATime()
    {
        BootToCampaigns(0);
        Menu.SelectCampaign("C_MAINQUEST");
        Menu.SelectMission("M_MISSION1");
        EngineLoop.Run(5);
        // From the level list, each cancel goes back one state: Level to Mission, then to
        // Campaign, then to Title. After three more frames the new screen must be visible.
        foreach (MainMenu.State back in new[] { MainMenu.State.Mission, MainMenu.State.Campaign, MainMenu.State.Title })
        {
            Tap(GameInput.GameActions.UICancel);
            Assert.Equal(back, Menu.GetCurrentState());
            EngineLoop.Run(3);
            Assert.True(Menu.CurrentActiveMenuScreen.GetIsVisible());
        }
        // At the title a further cancel has nowhere to go back to, and the state stays Title.
        Tap(GameInput.GameActions.UICancel);
        Assert.Equal(MainMenu.State.Title, Menu.GetCurrentState());
    }

    [Fact]
    public void PauseStopsTheLevelResumeRunsItAndRestartReplaysIt()
    {
        BootAndPlay(-1, "GRID_PORT");
        Game game = Singleton<Game>.Instance;
        InputAction forward = Singleton<GameInput>.Instance.Controls.FindAction(GameInput.GameActions.MoveVertical.ToString(), true);
        forward.SetValue(1f, null);
        // Twenty frames of forward move the player more than 1 m along z before pausing.
        EngineLoop.Run(20);
        forward.SetValue(0f, null);
        Assert.True(RM.drifter.transform.position.z > 1f);

        Tap(GameInput.GameActions.Pause);
        Assert.Equal(MainMenu.State.Pause, Menu.GetCurrentState());
        Assert.Equal(Menu._screenPause, Menu.CurrentActiveMenuScreen);
        // The timer is read at the pause and must be unchanged 30 frames later, while the time
        // scale is 0.
        long paused = game.GetCurrentLevelTimerMicroseconds();
        EngineLoop.Run(30);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(paused, game.GetCurrentLevelTimerMicroseconds());

        // The same Pause action also resumes: after it the state is None, the time scale is 1 and
        // the timer has moved past the paused reading.
        Tap(GameInput.GameActions.Pause);
        EngineLoop.Run(30);
        Assert.Equal(MainMenu.State.None, Menu.GetCurrentState());
        Assert.Equal(1f, Time.timeScale);
        long resumed = game.GetCurrentLevelTimerMicroseconds();
        Assert.True(resumed > paused);

        Tap(GameInput.GameActions.Pause);
        // Restart is clicked on the pause screen, and the replay starts again through staging,
        // which IntoPlay passes.
        Menu._screenPause._buttonRestartLevel.GetComponent<Button>().onClick.Invoke();
        IntoPlay();
        Assert.Equal("GRID_PORT", game.GetCurrentLevel().levelID);
        // After the replay the player is back at z 0, compared to 2 decimal places, and the timer
        // is below its value before the restart.
        Assert.Equal(0f, RM.drifter.transform.position.z, 2);
        Assert.True(game.GetCurrentLevelTimerMicroseconds() < resumed);
    }

    // A sidequest played on its own offers the sidequest store from the pause screen.
    [Fact]
    public void PauseOffersTheSidequestStoreForASidequest()
    {
        BootToCampaigns(-1);
        PlaceFloor("SIDEQUEST_RED_1");
        // True here, where the level is played as a sidequest on its own; the other direct plays
        // pass false.
        Singleton<Game>.Instance.PlayLevel("SIDEQUEST_RED_1", true);
        IntoPlay();
        Tap(GameInput.GameActions.Pause);
        // Shown makes the test fail if the pause screen hides the shop button for this sidequest.
        Shown(Menu._screenPause._buttonShop).GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.StoreSidequest, Menu.GetCurrentState());
        Assert.True(Menu._screenInventory.GetIsVisible());
    }

    // Winning the mission's first level offers Continue, which plays the next; winning its last level offers
    // Finish mission, which plays the conversation after it and then the mission-complete scene.
    [Fact]
    public void TheResultsContinueToTheNextLevelAndFinishTheMission()
    {
        BootToCampaigns(-1);
        Game game = Singleton<Game>.Instance;
        game.AcceptCurrentMission();
        foreach (string levelID in new[] { "TUT_MOVEMENT", "TUT_SHOOTINGRANGE" })
        {
            // Both levels' before-conversations are marked done, and each gets a floor with a
            // gate, so each can be walked through to its results screen.
            GameDataManager.GetLevelStats(levelID).SetHasCompletedConversationBefore(true);
            PlaceFloor(levelID, gate: true);
        }
        MenuScreenResults results = (MenuScreenResults)Menu._screenResults;
        Menu.SelectLevel("TUT_MOVEMENT");
        IntoPlay();
        // The first level's results offer Continue and not Finish mission.
        WinThenWaitFor(results._buttonContine);
        Assert.False(results._buttonFinishMission.gameObject.activeSelf);

        // Continue plays the second level, which passes through staging again.
        results._buttonContine.ButtonRef.onClick.Invoke();
        IntoPlay();
        Assert.Equal("TUT_SHOOTINGRANGE", game.GetCurrentLevel().levelID);
        WinThenWaitFor(results._buttonFinishMission);
        Assert.False(results._buttonContine.gameObject.activeSelf);
        results._buttonFinishMission.ButtonRef.onClick.Invoke();
        // Finish mission starts a dialogue. StoryTests.AdvanceToEnd runs it out, and then the
        // outro card comes with the mission-complete scene loaded.
        GameHarness.RunUntil(() => Menu.GetIsPlayingDialogue(), 600);
        StoryTests.AdvanceToEnd();
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.OutroCard, 900);
        Assert.True(SceneManager.GetSceneByName("MissionCompleteScene").isLoaded);
        // Finishing the first mission moves the farthest mission from -1 to 0 and records the last
        // level's after-conversation as done.
        Assert.Equal(0, GameDataManager.GetFarthestMission());
        Assert.True(GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").HasCompletedConversationAfter());
    }

    // The job archive opened at a hub location steps back through its level list to that location.
    [Fact]
    public void AMissionListOpenedAtALocationStepsBackToIt()
    {
        BootToCampaigns(0);
        // The archive location is taken from the current campaign's repeating hub content and
        // entered, with false passed to EnterLocation.
        Menu.EnterLocation(Singleton<Game>.Instance.GetGameData().GetCurrentCampaign().hubContentRepeating.LocationDict["LOC_ARCHIVE"].location, false);
        MenuButtonHubAction archive = null;
        // Polls, within 600, for the hub action button whose parent is named "Menu Action Button"
        // and that is interactable. The assignment inside the lambda keeps the found button for
        // the click after the wait.
        GameHarness.RunUntil(() => (archive = Menu._screenLocation.GetComponentsInChildren<MenuButtonHubAction>().FirstOrDefault(b => b.transform.parent.name == "Menu Action Button")) != null && archive._button.interactable, 600);
        archive._button.onClick.Invoke();
        EngineLoop.Run(5);
        Shown<MenuButtonMission>(Menu._screenMission).First()._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.Level, Menu.GetCurrentState());
        // Because the missions were opened from a location, the second cancel returns to Location
        // rather than to Campaign.
        foreach (MainMenu.State back in new[] { MainMenu.State.Mission, MainMenu.State.Location })
        {
            Tap(GameInput.GameActions.UICancel);
            Assert.Equal(back, Menu.GetCurrentState());
        }
    }

    // Return to the hub shows once a mission is done, the archive for a level played on its own; a level
    // that keeps the player in offers restart alone.
    [Theory]
    [InlineData(-1, false, false, true)]
    [InlineData(0, false, true, false)]
    [InlineData(0, true, false, false)]
    public void PauseOffersTheWaysOutTheLevelAllows(int farthestMission, bool preventsQuitting, bool hub, bool archive)
    {
        BootToCampaigns(farthestMission);
        Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT").preventsPlayerFromQuitting = preventsQuitting;
        // isFinalLevel is forced false on GRID_PORT before it is played, so every row runs with
        // the level marked as not final.
        Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT").isFinalLevel = false;
        PlaceFloor("GRID_PORT");
        Singleton<Game>.Instance.PlayLevel("GRID_PORT", false);
        IntoPlay();
        Tap(GameInput.GameActions.Pause);
        MenuScreenPause pause = Menu._screenPause;
        Assert.True(pause._buttonRestartLevel.activeSelf);
        Assert.Equal(hub, pause._buttonReturnToHub.activeSelf);
        Assert.Equal(archive, pause._buttonArchive.activeSelf);
    }

    // Return to hub loads the hub at its map; the archive button goes back to the level list the level was
    // played from, or to the title when it was not played from one.
    [Theory]
    [InlineData(0, "TUT_MOVEMENT", "M_MISSION1", "hub", MainMenu.State.Map)]
    [InlineData(0, "TUT_MOVEMENT", "M_MISSION1", "archive", MainMenu.State.Level)]
    [InlineData(-1, "GRID_PORT", null, "archive", MainMenu.State.Title)]
    public void QuittingLeadsToTheHubOrTheLastLevelList(int farthestMission, string levelID, string fromMissionList, string button, MainMenu.State expected)
    {
        BootAndPlay(farthestMission, levelID, fromMissionList);
        GameDataManager.SetHubVariable("A_M2_MEMORY_GREEN"); // the second mission's hub has played its memory
        Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT").isFinalLevel = false;
        Tap(GameInput.GameActions.Pause);
        // Picks which pause button to use by name; Shown makes the test fail when the chosen
        // button is hidden.
        GameObject quit = Shown(button == "hub" ? Menu._screenPause._buttonReturnToHub : Menu._screenPause._buttonArchive);
        quit.GetComponent<Button>().onClick.Invoke();
        // The state is checked again after 30 more frames, so merely passing through the expected
        // state does not count.
        GameHarness.RunUntil(() => Menu.GetCurrentState() == expected);
        EngineLoop.Run(30);
        Assert.Equal(expected, Menu.GetCurrentState());
        // Going to the hub replaces the current level with HUB_HEAVEN, while both archive cases
        // keep the quit level as current.
        Assert.Equal(expected == MainMenu.State.Map ? "HUB_HEAVEN" : levelID, Singleton<Game>.Instance.GetCurrentLevel().levelID);
        Assert.Equal(expected == MainMenu.State.Level, Menu._screenLevel.GetIsVisible());
    }

    [Fact]
    public void AMissionsEndingHandsOnThroughTheOutroCardToTheNextEpisode()
    {
        BootToCampaigns(-1);
        Game game = Singleton<Game>.Instance;
        // 20_000_000 microseconds records a 20 s time on the last tutorial level before it is
        // played.
        GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").UpdateTimeMicroseconds(20_000_000);
        GameDataManager.SetHubVariable("A_M2_MEMORY_GREEN"); // the memory before the next episode's title is seen
        game.AcceptCurrentMission();
        PlaceFloor("TUT_SHOOTINGRANGE");
        Menu.SelectLevel("TUT_SHOOTINGRANGE");
        IntoPlay();

        Tap(GameInput.GameActions.Pause);
        // Here the mission is completed from the pause screen, and the button must be shown for
        // the click to happen.
        Shown(Menu._screenPause._buttonCompleteMission).GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => Menu.GetIsPlayingDialogue(), 600);
        StoryTests.AdvanceToEnd();
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.OutroCard, 900);
        Assert.Equal("MissionCompleteScene", SceneManager.GetActiveScene().name);
        Assert.Equal(0, GameDataManager.GetFarthestMission());
        Assert.True(GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").HasCompletedConversationAfter());

        // After the outro card the game hands on by itself through the title card, the time
        // passage and the map, each wait with its own limit, and the hub becomes the current
        // level.
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.TitleCard, 900);
        Assert.Equal("HUB_HEAVEN", game.GetCurrentLevel().levelID);
        Assert.Equal("Episode 2 - Killer Inside", Menu._screenTitleCard.titleText_Localized.key);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.TimePassage, 600);
        Assert.Equal("Judgment in 9 days", Menu._screenTimePassage.countdownText_localized.key);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.Map, 600);
        EngineLoop.Run(30);
        Assert.Equal(MainMenu.State.Map, Menu.GetCurrentState());
        Assert.Equal(Menu._screenMap, Menu.CurrentActiveMenuScreen);
    }

    // Staging a mission's last level, once won, offers its ending while that is still to be seen, and else
    // the next level; the ending's button plays it.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StagingOffersTheMissionsEndingOrTheNextLevel(bool endingPending)
    {
        BootToCampaigns(-1);
        Game game = Singleton<Game>.Instance;
        // With endingPending true the after-conversation stays unseen, so staging shows Complete
        // mission; with false it is marked seen, and staging shows the next-level button instead.
        GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").UpdateTimeMicroseconds(20_000_000);
        GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").SetHasCompletedConversationAfter(!endingPending);
        game.AcceptCurrentMission();
        PlaceFloor("TUT_SHOOTINGRANGE");
        Menu.SelectLevel("TUT_SHOOTINGRANGE");
        GameHarness.RunUntil(() => Menu.GetCurrentState() == MainMenu.State.Staging);
        EngineLoop.Run(5);
        MenuScreenStaging staging = Menu._screenStaging;
        Assert.Equal(endingPending, staging.completeMissionButton.gameObject.activeSelf);
        Assert.Equal(!endingPending, staging.nextLevelButton.gameObject.activeSelf);
        if (endingPending)
        {
            staging.completeMissionButton.ButtonRef.onClick.Invoke();
            GameHarness.RunUntil(() => Menu.GetIsPlayingDialogue(), 600);
            // Playing the ending makes DialogueScene the active scene.
            Assert.Equal("DialogueScene", SceneManager.GetActiveScene().name);
        }
    }

    // The cancel input on a popup answers with its cancel action, else its no, else its yes, and closes it.
    [Theory]
    [InlineData(true, true, "cancel")]
    [InlineData(true, false, "no")]
    [InlineData(false, false, "yes")]
    public void PopupCancelAnswersWithCancelElseNoElseYes(bool withNo, bool withCancel, string expected)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        string answer = null;
        // The yes action is always given, while the no and cancel actions are each null unless
        // their row asks for them. Each action records which answer ran.
        Menu._popup.SetPopup("Interface/INTERFACE_POPUP_003", () => answer = "yes", withNo ? () => answer = "no" : null, withCancel ? () => answer = "cancel" : null);
        EngineLoop.Run(3);
        // The popup's cancel button is shown only when a cancel action was passed.
        Assert.Equal(withCancel, Menu._popup._buttonCancel.activeSelf);
        Tap(GameInput.GameActions.UICancel);
        Assert.Equal(expected, answer);
        Assert.False(Menu._popup.GetIsPopupActive());
        // Answering the popup leaves the menu at the title it booted to.
        Assert.Equal(MainMenu.State.Title, Menu.GetCurrentState());
    }

    // The transition screen fades in, hands on to the location entered or, with none, to the map, and fades out.
    [Theory]
    [InlineData(true, MainMenu.State.Location)]
    [InlineData(false, MainMenu.State.Map)]
    public void TheTransitionScreenHandsToTheLocationOrTheMap(bool enter, MainMenu.State expected)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // A location made in code, with only an ID and an empty sprite as its background, is
        // enough to enter.
        LocationData office = ScriptableObject.CreateInstance<LocationData>();
        office.locationID = "LOC_OFFICE";
        office.background = new Sprite();
        if (enter)
        {
            Menu.EnterLocation(office);
        }
        else
        {
            Menu.GoToMap();
        }
        Assert.Equal(MainMenu.State.LocationMapTransition, Menu.GetCurrentState());
        // The transition first reaches full alpha within 120, then within 300 it must both reach
        // the expected state and fade back to 0.
        GameHarness.RunUntil(() => Menu._screenTransition._canvasGroup.alpha == 1f, 120);
        GameHarness.RunUntil(() => Menu.GetCurrentState() == expected && Menu._screenTransition._canvasGroup.alpha == 0f, 300);
        // Going to the map leaves no current location, so the expected value is null there.
        Assert.Equal(enter ? office : null, Menu.GetCurrentLocation());
        Assert.Equal(enter ? (MenuScreen)Menu._screenLocation : Menu._screenMap, Menu.CurrentActiveMenuScreen);
    }

    // The rank-up display shows the new rank with the header and description of its kind, then hides and
    // hands back to the results.
    [Theory]
    [InlineData(MenuScreenRankUpDisplay.RankUpType.Normal, "Interface/NEONRANK_RANK_RANKUP", null)]
    [InlineData(MenuScreenRankUpDisplay.RankUpType.DisplayRanksRequiredForNextMission, "Interface/NEONRANK_RANK_RANKUP", "Interface/NEONRANK_RANK_RANKSNEEDED")]
    [InlineData(MenuScreenRankUpDisplay.RankUpType.MissionUnlocked, "Interface/NEONRANK_RANK_RANKUP_MISSION", "Interface/NEONRANK_RANK_RANKUP_CENTRAL")]
    public void TheRankUpShowsItsKindThenHandsBack(MenuScreenRankUpDisplay.RankUpType type, string header, string description)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MenuScreenRankUpDisplay rankUp = ((MenuScreenResults)Menu._screenResults).rankDisplay;
        bool done = false;
        // The rank-up coroutine runs wrapped in PlayThen, so done turns true only after it has
        // finished. The 4 passed here is the rank that the display shows as text.
        Singleton<Game>.Instance.StartCoroutine(PlayThen(rankUp.PlayRankUp(5, 4, type, 2), () => done = true));
        EngineLoop.Run(3);
        Assert.True(rankUp.GetIsVisible() && rankUp.holder.activeSelf);
        Assert.Equal("4", rankUp.rankDisplay.textRank.text);
        GameHarness.RunUntil(() => done, 600);
        // Header and description keys are checked after the display finishes. Normal has no
        // description key, so null is expected for it.
        Assert.Equal(header, rankUp.textHeader_Localized.key);
        Assert.Equal(description, rankUp.textDescription_Localized.key);
        Assert.False(rankUp.GetIsVisible() || rankUp.holder.activeSelf);
    }

    /// <summary>
    /// In a Unity coroutine, yielding an IEnumerator runs it as a nested coroutine to its end
    /// before the next line, so then() runs only once the routine is over.
    /// </summary>
    static System.Collections.IEnumerator PlayThen(System.Collections.IEnumerator routine, Action then)
    {
        yield return routine;
        then();
    }
}
