/*
 * Runs the game end to end through a test harness and checks what the player would see: hub
 * playlists and locations, the journal and archives, gifts, side quests, boss fights, chases and
 * single level mechanics. Each test boots first, then reads shared singletons (Game, MainMenu, RM,
 * GameDataManager). It registers a scene builder with SceneManager that fills a scene with
 * hand-made objects when the game loads it. It then plays a level and advances frames with
 * EngineLoop.Step, EngineLoop.Run or GameHarness.RunUntil until a condition holds, and asserts on
 * menu state, save data and components. Helpers build hub actions and trigger bodies, walk the hub
 * menus, and set up a boss fight, a chase level or a floor that later steps reuse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BezierSolution;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HubTests
{
    /// <summary>
    /// Builds a HubAction from its ID, type and condition sets. With no condition sets given, the
    /// params array is empty rather than null.
    /// </summary>
    static HubAction Action(string id, HubAction.ActionType type, params HubActionConditions[] conditions)
    {
        return new HubAction { ID = id, actionType = type, conditions = conditions };
    }

    /// <summary>
    /// Builds one condition set from a goal state, an operation and (variable, value) pairs,
    /// mapping each tuple to a HubActionCondition in order. In the first test, When(Hidden, And,
    /// ("H_INTRO", 1)) ties A_SKIPPED's hidden state to H_INTRO being 1.
    /// </summary>
    static HubActionConditions When(HubAction.ActionState goal, HubActionConditions.Operation op, params (string id, int value)[] conditions)
    {
        return new HubActionConditions { goalState = goal, operation = op, conditions = conditions.Select(c => new HubActionCondition { variableID = c.id, value = c.value }).ToArray() };
    }

    /// <summary>
    /// Makes a body with a box collider at a position. A non-Player body gets a trigger collider,
    /// and the Player body gets a solid collider plus a kinematic Rigidbody. Unity only reports
    /// trigger contacts when one side has a Rigidbody, so the player's body is what lets doors,
    /// gates and win triggers notice it when a test moves it by setting its position.
    /// </summary>
    static GameObject Body(string name, Vector3 position, string tag = "Untagged")
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        go.transform.position = position;
        // For example, Body("HubGate", Vector3.zero) keeps the default "Untagged" tag and so gets
        // a trigger. Only the "Player" tag gives a solid collider.
        go.AddComponent<BoxCollider>().isTrigger = tag != "Player";
        if (tag == "Player")
        {
            // Kinematic, so gravity and collisions never move the player. It stays exactly where
            // the test places it.
            go.AddComponent<Rigidbody>().isKinematic = true;
        }
        return go;
    }

    [Fact]
    public void HubPlaysItsPlaylistEntersALocationAndOpensTheGateOnceTheMissionIsAccepted()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        Game game = Singleton<Game>.Instance;
        // Changes mission M_MISSION1's hub content in place, replacing its playlist and locations
        // with the ones built below before the hub is played.
        HubContentData hub = game.GetGameData().GetMission("M_MISSION1").hubContentData;
        HubAction lore = Action("A_LORE", HubAction.ActionType.Money);
        lore.moneyLoreDelta = 2;
        HubAction skipped = Action("A_SKIPPED", HubAction.ActionType.Money, When(HubAction.ActionState.Hidden, HubActionConditions.Operation.And, ("H_INTRO", 1)));
        skipped.moneyLoreDelta = 100;
        HubAction intro = Action("A_INTRO", HubAction.ActionType.SetHubVariable);
        intro.hubVar = "H_INTRO";
        intro.hubVariableValue = 1;
        hub.actionPlaylist.actionPlaylist = new[] { intro, skipped, lore };

        LocationData office = ScriptableObject.CreateInstance<LocationData>();
        office.locationID = "LOC_OFFICE";
        office.background = new Sprite();
        HubAction talk = Action("A_TALK", HubAction.ActionType.SetHubVariable);
        talk.hubVar = "H_TALKED";
        talk.hubVariableValue = 3;
        // The hub gets a single location, the office, with one action that sets H_TALKED to 3 when
        // its button is pressed.
        hub.locationData = new[] { new HubContentLocationData { location = office, locationActions = new[] { talk } } };

        HubGate gate = null;
        GameObject player = null;
        // Runs when the game loads HUB_HEAVEN. gate and player are captured by the closure and
        // stay null until the scene is built, so they are only read after PlayLevel.
        SceneManager.RegisterBuilder("HUB_HEAVEN", scene =>
        {
            new GameObject("Setup").AddComponent<Setup>();
            gate = Body("HubGate", Vector3.zero).AddComponent<HubGate>();
            Body("OfficeDoor", new Vector3(50, 0, 0)).AddComponent<TriggerEnterLocation>()._location = office;
            // The player starts at x = -50, away from both the gate at 0 and the door at 50, so no
            // trigger fires while the playlist runs.
            player = Body("PlayerBody", new Vector3(-50, 0, 0), "Player");
            // Called on the topmost object above the gate, which is the gate's own object when it
            // has no parent.
            EngineLoop.FillBlanks(gate.transform.parent == null ? gate.gameObject : gate.transform.root.gameObject);
            // The colours are set explicitly so the assertions can compare against known values:
            // red while the mission is not accepted, green after.
            gate.unlockedColor = Color.green;
            gate.lockedColor = Color.red;
        });

        game.PlayLevel(game.GetGameData().GetLevelData("HUB_HEAVEN"), false);
        // Waits for three things at once: the hub is the current level type, the last playlist
        // action has been recorded, and the menu has reached the map.
        GameHarness.RunUntil(() => game.GetCurrentLevelType() == LevelData.LevelType.Hub && GameDataManager.GetHubVariable("A_LORE") == 1 && MainMenu.Instance().GetCurrentState() == MainMenu.State.Map);
        Assert.Equal(1, GameDataManager.GetHubVariable("H_INTRO"));
        Assert.Equal(0, GameDataManager.GetHubVariable("A_SKIPPED"));
        Assert.Equal(Color.red, gate.gateRenderer.material.GetColor("_Color"));

        player.transform.position = new Vector3(50, 0, 0);
        MenuButtonHubAction button = null;
        // Polls the location screen until an action button under a "Menu Action Button" parent
        // exists and is interactable, with 600 as the limit. The assignment inside the lambda
        // keeps the found button for the lines after the wait.
        GameHarness.RunUntil(() => (button = MainMenu.Instance()._screenLocation.GetComponentsInChildren<MenuButtonHubAction>().FirstOrDefault(b => b.transform.parent.name == "Menu Action Button")) != null && button._button.interactable, 600);
        Assert.Same(office, MainMenu.Instance().GetCurrentLocation());
        Assert.Equal(MainMenu.State.Location, MainMenu.Instance().GetCurrentState());
        Assert.True(button._button.interactable);
        // Invoking onClick runs the action as a click would. Its effect on H_TALKED is already
        // visible on the next line, without stepping a frame.
        button._button.onClick.Invoke();
        Assert.Equal(3, GameDataManager.GetHubVariable("H_TALKED"));

        // Moves the player back onto the gate. Five frames later the gate is still shown, because
        // the mission has not been accepted yet.
        player.transform.position = Vector3.zero;
        EngineLoop.Run(5);
        Assert.True(gate.gateRenderer.enabled);
        game.AcceptCurrentMission();
        // Accepting switches the gate to its unlocked colour in the same call, before any frame
        // runs.
        Assert.Equal(Color.green, gate.gateRenderer.material.GetColor("_Color"));
        // `!gate` uses Unity's overloaded bool, so a destroyed gate also ends the wait, as does a
        // gate whose renderer has been turned off.
        GameHarness.RunUntil(() => !gate || !gate.gateRenderer.enabled, 60);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Dialogue);
        Assert.Equal("TUT_MOVEMENT", game.GetGameData().GetCurrentStoryLevel());
    }

    // The hub's map shows a button for each active location of the mission's hub content; the archive's button
    // enters it, and its job archive (from the campaign's repeating content) opens the missions and a level list.
    // Plays the hub (unless its map is already shown) and enters a location through the map's button for it.
    internal static void EnterFromMap(string locationID, bool playHub = true)
    {
        Game game = Singleton<Game>.Instance;
        // With playHub false the hub is not replayed and the level-type check in the wait is
        // skipped. Callers use this when a flow has already brought them back to the hub's map.
        if (playHub)
        {
            game.PlayLevel(game.GetGameData().GetLevelData("HUB_HEAVEN"), false);
        }
        GameHarness.RunUntil(() => (!playHub || game.GetCurrentLevelType() == LevelData.LevelType.Hub) && MainMenu.Instance().GetCurrentState() == MainMenu.State.Map);
        // Single throws unless exactly one map button shows this location ID, so a missing or
        // duplicated location fails the test here.
        MainMenu.Instance()._screenMap.GetComponentsInChildren<MenuButtonMap>().Single(b => b.locationData.locationID == locationID).ButtonHolder.ButtonRef.onClick.Invoke();
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Location, 300);
    }

    // Presses the current location's last action button labelled with the key, once it can be pressed.
    internal static void PressAction(string labelKey)
    {
        MenuButtonHubAction button = null;
        // Picks the last matching action button on the location screen, and only once it is
        // interactable. A null localization key is treated as an empty string before the
        // comparison. The limit is 600.
        GameHarness.RunUntil(() => (button = MainMenu.Instance()._screenLocation.GetComponentsInChildren<MenuButtonHubAction>().LastOrDefault(b => b.transform.parent.name == "Menu Action Button" && (b.localizedText.key ?? "") == labelKey)) != null && button._button.interactable, 600);
        button._button.onClick.Invoke();
        // Gives the pressed action five frames to take effect before the caller asserts.
        EngineLoop.Run(5);
    }

    [Fact]
    public void TheMapsArchiveOpensTheMissionsAndTheirLevels()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        EnterFromMap("LOC_ARCHIVE");
        // The map lists its locations in this order: archive, shop, church.
        Assert.Equal(new[] { "LOC_ARCHIVE", "LOC_SHOP", "LOC_CHURCH" }, MainMenu.Instance()._screenMap.GetComponentsInChildren<MenuButtonMap>().Select(b => b.locationData.locationID));
        Assert.Equal("LOC_ARCHIVE", MainMenu.Instance().GetCurrentLocation().locationID);

        // The job archive action switches the menu to mission selection. Picking M_MISSION1 then
        // moves it to the level list after five frames.
        PressAction("Interface/HUBACTION_JOBARCHIVE");
        Assert.Equal(MainMenu.State.Mission, MainMenu.Instance().GetCurrentState());
        MainMenu.Instance().SelectMission("M_MISSION1");
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.Level, MainMenu.Instance().GetCurrentState());
    }

    // Boots as a player who has won the first mission and seen the memory that opens the second mission's hub.
    internal static void BootAtMissionTwo()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // Marks index 0 as the main quest's farthest mission.
        GameDataManager.campaignStats["C_MAINQUEST"].SetFarthestMission(0);
        // Without this variable, playing the mission-two hub opens with Green's memory level, as
        // MissionTwosHubPlaysGreensMemoryOnceThenLeadsToTheMap shows. Setting it lets later steps
        // go straight to the map.
        GameDataManager.SetHubVariable("A_M2_MEMORY_GREEN");
    }

    // Turns the journal to the next or previous actor and waits until it answers again.
    static void Turn(MenuCharacterRelationship journal, MenuButtonRelationshipStatusActor button)
    {
        button.ButtonHolder.ButtonRef.onClick.Invoke();
        // One frame is stepped before waiting. Without it, the wait could see the status group
        // still interactable from before the click and return before the journal has turned.
        EngineLoop.Step();
        GameHarness.RunUntil(() => journal.statusGroup.interactable, 300);
    }

    // Red's gift, found when TUT_MOVEMENT is played again after a win, is given as "Talk to Red" plays. The church's
    // journal opens on Red and names Green and Mikey, met as the second mission's hub starts; back leaves it in the
    // church, and Red's conversations button, with the level her gift reached, opens them.
    [Fact]
    public void RedsGiftIsGivenInHerTalkAndTheJournalOpensHerConversations()
    {
        BootAtMissionTwo();
        MainMenu menu = MainMenu.Instance();
        MenuScreenResults results = (MenuScreenResults)menu._screenResults;
        CardPickupSpawner spawner = null;
        // Places TUT_MOVEMENT's floor with a gate, plus a spawner for a collectible at (0, -1, 5)
        // in front of the player.
        MenusTests.PlaceFloor("TUT_MOVEMENT", gate: true, () =>
        {
            spawner = new GameObject("CollectibleSpawner").AddComponent<CardPickupSpawner>();
            spawner.holderType = CardPickupSpawner.Type.Collectible;
            spawner.transform.position = new Vector3(0f, -1f, 5f);
        });
        GameDataManager.GetLevelStats("TUT_MOVEMENT").SetHasCompletedConversationBefore(true);
        menu.SelectLevel("TUT_MOVEMENT");
        MenusTests.IntoPlay();
        MenusTests.WinThenWaitFor(results._buttonReturnToHub);
        menu.SelectLevel("TUT_MOVEMENT");
        MenusTests.IntoPlay();
        Assert.NotNull(spawner.GetSpawnedGameObject()?.GetComponent<CardPickup>());
        PlayTests.TakePickup();
        // Taking the pickup counts one gift for RED.
        Assert.Equal(1, GameDataManager.GetGiftCount("RED"));
        EnterFromMap("LOC_CHURCH");
        PressAction("Interface/HUBACTION_TALKTO_NEONRED");
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Red|Every job waits in the archive." }, StoryTests.AdvanceToEnd());
        // After the talk, Red has one relationship point and no gifts left, so the talk turned the
        // gift into the point.
        Assert.Equal(new[] { 1, 0 }, new[] { GameDataManager.GetRelationshipXP("RED"), GameDataManager.GetGiftCount("RED") });

        MenuCharacterRelationship journal = menu._screenRelationship;
        PressAction("Interface/HUBACTION_WHITESJOURNAL");
        GameHarness.RunUntil(() => journal.statusGroup.interactable, 300);
        Assert.Equal("Interface/ACTORNAME_NEONRED", journal.characterName_localized.key);
        // Starting from Red, Prev goes to Green and then to Mikey, and Next walks back through
        // Green to Red. Each step waits through Turn before the name is checked.
        foreach ((MenuButtonRelationshipStatusActor button, string name) in new[] { (journal._actorButtonPrev, "Interface/ACTORNAME_GREEN"),
            (journal._actorButtonPrev, "Interface/ACTORNAME_MIKEY"), (journal._actorButtonNext, "Interface/ACTORNAME_GREEN"), (journal._actorButtonNext, "Interface/ACTORNAME_NEONRED") })
        {
            Turn(journal, button);
            Assert.Equal(name, journal.characterName_localized.key);
        }

        // Cancel closes the journal and leaves the player in the church location, not on the map.
        MenusTests.Tap(GameInput.GameActions.UICancel);
        GameHarness.RunUntil(() => !journal.gameObject.activeSelf, 300);
        Assert.Equal(MainMenu.State.Location, menu.GetCurrentState());
        PressAction("Interface/HUBACTION_WHITESJOURNAL");
        GameHarness.RunUntil(() => journal.statusGroup.interactable, 300);
        // The conversations button on Red's page closes the journal and moves the menu to a
        // location with the ID CONVERSATIONS_RED.
        journal.rewardArchive.buttonConversation.ButtonHolder.ButtonRef.onClick.Invoke();
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Location && !journal.gameObject.activeSelf, 300);
        Assert.Equal("CONVERSATIONS_RED", menu.GetCurrentLocation().locationID);
    }

    // Green's gift: TUT_SHOOTINGRANGE played again after an ace opens a portal to Green's level, whose memory item
    // counts her gift and returns to the hub, where "Talk to Green" in the church gives it.
    [Fact]
    public void GreensGiftIsFoundThroughAnAcedLevelsPortalAndGivenInHerTalk()
    {
        BootAtMissionTwo();
        Game game = Singleton<Game>.Instance;
        MainMenu menu = MainMenu.Instance();
        MenusTests.PlaceFloor("TUT_SHOOTINGRANGE", gate: true, () =>
        {
            CardPickupSpawner spawner = new GameObject("CollectibleSpawner").AddComponent<CardPickupSpawner>();
            spawner.holderType = CardPickupSpawner.Type.Collectible;
            spawner.transform.position = new Vector3(0f, -1f, 5f);
        });
        // The gift level gets a floor and a "Goal" object spawner at (0, -1, 5).
        MenusTests.PlaceFloor("SIDEQUEST_GREEN_GIFT", place: () => new GameObject("Goal").AddComponent<ObjectSpawner>().transform.position = new Vector3(0f, -1f, 5f));
        GameDataManager.GetLevelStats("TUT_SHOOTINGRANGE").SetHasCompletedConversationAfter(true);
        menu.SelectLevel("TUT_SHOOTINGRANGE");
        MenusTests.IntoPlay();
        MenusTests.WinThenWaitFor(((MenuScreenResults)menu._screenResults)._buttonReturnToHub);
        menu.SelectLevel("TUT_SHOOTINGRANGE");
        MenusTests.IntoPlay();
        // Holds forward on the second play until the current level becomes SIDEQUEST_GREEN_GIFT,
        // then releases so the player stops moving in the new level.
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f, null);
        GameHarness.RunUntil(() => game.GetCurrentLevel().levelID == "SIDEQUEST_GREEN_GIFT", 300);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f, null);

        MenusTests.IntoPlay();
        PlayTests.TakePickup();
        Assert.Equal(1, GameDataManager.GetGiftCount("GREEN"));
        // After the gift level the game is already back in the hub, which the next line checks, so
        // the hub is not replayed.
        EnterFromMap("LOC_CHURCH", playHub: false);
        Assert.Equal(LevelData.LevelType.Hub, game.GetCurrentLevelType());
        PressAction("Interface/HUBACTION_TALKTO_GREEN");
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Green|Keep what you find for me." }, StoryTests.AdvanceToEnd());
        // As with Red, the talk leaves Green with one relationship point and no gifts.
        Assert.Equal(new[] { 1, 0 }, new[] { GameDataManager.GetRelationshipXP("GREEN"), GameDataManager.GetGiftCount("GREEN") });
    }

    // A bought side quest is listed in the archive's side jobs and in Red's side jobs in the journal.
    [Fact]
    public void ABoughtSideQuestIsListedInTheSideJobArchiveAndTheJournal()
    {
        BootAtMissionTwo();
        // Marks SIDEQUEST_RED_1 force-unlocked. The test expects that to be enough for it to
        // appear in both lists.
        GameDataManager.GetLevelStats("SIDEQUEST_RED_1").SetForceUnlocked(true);
        MainMenu menu = MainMenu.Instance();
        // Reads the level screen's buttons each time it is called, so the two checks each see the
        // list shown at that moment.
        System.Func<string[]> listed = () => menu._screenLevel.GetComponentsInChildren<MenuButtonLevel>().Select(b => b.GetLevelData().levelID).ToArray();
        EnterFromMap("LOC_ARCHIVE");
        PressAction("Interface/HUBACTION_SIDEQUESTARCHIVE");
        // Single requires exactly one mission in the side job archive.
        menu._screenMission.GetComponentsInChildren<MenuButtonMission>().Single()._button.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(new[] { "SIDEQUEST_RED_1" }, listed());

        EnterFromMap("LOC_CHURCH");
        PressAction("Interface/HUBACTION_WHITESJOURNAL");
        GameHarness.RunUntil(() => menu._screenRelationship.statusGroup.interactable, 300);
        // The side quest button on Red's page switches the menu to the side quest level list,
        // which shows the same single level.
        menu._screenRelationship.rewardArchive.buttonSidequest.ButtonHolder.ButtonRef.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.LevelSidequest, menu.GetCurrentState());
        Assert.Equal(new[] { "SIDEQUEST_RED_1" }, listed());
    }

    // Starts a level through the game's own setup with the content a level designer placed in its scene,
    // and plays past the staging screen as its play button does.
    static LevelData StartLevel(string levelID, System.Action place)
    {
        Game game = Singleton<Game>.Instance;
        LevelData level = game.GetGameData().GetLevelData(levelID);
        // The builder is keyed by the level's scene name, so it has to be registered before
        // PlayLevel loads that scene. place runs inside the scene build, after the Setup object
        // exists.
        SceneManager.RegisterBuilder(level.levelScene.SceneName, scene =>
        {
            new GameObject("Setup").AddComponent<Setup>();
            place();
        });
        game.PlayLevel(level, false);
        // Waits for the staging screen of this level specifically, not of whichever level might be
        // staging.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging && game.GetCurrentLevel() == level);
        MainMenu.Instance()._screenStaging.OnPressButtonPlay();
        // Returns only once every menu has closed and RM.acceptInput is set, so callers can move
        // the player or step physics straight away.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput, 600);
        return level;
    }

    [Fact]
    public void WinningASidequestRecordsItForItsGiver()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // 20000000 microseconds is a 20-second time.
        GameDataManager.GetLevelStats("SIDEQUEST_RED_1").UpdateTimeMicroseconds(20000000); // Red's other side job already won
        GameObject goal = null;
        LevelData level = StartLevel("SIDEQUEST_RED_2", () =>
        {
            goal = Body("WinTrigger", new Vector3(0, 0, 30));
            goal.AddComponent<PlayerWinTrigger>();
        });
        Assert.False(GameDataManager.GetLevelStats(level.levelID).GetCompleted());
        // Thirty frames let the level settle before the crate is placed.
        EngineLoop.Run(30);
        // A crate with its own kinematic Rigidbody sits inside the win trigger. The goal stays
        // active and the level stays uncompleted, so only the player can win it.
        GameObject crate = new GameObject("Crate");
        crate.transform.position = goal.transform.position;
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<Rigidbody>().isKinematic = true;
        EngineLoop.Run(3);
        Assert.True(goal.activeSelf);
        Assert.False(GameDataManager.GetLevelStats(level.levelID).GetCompleted());
        RM.mechController.transform.position = goal.transform.position;
        // Waits for the after-conversation flag, which is set after the win. By then the menu is
        // on the results screen and the win trigger has turned itself off.
        GameHarness.RunUntil(() => GameDataManager.GetLevelStats(level.levelID).HasCompletedConversationAfter(), 600);
        Assert.Equal(MainMenu.State.Results, MainMenu.Instance().GetCurrentState());
        Assert.False(goal.activeSelf);
        Assert.True(GameDataManager.GetLevelStats(level.levelID).GetCompleted());
        // With both of Red's side jobs won, the first entry of the quest achievements is expected
        // to be set.
        Assert.True(GameDataManager.saveData.playerAchievementData.quests[0]);
    }

    [Fact]
    public void ASidequestIsLostInItsDeathTriggerAndNotWonAfterwards()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        GameObject goal = null, pit = null;
        LevelData level = StartLevel("SIDEQUEST_RED_2", () =>
        {
            pit = Body("DieTrigger", new Vector3(0, 0, -30));
            pit.AddComponent<PlayerDieTrigger>();
            goal = Body("WinTrigger", new Vector3(0, 0, 30));
            goal.AddComponent<PlayerWinTrigger>();
        });
        EngineLoop.Run(30);
        // Dropping the player into the death trigger kills it within three frames.
        RM.mechController.transform.position = pit.transform.position;
        EngineLoop.Run(3);
        Assert.False(RM.mechController.GetIsAlive());
        // The dead player is then moved into the win trigger. After thirty frames the goal is
        // still active, no results are shown and the level is not completed.
        RM.mechController.transform.position = goal.transform.position;
        EngineLoop.Run(30);
        Assert.True(goal.activeSelf);
        Assert.NotEqual(MainMenu.State.Results, MainMenu.Instance().GetCurrentState());
        Assert.False(GameDataManager.GetLevelStats(level.levelID).GetCompleted());
    }

    // Mission 2's hub plays Green's memory before its title card: the memory level, its MEMORY card's showcase, her
    // memory and a relationship point; then the title and countdown lead to the map, whose church holds Red's talk
    // and the journal, where Green's page opens her memories to replay. The memory plays once: the hub played again
    // goes straight to its map.
    [Fact]
    public void MissionTwosHubPlaysGreensMemoryOnceThenLeadsToTheMap()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // A_M2_MEMORY_GREEN is not set here, so the mission-two hub starts with Green's memory
        // level.
        GameDataManager.campaignStats["C_MAINQUEST"].SetFarthestMission(0);
        Game game = Singleton<Game>.Instance;
        // The memory level gets a floor with its top at -1 and a MEMORY pickup resting on it at z
        // = 5.
        SceneManager.RegisterBuilder("SIDEQUEST_GREEN_MEMORY", scene =>
        {
            new GameObject("Setup").AddComponent<Setup>();
            Floor(-1f);
            PlayTests.Pickup("MEMORY", new Vector3(0f, -1f, 5f));
        });
        game.PlayLevel(game.GetGameData().GetLevelData("HUB_HEAVEN"), false);
        // Playing the hub first brings up the staging screen of the memory level, not the hub
        // itself.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging && game.GetCurrentLevel().levelID == "SIDEQUEST_GREEN_MEMORY");
        MainMenu.Instance()._screenStaging.OnPressButtonPlay();
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput, 600);
        PlayTests.TakePickup();
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Green|I remember the garden before the fire." }, StoryTests.AdvanceToEnd());
        Assert.Equal(1, GameDataManager.GetRelationshipXP("GREEN"));
        // The countdown can take much longer than the other waits, hence the limit of 3000.
        GameHarness.RunUntil(() => GameDataManager.GetHubVariable("A_M2_COUNTDOWN") == 1, 3000);

        // The countdown ends on the hub's map, so the hub is not replayed.
        EnterFromMap("LOC_CHURCH", playHub: false);
        PressAction("Interface/HUBACTION_TALKTO_NEONRED");
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Red|Every job waits in the archive." }, StoryTests.AdvanceToEnd());
        MenuCharacterRelationship journal = MainMenu.Instance()._screenRelationship;
        PressAction("Interface/HUBACTION_WHITESJOURNAL");
        GameHarness.RunUntil(() => journal.statusGroup.interactable, 300);
        // A single Prev step from Red reaches Green's page.
        Turn(journal, journal._actorButtonPrev);
        Assert.Equal("Interface/ACTORNAME_GREEN", journal.characterName_localized.key);
        // The memory button closes the journal and moves the menu to a location with the ID
        // MEMORIES_GREEN, where Green's memory can be replayed.
        journal.rewardArchive.buttonMemory.ButtonHolder.ButtonRef.onClick.Invoke();
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Location && !journal.gameObject.activeSelf, 300);
        Assert.Equal("MEMORIES_GREEN", MainMenu.Instance().GetCurrentLocation().locationID);
        PressAction("Interface/HUBACTION_TALKTO_GREEN");
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Green|I remember the garden before the fire." }, StoryTests.AdvanceToEnd());
        // Plays the hub again and enters the archive from its map. This relies on the replayed hub
        // reaching the map state, without the memory level coming first.
        EnterFromMap("LOC_ARCHIVE");
    }

    // A boss level as a level designer places it, in a new launch of the program (the achievements' static
    // state starts over): the floor, the boss encounter with its data, and the enemy encounter holding the
    // boss spawner, the waypoint set the boss flies between in front of the player, and the crystal wave.
    static BossData BossFight(int health, params int[] stageDamage)
    {
        GameHarness.NewProcess();
        GameHarness.Boot(GameHarness.NewDataFolder());
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT");
        // Marks GRID_PORT as a boss fight for this run.
        level.isBossFight = true;
        BossData data = ScriptableObject.CreateInstance<BossData>();
        data.bossMaxHealth = health;
        data.initialHiddenTime = 0.2f;
        data.introductionTime = 0.2f;
        data.defeatedWinDelay = 0.5f;
        data.deathBlowFlyTime = 0.2f;
        data.deathBlowWaypointID = "BOSS";
        // Builds one attack wave and one crystal wave per entry of stageDamage. Every attack wave
        // moves to the "BOSS" waypoint set. Each crystal wave uses the "CRYSTAL" enemy wave, caps
        // damage at that entry and lasts at most 0.5. For example, BossFight(6, 3, 3, 3) gives a
        // boss with 6 health and three stages that can each take 3.
        data.attackWaves = stageDamage.Select(d => new BossData.Wave { moveToWaypointID = "BOSS" }).ToArray();
        data.crystalWaves = stageDamage.Select(d => new BossData.Wave { waveID = "CRYSTAL", vulnerableStateMaxDamage = d, vulnerableStateMaxTime = 0.5f }).ToArray();
        StartLevel(level.levelID, () =>
        {
            GameObject floor = new GameObject("Floor");
            // A 200 by 200 floor, one unit thick, with its top at -1.
            floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            BossEncounter fight = new GameObject("BossEncounter").AddComponent<BossEncounter>();
            fight._bossData = data;
            fight.handofGodController = new GameObject("HandOfGod").AddComponent<HandofGodController>();
            fight._bossEvents = new[] { new GameObject("BossEvent").AddComponent<BossEvent>() };
            Transform encounter = new GameObject("Enemy Encounter").AddComponent<EnemyEncounter>().transform;
            GameObject spawner = new GameObject("BossSpawner");
            spawner.SetActive(false);
            spawner.transform.SetParent(encounter);
            spawner.transform.position = new Vector3(0f, 0f, 3f);
            encounter.GetComponent<EnemyEncounter>()._boss = spawner.AddComponent<EnemySpawner>();
            encounter.GetComponent<EnemyEncounter>()._boss.validTypes = new[] { Enemy.Type.bossBasic };
            spawner.SetActive(true);
            EnemyWaypointSet set = new GameObject("Waypoints").AddComponent<EnemyWaypointSet>();
            // This ID matches the moveToWaypointID and deathBlowWaypointID set in the data above.
            set.waypointSetID = "BOSS";
            set.transform.SetParent(encounter);
            GameObject waypoint = new GameObject("Waypoint");
            waypoint.transform.SetParent(set.transform);
            waypoint.transform.position = new Vector3(0f, 0f, 3f);
            waypoint.AddComponent<EnemyWaypoint>();
            EnemyWave wave = new GameObject("CrystalWave").AddComponent<EnemyWave>();
            // This ID matches the crystal waves' waveID, which is how each crystal stage finds
            // this wave and its single jock spawner.
            wave.waveID = "CRYSTAL";
            wave.transform.SetParent(encounter);
            GameObject guard = new GameObject("Guard");
            // Kept inactive for the same reason as the boss spawner: its validTypes must be set
            // before it activates.
            guard.SetActive(false);
            guard.transform.SetParent(wave.transform);
            guard.transform.position = new Vector3(20f, 0f, 40f);
            guard.AddComponent<EnemySpawner>().validTypes = new[] { Enemy.Type.jock };
            guard.SetActive(true);
        });
        return data;
    }

    [Fact]
    public void ABossFightRunsItsStagesToTheDeathBlowAndItsDeathWinsTheLevel()
    {
        BossData data = BossFight(6, 3, 3, 3);
        BossEncounter fight = RM.bossEncounter;
        // The first crystal stage sets the hand of god to C_Boss_Chase and fires the "COLLAPSE"
        // boss event when it starts.
        data.crystalWaves[0].handOfGodState = HandofGodController.State.C_Boss_Chase;
        data.crystalWaves[0].triggerEvent_OnWaveStart = "COLLAPSE";
        GameObject hand = new GameObject("Hand"), pillar = new GameObject("Pillar"), collapse = new GameObject("Collapse");
        hand.SetActive(false);
        collapse.SetActive(false);
        collapse.AddComponent<TurnOffObject>().gameObjectsToTurnOff = new[] { pillar };
        fight.handofGodController.stateData.Add(new HandofGodController.HGState { _state = HandofGodController.State.C_Boss_Chase, activeGameObjects = new[] { hand } });
        BossEvent bossEvent = fight._bossEvents[0];
        bossEvent.EventID = "COLLAPSE";
        bossEvent.EventsToTrigger = new[] { new UnityEngine.Events.UnityEvent() };
        bossEvent.EventsToTrigger[0].AddListener(() => collapse.SetActive(true));
        data.attackWaves[1].opensPortal = true;
        data.crystalWaves[1].portalData = new EnvironmentPortal.EnvironmentPortalData { portalActor = Resources.Load<ActorData>("Actors/RED") };
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Crystal, 600);
        EnemyBoss boss = fight.Boss;
        Assert.True(boss.GetShield());
        Assert.True(hand.activeSelf);
        EngineLoop.Step();
        Assert.False(pillar.activeSelf);
        Assert.Single(RM.enemyEncounter.GetEnemyWave("CRYSTAL").GetSpawners());
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Vulnerable, 600);
        Assert.False(boss.GetShield());
        // The hit is 5 but the stage cap is 3, so health drops from 6 to 3.
        boss.OnHit(boss.transform.position, 5);
        Assert.Equal(3, boss.CurrentHealth);
        EngineLoop.Run(30);
        // Three of six health leaves the boss bar's cutoff at 0.5, compared to one decimal place.
        Assert.Equal(0.5f, RM.ui.bossUI.barRenderer.material.GetFloat("_Cutoff"), 1);
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Crystal, 600);
        Assert.Same(data.crystalWaves[1].portalData, Object.FindObjectOfType<EnvironmentPortal>().data);
        // currentWaveIndex 2 is the third and last stage. There the hit of 5 puts the boss into
        // death blow mode instead of killing it.
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Vulnerable && fight.BossDataContainer.currentWaveIndex == 2, 600);
        boss.OnHit(boss.transform.position, 5);
        Assert.True(boss.isInDeathBlowMode);
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.DeathBlow, 600);
        // One point of damage during the death blow ends the fight, and the results screen
        // follows.
        boss.OnHit(boss.transform.position, 1);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 600);
        Assert.True(GameDataManager.saveData.playerAchievementData.bossKills[0]);
        // Reads the achievement through the Steamworks user stats API.
        Steamworks.SteamUserStats.GetAchievement("BOSS_CLOCKTOWER", out bool achieved);
        Assert.True(achieved);
    }

    // A chase level as a level designer places it: the enemy encounter with its first wave and its chase
    // controller, the chaser held by the wave until it spawns, the paths it runs, each from where it
    // stands to a wait point, and the runner's timeline.
    static EnemyChaser ChaseLevel(float waitTime, params Vector3[] waitPoints)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT");
        // Runs GRID_PORT as a chase level for this test.
        level.type = LevelData.LevelType.Level_Chase;
        EnemyChaser chaser = null;
        StartLevel(level.levelID, () =>
        {
            GameObject floor = new GameObject("Floor");
            floor.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            GameObject encounter = new GameObject("Enemy Encounter");
            // The chaser's body is held inactive by the wave object until the wave spawns it.
            EnemyWaveSpecificObject waveObject = new GameObject("WaveObject").AddComponent<EnemyWaveSpecificObject>();
            waveObject.transform.SetParent(encounter.transform);
            GameObject body = new GameObject("Chaser");
            body.SetActive(false);
            body.transform.SetParent(waveObject.transform);
            body.transform.position = new Vector3(0f, 0f, 10f);
            waveObject.holder = body;
            // The chaser gets a capsule collider two units tall and an empty weapon list.
            body.AddComponent<CapsuleCollider>().height = 2f;
            chaser = body.AddComponent<EnemyChaser>();
            chaser._damageableType = BaseDamageable.DamageableType.Enemy;
            chaser.weapons = new List<EnemyWeapon>();
            chaser.flyingAvatar = new GameObject("Avatar");
            chaser.flyingAvatar.transform.SetParent(body.transform);
            EngineLoop.FillBlanks(body);
            // A jock spawner far ahead at z = 150, activated after its types are set, as in
            // BossFight.
            GameObject spawner = new GameObject("Spawner");
            spawner.SetActive(false);
            spawner.transform.SetParent(encounter.transform);
            spawner.transform.position = new Vector3(0f, 0f, 150f);
            spawner.AddComponent<EnemySpawner>().validTypes = new[] { Enemy.Type.jock };
            spawner.SetActive(true);
            ChaseController controller = encounter.AddComponent<ChaseController>();
            controller.chaser = chaser;
            controller.chasePaths = new List<ChasePath>();
            Vector3 from = body.transform.position;
            // Each path has a two-point spline: the wait point first, then the point before it.
            // from then moves on, so each path starts where the last one ended. With
            // ChaseLevel(3f, (0,0,40), (30,0,60)), the paths link z = 10 to (0,0,40), then
            // (0,0,40) to (30,0,60). Each has a wait radius of 5, a run time of 0.5 and the given
            // wait time.
            foreach (Vector3 to in waitPoints)
            {
                ChasePath path = new GameObject("ChasePath").AddComponent<ChasePath>();
                path.spline = path.gameObject.AddComponent<BezierSpline>();
                path.spline.points.Add(new BezierPoint(to, to, to));
                path.spline.points.Add(new BezierPoint(from, from, from));
                path.waitPosition = new GameObject("WaitPosition").transform;
                path.waitPosition.position = to;
                path.waitPositionRadius = 5f;
                path.chasePathTime = 0.5f;
                path.chaseWaitTime = waitTime;
                controller.chasePaths.Add(path);
                from = to;
            }
            encounter.AddComponent<EnemyEncounter>();
            CharacterRunner runner = new GameObject("Runner").AddComponent<CharacterRunner>();
            runner.playableDir = runner.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            runner.playableDir.duration = 60;
        });
        return chaser;
    }

    [Fact]
    public void OutrunningTheChaserAlongItsPathsWinsTheChase()
    {
        EnemyChaser chaser = ChaseLevel(3f, new Vector3(0f, 0f, 40f), new Vector3(30f, 0f, 60f));
        ChaseUI ui = RM.ui.GetComponentInChildren<ChaseUI>();
        // Waits until the chaser is running its first path and the chase UI is tracking it.
        GameHarness.RunUntil(() => chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Running && ui.chaseTarget == chaser, 600);
        EngineLoop.Step();
        Assert.True(ui.chaseUIRenderer.enabled);
        Assert.Equal(UnityEngine.Playables.PlayState.Playing, Object.FindObjectOfType<CharacterRunner>().playableDir.state);
        Assert.False(ui.waitUIRenderer.enabled);
        GameHarness.RunUntil(() => chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Waiting, 600);
        EngineLoop.Run(30);
        Assert.False(ui.chaseUIRenderer.enabled);
        Assert.True(ui.waitUIRenderer.enabled);
        // After thirty frames of a three-second wait, the wait meter's amount is expected between
        // 0.7 and 0.9.
        Assert.InRange(ui.waitUIRenderer.material.GetFloat("_Amount"), 0.7f, 0.9f);
        // The expected scale works out as 0.1 + 0.9 × 60 / 90 = 0.1 + 0.6 = 0.7, compared to two
        // decimal places.
        Assert.Equal(0.1f + 0.9f * (100f - 40f) / 90f, ui.chaseUI.localScale.x, 2);
        Assert.Equal(new Vector2(0f, 40f), new Vector2(chaser.transform.position.x, chaser.transform.position.z));
        // The player at z = 37 is 3 from the wait point at z = 40, inside the radius of 5, so the
        // chaser sets off on its second path.
        RM.mechController.transform.position = new Vector3(0f, 0f, 37f);
        GameHarness.RunUntil(() => chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Running, 600);
        GameHarness.RunUntil(() => chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Waiting, 600);
        Assert.Equal(new Vector2(30f, 60f), new Vector2(chaser.transform.position.x, chaser.transform.position.z));
        // A finish region at (30, 0, 70) that turns on the inactive win trigger when reached.
        OnRegion finish = new GameObject("FinishRegion").AddComponent<OnRegion>();
        finish.transform.position = new Vector3(30f, 0f, 70f);
        finish.transform.localScale = new Vector3(10f, 10f, 10f);
        GameObject goal = Body("WinTrigger", finish.transform.position);
        goal.SetActive(false);
        goal.AddComponent<PlayerWinTrigger>();
        finish.objectsToEnable = new[] { goal };
        finish.monoBehavioursToEnable = new MonoBehaviour[0];
        // (28, 58) is about 2.8 from the last wait point at (30, 60), inside its radius. The
        // chaser dies while the player lives, but the win trigger stays off until the player
        // reaches the finish region.
        RM.mechController.transform.position = new Vector3(28f, 0f, 58f);
        GameHarness.RunUntil(() => !chaser.GetIsAlive(), 600);
        Assert.True(RM.mechController.GetIsAlive());
        EngineLoop.Run(30);
        Assert.False(goal.activeSelf);
        RM.mechController.transform.position = new Vector3(30f, 0f, 70f);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 600);
        // The region turns itself off once it has fired.
        Assert.False(finish.enabled);
    }

    // While the chaser waits, the player is in time only within its wait radius or by hitting it; otherwise
    // the wait runs out, the chaser has outrun the player and the player dies.
    [Theory]
    [InlineData(4.5f, false, true)]
    [InlineData(5.5f, false, false)]
    [InlineData(5.5f, true, true)]
    public void TheChaserWaitsForThePlayerOnlyWithinItsRadius(float distance, bool hit, bool playerLives)
    {
        // A single path ending at (0, 0, 40), with a one-second wait.
        EnemyChaser chaser = ChaseLevel(1f, new Vector3(0f, 0f, 40f));
        GameHarness.RunUntil(() => chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Waiting, 600);
        // The player stands at the wait point's depth, offset sideways by distance. 4.5 is inside
        // the radius of 5 and 5.5 is outside it. The hit in the third row keeps the player alive
        // even outside the radius.
        RM.mechController.transform.position = new Vector3(chaser.transform.position.x + distance, 0f, 40f);
        if (hit)
        {
            chaser.OnHit(chaser.transform.position, 1);
        }
        GameHarness.RunUntil(() => !chaser.GetIsAlive(), 120);
        Assert.Equal(playerLives, RM.mechController.GetIsAlive());
    }

    // Each crystal stage caps the damage the vulnerable boss takes; reaching the cap shields it and ends
    // the stage at once.
    [Theory]
    [InlineData(5, 2, 2, 6, false)]
    [InlineData(5, 4, 4, 5, true)]
    [InlineData(3, 5, 1, 7, true)]
    public void AVulnerableBossTakesDamageUpToItsStageCap(int cap, int firstHit, int secondHit, int health, bool stageEnds)
    {
        // Ten health and three stages, each capped at cap.
        BossFight(10, cap, cap, cap);
        BossEncounter fight = RM.bossEncounter;
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Vulnerable, 600);
        fight.Boss.OnHit(fight.Boss.transform.position, firstHit);
        fight.Boss.OnHit(fight.Boss.transform.position, secondHit);
        // Rows: cap 5, hits 2 and 2 give 10 - 4 = 6 with the stage still open. Cap 5, hits 4 and 4
        // stop at the cap, giving 10 - 5 = 5. Cap 3, hits 5 and 1: the first hit is cut to 3,
        // giving 7, and the second lands on the shielded boss, so health stays 7.
        Assert.Equal(health, fight.Boss.CurrentHealth);
        // Two frames let the encounter leave the vulnerable state when the cap has been reached.
        EngineLoop.Run(2);
        Assert.Equal(stageEnds, fight.CurrentState != BossEncounter.State.Vulnerable);
        Assert.Equal(stageEnds, fight.Boss.GetShield());
    }

    // A killing hit on the last crystal stage only brings the boss to its death blow; before that stage it
    // kills the boss outright, which counts as the early kill.
    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void AKillingHitBringsTheDeathBlowOnlyOnTheLastStage(int stages, bool deathBlow)
    {
        // Three health and `stages` stages, each able to take all of it.
        BossData data = BossFight(3, Enumerable.Repeat(3, stages).ToArray());
        BossEncounter fight = RM.bossEncounter;
        GameHarness.RunUntil(() => fight.CurrentState == BossEncounter.State.Vulnerable, 600);
        // A hit of 3 takes all the health in the first vulnerable stage. With two stages the boss
        // is left alive in death blow mode at deathBlowHP. With three it dies with 0 health. Both
        // rows expect the early-kill flag to be set.
        fight.Boss.OnHit(fight.Boss.transform.position, 3);
        Assert.Equal(deathBlow, fight.Boss.isInDeathBlowMode);
        Assert.Equal(deathBlow, fight.Boss.GetIsAlive());
        Assert.Equal(deathBlow ? data.deathBlowHP : 0, fight.Boss.CurrentHealth);
        Assert.True(GameDataManager.saveData.playerAchievementData.earlyGreenKillTemple);
        EngineLoop.Run(2);
        // Two frames later the encounter moves to the death performance or to Defeated.
        Assert.Equal(deathBlow ? BossEncounter.State.DeathPerformance : BossEncounter.State.Defeated, fight.CurrentState);
    }

    // The level's ground, its top at the given height.
    static void Floor(float top)
    {
        GameObject floor = new GameObject("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        // The box is one unit tall and centred half a unit below `top`, so its top is exactly at
        // `top`. Floor(-1f) centres it at -1.5.
        floor.transform.position = new Vector3(0f, top - 0.5f, 0f);
    }

    // The book of life ends its level: its gate when the player stands in it, the book itself when the player,
    // near enough for it to open, telefrags into it with the book's own card.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheBookOfLifeEndsItsLevel(bool telefrag)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        GameObject gate = null;
        BookOfLife book = null;
        StartLevel("GRID_PORT", () =>
        {
            Floor(-1f);
            gate = Body("BookOfLifeGate", new Vector3(0f, 0f, 60f));
            // The gate at z = 60 ends the level when the player stands in it.
            gate.AddComponent<LevelGateBookOfLife>().bookOfLifeObject = new GameObject("Book").transform;
            book = new GameObject("BookOfLife").AddComponent<BookOfLife>();
            // The book stands at z = 30, on the player's way to the gate.
            book.transform.position = new Vector3(0f, 1f, 30f);
            book._damageableType = BaseDamageable.DamageableType.Enemy;
            BoxCollider pages = book.gameObject.AddComponent<BoxCollider>();
            pages.size = new Vector3(4f, 4f, 1f);
            book._collider = pages;
            EngineLoop.FillBlanks(book.gameObject);
        });
        EngineLoop.Run(30);
        // With the player still far away, the book's collider stays off.
        Assert.False(book._collider.enabled);
        if (!telefrag)
        {
            RM.mechController.transform.position = gate.transform.position;
        }
        else
        {
            // Ten units short of the book, near enough for it to open once the card is picked up.
            RM.mechController.transform.position = new Vector3(0f, 0f, 20f);
            RM.mechController.OnPickupCard(Resources.Load<PlayerCardData>("Cards/BOOKOFLIFE"));
            EngineLoop.Run(100);
            Assert.True(book._collider.enabled);
            Assert.True(book.bookAnimator.GetBool("Open"));
            // Closes the item showcase that taking the card opened, then gives the menu ten frames
            // before the card is used.
            MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
            EngineLoop.Run(10);
            // Pressing the alternate fire for one frame telefrags into the book. The second
            // showcase is closed the same way.
            PlayTests.Act(GameInput.GameActions.FireCardAlt).Press();
            EngineLoop.Step();
            PlayTests.Act(GameInput.GameActions.FireCardAlt).Release();
            EngineLoop.Run(100);
            MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        }
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 600);
        Assert.True(GameDataManager.GetLevelStats("GRID_PORT").GetCompleted());
        // The player ends at the book's z of 30 when telefragging, or at the gate's z of 60 when
        // walking in.
        Assert.Equal(telefrag ? 30f : 60f, RM.drifter.transform.position.z, 0);
    }

    // Red's sniper locks on and shoots: a single-target sniper its first target, a predictive one the target
    // the player runs towards; the shot target breaks, the finish object comes on and the sniper is gone.
    [Theory]
    [InlineData(RedSniper.RedSniperType.SingleTarget, 0)]
    [InlineData(RedSniper.RedSniperType.Predictive, 1)]
    public void RedsSniperBreaksItsTarget(RedSniper.RedSniperType type, int shot)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        RedSniper sniper = null;
        Breakable[] targets = null;
        GameObject finish = null;
        StartLevel("GRID_PORT", () =>
        {
            Floor(-1f);
            // Two breakable targets with 3 health: one behind the player at z = -20 and one ahead
            // at z = 40.
            targets = new[] { new Vector3(0f, 1f, -20f), new Vector3(0f, 1f, 40f) }.Select(p =>
            {
                Breakable breakable = Body("Target", p).AddComponent<Breakable>();
                breakable.maxHealth = 3;
                return breakable;
            }).ToArray();
            finish = new GameObject("Finish");
            finish.SetActive(false);
            sniper = new GameObject("RedSniper").AddComponent<RedSniper>();
            sniper.transform.position = new Vector3(30f, 10f, 10f);
            sniper.sniperType = type;
            sniper.targets = targets.Select(t => t.transform).ToArray();
            // Only the first target is listed as the finishing breakable, and the finish object
            // starts inactive.
            sniper.onFinishBreakable = new[] { targets[0] };
            sniper.onFinishEnable = finish;
            sniper.initalDelayLength = 0.5f;
            sniper.onFinishDelayLength = 0.2f;
            EngineLoop.FillBlanks(sniper.gameObject);
        });
        // Holds forward so the player runs towards the target at z = 40, which is what the
        // predictive sniper picks. Waits until the sniper has destroyed itself, then releases.
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() => !sniper, 600);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        Assert.True(finish.activeSelf);
        // Only the shot target is broken: shot 0 expects [false, true] and shot 1 expects [true,
        // false].
        Assert.Equal(new[] { shot != 0, shot != 1 }, targets.Select(t => t.GetIsAlive()).ToArray());
    }

    // The guardian range booster multiplies the alert and lose-target distances of the guardians its spawners
    // hold, or, with none given, of every guardian in the level, from the base it first read.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheGuardianRangeIsMultipliedOnce(bool bySpawner)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        EnemySpawner spawner = null;
        StartLevel("GRID_PORT", () =>
        {
            GameObject encounter = new GameObject("Enemy Encounter");
            GameObject go = new GameObject("GuardianSpawner");
            go.SetActive(false);
            go.transform.SetParent(encounter.transform);
            // The guardian spawns at z = 80, activated after its types are set, as in BossFight.
            go.transform.position = new Vector3(0f, 0f, 80f);
            spawner = go.AddComponent<EnemySpawner>();
            spawner.validTypes = new[] { Enemy.Type.guardian };
            go.SetActive(true);
            encounter.AddComponent<EnemyEncounter>();
            IncreaseGuardianRange range = new GameObject("GuardianRange").AddComponent<IncreaseGuardianRange>();
            range.mult = 2f;
            // An empty spawner list makes the booster apply to every guardian in the level, and
            // not to none.
            range.spawners = bySpawner ? new[] { spawner } : new EnemySpawner[0];
        });
        EngineLoop.Run(30);
        // After thirty frames the distances are still exactly doubled, 30 to 60 and 40 to 80. They
        // were multiplied once from the base, not again on every frame.
        Assert.Equal(2f * 30f, spawner.GetSpawnedEnemy().alertDist);
        Assert.Equal(2f * 40f, spawner.GetSpawnedEnemy().loseTargetDist);
    }

    // Red's final cutscene holds the player still, takes the view to its keyframe and wins the level, with no
    // exception logged on the way.
    [Fact]
    public void RedsFinalCutsceneTakesTheViewToItsKeyframeAndWinsTheLevel()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // A floor with its top at 0 under the player.
        StartLevel("GRID_PORT", () => Floor(0f));
        Transform keyframe = new GameObject("CameraKeyframe").transform;
        keyframe.position = new Vector3(0f, 5f, 10f);
        new GameObject("RedFinalCutscene").AddComponent<RedFinalCutscene>().cameraKeyframe = keyframe;
        // Sends Console.Error into a StringWriter while the cutscene runs. finally restores the
        // old writer even when an assertion inside throws, so later tests log normally.
        System.IO.TextWriter console = System.Console.Error;
        System.IO.StringWriter errors = new System.IO.StringWriter();
        System.Console.SetError(errors);
        try
        {
            // After 150 frames the player's camera holder sits at the keyframe and the player's
            // movement component is off.
            EngineLoop.Run(150);
            Assert.Equal(keyframe.position, RM.drifter.m_cameraHolder.position);
            Assert.False(RM.drifter.enabled);
            GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 600);
        }
        finally
        {
            System.Console.SetError(console);
        }
        // Checked after the writer is restored, so a failure here is not itself captured.
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    // Red's ghost sets off the region it stands in (not one away from it), which brings on what it holds; Red
    // escapes once the player drops below his ledge: the player dies, the view follows Red's ghost and the
    // escape notice replaces the failure; Restart then restarts the level.
    [Fact]
    public void RedsGhostSetsOffItsRegionAndEscapesWhenThePlayerDropsBelowHisLedge()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The floor's top is at 40, and the player is placed 1.5 above it.
        StartLevel("GRID_PORT", () => Floor(40f));
        RM.mechController.transform.position = new Vector3(0f, 41.5f, 0f);
        // Red's ghost is created at the origin, inside the first region only.
        GhostPlayback red = new GameObject("RedGhost").AddComponent<GhostPlayback>();
        red.ghostType = GhostUtils.GhostType.Actor;
        red.actor = GhostPlayback.Actor.Red;
        RedEscaped escape = new GameObject("RedEscaped").AddComponent<RedEscaped>();
        escape.ghostActor = red;
        GameObject chase = new GameObject("Chase"), gone = new GameObject("Gone");
        gone.SetActive(false);
        escape.turnOn = new[] { gone };
        escape.turnOff = new[] { chase };
        GameObject pillar = new GameObject("Pillar");
        TurnOffObject collapse = new GameObject("Collapse").AddComponent<TurnOffObject>();
        collapse.enabled = false;
        collapse.gameObjectsToTurnOff = new[] { pillar };
        // Two regions, each 4 units across and both watching Red's ghost: one at the origin and
        // one at z = 50. Each turns on the disabled collapse.
        OnRegion[] regions = new[] { Vector3.zero, new Vector3(0f, 0f, 50f) }.Select(p =>
        {
            OnRegion region = new GameObject("Region").AddComponent<OnRegion>();
            region.transform.position = p;
            region.transform.localScale = new Vector3(4f, 4f, 4f);
            region.ghostPlayback = red;
            region.objectsToEnable = new GameObject[0];
            region.monoBehavioursToEnable = new MonoBehaviour[] { collapse };
            return region;
        }).ToArray();
        EngineLoop.Run(30);
        // Only the region at the origin, where the ghost stands, fires. It then turns itself off,
        // the collapse switches on and the pillar goes off, while the far region stays on.
        Assert.Equal(new[] { false, true }, regions.Select(r => r.enabled).ToArray());
        Assert.True(collapse.enabled);
        Assert.False(pillar.activeSelf);
        Assert.True(RM.mechController.GetIsAlive());
        Assert.False(gone.activeSelf);
        // Dropping the player to y = 30, below the ledge at 40, kills it within five frames.
        // RedEscaped then turns on `gone`, turns off `chase`, shows the escape notice instead of
        // the failure notice and moves the view to the ghost's feet camera.
        RM.mechController.transform.position = new Vector3(0f, 30f, 0f);
        EngineLoop.Run(5);
        Assert.False(RM.mechController.GetIsAlive());
        Assert.False(RM.drifter.enabled);
        Assert.True(gone.activeSelf);
        Assert.False(chase.activeSelf);
        Assert.True(RM.ui.redEscaped.gameObject.activeSelf);
        Assert.False(RM.ui.failure.gameObject.activeSelf);
        Assert.Equal(red.GetGhostActor().feetCamera.position, RM.drifter.m_cameraHolder.position);
        // Restart is pressed for one frame. The wait ends once the RedEscaped object has been
        // destroyed and the player is alive again.
        PlayTests.Act(GameInput.GameActions.Restart).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Restart).Release();
        GameHarness.RunUntil(() => !escape && RM.mechController.GetIsAlive(), 120);
    }
}
