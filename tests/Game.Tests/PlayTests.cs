/*
 * Drives whole levels end to end through the running game loop. Each test boots the game, builds a
 * level scene in code, presses input actions and steps frames, then asserts on player position,
 * hand contents, menu state and saved stats. PlayLevel is the shared entry point: it registers a
 * scene builder, starts the level and gets past staging, so tests call it, or boot and place a
 * level themselves, before any input helper. The input helpers set or press an action, run a fixed
 * number of frames and release it, so frame counts decide how far the player travels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayTests
{
    // Boots (in the given data folder, or a new one), places the level's content as a level designer
    // would (a floor, the finish gate 30 m ahead, an enemy encounter that place may fill), starts the level
    // through Game.PlayLevel and confirms staging with the start button: frames run until play has begun.
    internal static LevelGate PlayLevel(Action<Transform> place = null, string levelID = "GRID_PORT", string dataFolder = null)
    {
        // The scene builder below assigns this. It stays null until the level scene is actually
        // built during Game.PlayLevel, which is why it is read only after the waits.
        LevelGate gate = null;
        // Passing an existing folder lets a test boot again over the same saved data, as the first
        // test does to check that the best time survives.
        GameHarness.Boot(dataFolder ?? GameHarness.NewDataFolder());
        if (LevelRush.IsLevelRush())
        {
            LevelRush.OnQuitLevelRush(); // a rush an earlier test left running in this process; a new program has none
        }
        // The builder runs when the level scene loads, not here. Everything it creates is captured
        // through closures over gate and place.
        SceneManager.RegisterBuilder(levelID, scene =>
        {
            EngineLoop.FillBlanks(new GameObject("Setup").AddComponent<Setup>().gameObject);
            BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
            // The floor is 1 m thick and centred at y -1.5, so its top is at y -1. Pickups and
            // spawners are placed at that height.
            floor.size = new Vector3(200f, 1f, 200f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            gate = new GameObject("LevelGate").AddComponent<LevelGate>();
            gate.transform.position = new Vector3(0f, 0f, 30f);
            // The gate object's own box is a trigger. The solid barrier is a separate child,
            // parented with worldPositionStays false so it sits at the gate's origin, and is
            // handed to the gate as _collider.
            gate.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            gate._collider = new GameObject("Barrier").AddComponent<BoxCollider>();
            gate._collider.transform.SetParent(gate.transform, false);
            EngineLoop.FillBlanks(gate.gameObject);
            Transform encounter = new GameObject("Enemy Encounter").AddComponent<EnemyEncounter>().transform;
            // place runs after everything else is built, so a callback can find and reshape Floor
            // (as the pit test does) or edit the current level's data.
            place?.Invoke(encounter);
        });
        Singleton<Game>.Instance.PlayLevel(levelID, false);
        // Staging must appear before Start is pressed. A press sent earlier would not confirm
        // anything.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        // Press, one Step, then Release makes the press last a single frame, giving a clean button
        // edge.
        Act(GameInput.GameActions.Start).Press();
        EngineLoop.Step();
        Act(GameInput.GameActions.Start).Release();
        // Returns only once menus are closed and RM.acceptInput is true, so the caller's first
        // input is read by the player.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
        return gate;
    }

    internal static InputAction Act(GameInput.GameActions action)
    {
        // throwIfNotFound is true, so an enum name that does not match an action in the controls
        // asset throws here instead of returning null.
        return Singleton<GameInput>.Instance.Controls.FindAction(action.ToString(), true);
    }

    // An enemy spawner of the encounter, placed as a designer would.
    internal static EnemySpawner Enemy(Transform encounter, Enemy.Type type, Vector3 position)
    {
        GameObject go = new GameObject("Spawner_" + type);
        // The object is inactive while the spawner is added. This way validTypes is set before the
        // component's Awake and OnEnable run, which Unity delays until SetActive(true).
        go.SetActive(false);
        go.transform.SetParent(encounter);
        go.transform.position = position;
        EnemySpawner spawner = go.AddComponent<EnemySpawner>();
        spawner.validTypes = new[] { type };
        go.SetActive(true);
        return spawner;
    }

    // Holds the fire button for a few frames once the drawn card is ready.
    internal static void Fire(int frames = 10)
    {
        // Waits for a card in hand and for the private _isWeaponReloading flag, read by
        // reflection, to be false. This keeps a press from landing during a reload.
        GameHarness.RunUntil(() => RM.mechController.GetCurrentHand().Count > 0 && !(bool)typeof(MechController)
            .GetField("_isWeaponReloading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(RM.mechController));
        Act(GameInput.GameActions.FireCard).Press();
        // The press is held for frames frames. How many rounds that spends depends on the weapon:
        // Fire(3) with the pistol spends one round (3 to 2).
        EngineLoop.Run(frames);
        Act(GameInput.GameActions.FireCard).Release();
        EngineLoop.Step();
    }

    // Turns the view by the given degrees with one frame of mouse movement.
    internal static void Look(float degrees)
    {
        // The value is applied for exactly one Step and then zeroed. The following two frames let
        // the turn settle. The first test shows Look(30f) gives a yaw of 30° within 1°.
        Act(GameInput.GameActions.LookHorizontal).SetValue(degrees);
        EngineLoop.Step();
        Act(GameInput.GameActions.LookHorizontal).SetValue(0f);
        EngineLoop.Run(2);
    }

    [Fact]
    public void PlaysALevelFromStagingToTheResultsAndKeepsTheBestTime()
    {
        string data = GameHarness.NewDataFolder();
        EnemySpawner spawner = null;
        // A jock 3 m ahead, in reach of the starting katana.
        LevelGate gate = PlayLevel(encounter => spawner = Enemy(encounter, global::Enemy.Type.jock, new Vector3(0f, 0f, 3f)), dataFolder: data);
        Enemy enemy = spawner.GetSpawnedEnemy();
        // It spawns with 1 health, so a single hit kills it.
        Assert.Equal(1, enemy.CurrentHealth);
        Assert.False(gate.Unlocked);
        // The player starts at the origin, standing on the floor top.
        Assert.Equal(Vector3.zero, RM.drifter.transform.position, new Vector3Comparer(0.05f));
        Assert.True(RM.drifter.GetIsGrounded());

        Fire();
        Assert.False(enemy.GetIsAlive());
        // The gate needs a couple of frames after the kill to unlock.
        EngineLoop.Run(2);
        Assert.True(gate.Unlocked);

        Look(30f);
        Assert.Equal(30f, RM.drifter.transform.eulerAngles.y, 1f);
        Look(-30f);
        // Turning back by the same amount restores the forward direction, with x zero to 3
        // decimals.
        Assert.Equal(0f, RM.drifter.transform.forward.x, 3);

        Act(GameInput.GameActions.Jump).Press();
        // Jump is held for 10 frames. Landing is then allowed up to 200 frames.
        EngineLoop.Run(10);
        Act(GameInput.GameActions.Jump).Release();
        Assert.True(RM.drifter.transform.position.y > 0.5f && !RM.drifter.GetIsGrounded());
        GameHarness.RunUntil(() => RM.drifter.GetIsGrounded(), 200);
        // Back on the floor, y is 0 to 1 decimal, the same height as the start.
        Assert.Equal(0f, RM.drifter.transform.position.y, 1);

        Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        EngineLoop.Run(20);
        Assert.True(RM.drifter.transform.position.z > 1f && RM.drifter.GetIsGrounded());
        // Holding forward carries the player through the unlocked gate at z 30. Results must
        // appear within 300 frames.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 300);
        Act(GameInput.GameActions.MoveVertical).SetValue(0f);

        LevelStats stats = GameDataManager.levelStats["GRID_PORT"];
        long time = stats.GetTimeLastMicroseconds();
        MenuScreenResults results = (MenuScreenResults)MainMenu.Instance()._screenResults;
        // Times are in microseconds: the run must take between 1 s and 5 s.
        Assert.InRange(time, 1000000, 5000000);
        Assert.Equal(time, stats.GetTimeBestMicroseconds());
        // Medal 4 is the ace, matching the RESULTS_MEDAL_ACE key checked below.
        Assert.Equal(4, stats.GetMedalAchieved());
        Assert.Equal(Game.GetTimerFormatted(time), results._resultsScreenLevelTime.text);
        Assert.Equal("Interface/RESULTS_MEDAL_ACE", results._levelCompleteMedalText_Localized.key);
        Assert.Equal("Interface/RESULTS_MEDAL_ACE_INSIGHT", results._insightEarned_Localized.key);
        Assert.True(stats.IsNewBest());

        // Booting again over the same folder reloads the stats from disk. The best time and medal
        // must match what the run saved.
        GameHarness.Boot(data);
        Assert.Equal(time, GameDataManager.levelStats["GRID_PORT"].GetTimeBestMicroseconds());
        Assert.Equal(4, GameDataManager.levelStats["GRID_PORT"].GetMedalAchieved());
    }

    // A card pickup placed in the level, spawned by its spawner at the given spot.
    internal static void Pickup(string cardID, Vector3 position)
    {
        CardPickupSpawner spawner = new GameObject("CardSpawner").AddComponent<CardPickupSpawner>();
        // The card asset is looked up by ID under Resources/Cards.
        spawner.card = Resources.Load<PlayerCardData>("Cards/" + cardID);
        spawner.transform.position = position;
    }

    static void Walk(float forward, int frames)
    {
        // Forward input is held for frames frames and then zeroed. In these tests, 25 frames at
        // full forward reach a pickup at z 5.
        Act(GameInput.GameActions.MoveVertical).SetValue(forward);
        EngineLoop.Run(frames);
        Act(GameInput.GameActions.MoveVertical).SetValue(0f);
    }

    static void Discard()
    {
        // A one-frame press of FireCardAlt discards the front card. The five extra frames let its
        // ability start.
        Act(GameInput.GameActions.FireCardAlt).Press();
        EngineLoop.Step();
        Act(GameInput.GameActions.FireCardAlt).Release();
        EngineLoop.Run(5);
    }

    static string Hand()
    {
        // Renders the hand as "cardID:ammo" pairs in hand order, for example "PISTOL:3,KATANA:10".
        // A newly taken card appears before the katana.
        return string.Join(",", RM.mechController.GetCurrentHand().ConvertAll(c => c.data.cardID + ":" + c.currentAmmo));
    }

    [Fact]
    public void PicksUpACardFiresItsAmmoAndDiscardsItForItsAbility()
    {
        EnemySpawner spawner = null;
        PlayLevel(encounter =>
        {
            Pickup("PISTOL", new Vector3(0f, -1f, 5f));
            spawner = Enemy(encounter, global::Enemy.Type.jock, new Vector3(0f, 0f, 20f));
        });
        // The level starts with only the katana, holding 10.
        Assert.Equal("KATANA:10", Hand());

        Walk(1f, 25);
        Assert.Equal("PISTOL:3,KATANA:10", Hand());
        // Taking a card for the first time opens the item showcase.
        Assert.True(MainMenu.Instance()._screenItemShowcase.GetIsVisible());
        EngineLoop.Run(100);
        MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        // After the showcase is closed, time runs at normal speed again.
        Assert.Equal(1f, Time.timeScale);

        Fire(3);
        // Three frames of fire spend one pistol round and kill the jock 20 m ahead.
        Assert.Equal("PISTOL:2,KATANA:10", Hand());
        Assert.False(spawner.GetSpawnedEnemy().GetIsAlive());

        float y = RM.drifter.transform.position.y;
        Discard();
        Assert.Equal("KATANA:10", Hand());
        // Discarding the pistol removes it from the hand and lifts the player more than 0.5 m.
        Assert.True(RM.drifter.transform.position.y > y + 0.5f);
    }

    // A trigger hears only what has a body: the idiot-island trigger reaching into the floor stays silent until
    // the player walks in. A card pickup meets only the player: the enemy standing on it leaves it to the player.
    [Fact]
    public void TriggersAndCardPickupsAnswerThePlayer()
    {
        EnemySpawner spawner = null;
        PlayLevel(encounter =>
        {
            BoxCollider island = new GameObject("IdiotIsland").AddComponent<BoxCollider>();
            island.isTrigger = true;
            // At y -1 and 2 m tall, the trigger spans y -2 to 0, reaching into the floor below.
            // Along z it spans 9 to 11.
            island.size = new Vector3(4f, 2f, 2f);
            island.transform.position = new Vector3(0f, -1f, 10f);
            island.gameObject.AddComponent<IdiotIslandAchievement>();
            Pickup("PISTOL", new Vector3(0f, -1f, 5f));
            // The jock stands 1.2 m to the side of the pickup.
            spawner = Enemy(encounter, global::Enemy.Type.jock, new Vector3(1.2f, 0f, 5f));
        });
        // For 30 idle frames neither the floor nor the standing enemy sets off the trigger, and
        // the enemy does not take the card.
        EngineLoop.Run(30);
        Assert.False(GameDataManager.saveData.playerAchievementData.idiotIsland);
        Assert.True(spawner.GetSpawnedEnemy().GetIsAlive());
        Assert.Equal("KATANA:10", Hand());

        TakePickup();
        Assert.Equal("PISTOL:3,KATANA:10", Hand());
        // From the pickup at z 5, 30 more frames of walking carry the player into the island at z
        // 9 to 11.
        Walk(1f, 30);
        Assert.True(GameDataManager.saveData.playerAchievementData.idiotIsland);
    }

    [Fact]
    public void AnEmptiedSidearmFallsBackToTheFistsCard()
    {
        PlayLevel();
        // Ten single-frame shots. The assertion expects the hand to have fallen back to FISTS
        // afterwards.
        for (int shot = 0; shot < 10; shot++)
        {
            Fire(1);
        }
        // The expected ammo is read from the FISTS asset's clipSize, so it follows the card data.
        Assert.Equal("FISTS:" + Resources.Load<PlayerCardData>("Cards/FISTS").clipSize, Hand());
    }

    [Fact]
    public void TheLevelsDiscardLockKeepsTheCardAndItsAbility()
    {
        PlayLevel(encounter =>
        {
            Pickup("PISTOL", new Vector3(0f, -1f, 5f));
            // Set inside the builder, so the lock is on the level before play starts. AlwaysLocked
            // applies to PISTOL.
            Singleton<Game>.Instance.GetCurrentLevel().discardLockData = new[]
            {
                new DiscardLockData { cards = new List<PlayerCardData> { Resources.Load<PlayerCardData>("Cards/PISTOL") }, condition = DiscardLockData.Condition.AlwaysLocked },
            };
        });
        Walk(1f, 25);
        EngineLoop.Run(100);
        MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        EngineLoop.Run(30);
        Assert.Equal("PISTOL:3,KATANA:10", Hand());
        float y = RM.drifter.transform.position.y;
        Discard();
        // With the lock, the discard leaves the hand unchanged.
        Assert.Equal("PISTOL:3,KATANA:10", Hand());
        // The height is unchanged to 2 decimals, so no ability fired.
        Assert.Equal(y, RM.drifter.transform.position.y, 2);
    }

    // The boxer placed beside the start punches the player dead.
    [Fact]
    public void DyingShowsTheRestartAndRestartingReplaysFromStagingWithAFreshTimer()
    {
        PlayLevel(encounter => Enemy(encounter, global::Enemy.Type.boxer, new Vector3(0f, 0f, 2.5f)));
        // Death must come within 300 frames.
        GameHarness.RunUntil(() => !RM.mechController.GetIsAlive(), 300);
        EngineLoop.Run(30);
        // The timer is read 30 frames after death and again 30 frames later. Equal readings show
        // it stopped.
        long stopped = Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds();
        EngineLoop.Run(30);
        Assert.Equal(stopped, Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds());
        Assert.Equal("Interface/PLAYERUI_RESTART", RM.ui.failure_Localized.key);

        // Restart is also a one-frame press. It returns to staging, which needs Start again, just
        // as in PlayLevel.
        Act(GameInput.GameActions.Restart).Press();
        EngineLoop.Step();
        Act(GameInput.GameActions.Restart).Release();
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        Act(GameInput.GameActions.Start).Press();
        EngineLoop.Step();
        Act(GameInput.GameActions.Start).Release();
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
        Assert.True(RM.mechController.GetIsAlive());
        // The new run's timer starts near zero, within 0.1 s.
        Assert.InRange(Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds(), 0, 100000);

        // Walking backward for 450 frames must end with the level back in staging.
        Walk(-1f, 450);
        Assert.Equal(MainMenu.State.Staging, MainMenu.Instance().GetCurrentState());
    }

    // Walks into the open gate with the level timer held at the given time, as a run of that length ends.
    static void WinAt(float seconds)
    {
        // The current playthrough is private to Game and is read by reflection.
        LevelPlaythrough playthrough = (LevelPlaythrough)typeof(Game).GetField("_currentPlaythrough", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Singleton<Game>.Instance);
        Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() =>
        {
            // The override sits inside the predicate, so it is applied again every frame until
            // Results shows. The run therefore ends with the timer at the given time, for example
            // 25.9 s converted to microseconds.
            playthrough.OverrideLevelTimerMicroseconds(Utils.ConvertSeconds_FloatToMicroseconds(seconds));
            return MainMenu.Instance().GetCurrentState() == MainMenu.State.Results;
        }, 300);
        Act(GameInput.GameActions.MoveVertical).SetValue(0f);
    }

    /// <summary>
    /// Each pair straddles a boundary by 0.1 s. Under 26 s gives 4, under 35 s gives 3, under 50 s
    /// gives 2, and over 50 s gives 1.
    /// </summary>
    [Theory]
    [InlineData(25.9f, 4)]
    [InlineData(26.1f, 3)]
    [InlineData(34.9f, 3)]
    [InlineData(35.1f, 2)]
    [InlineData(49.9f, 2)]
    [InlineData(50.1f, 1)]
    public void TheMedalIsTheBestWhoseTimeTheRunBeats(float seconds, int medal)
    {
        PlayLevel();
        WinAt(seconds);
        Assert.Equal(medal, GameDataManager.levelStats["GRID_PORT"].GetMedalAchieved());
        // The expected key is built from the Game.Medal name for the number, upper-cased, so each
        // medal must have a matching localisation key.
        Assert.Equal("Interface/RESULTS_MEDAL_" + ((Game.Medal)medal).ToString().ToUpperInvariant(), ((MenuScreenResults)MainMenu.Instance()._screenResults)._levelCompleteMedalText_Localized.key);
    }

    [Fact]
    public void TheBestTimeAndMedalAreKeptUnlessARunBeatsThem()
    {
        PlayLevel();
        WinAt(30f);
        MenuScreenResults results = (MenuScreenResults)MainMenu.Instance()._screenResults;
        LevelStats stats = GameDataManager.levelStats["GRID_PORT"];
        // After a 30 s first run, a 40 s replay keeps the 30 s best and is not a new best. A 20 s
        // replay becomes the best and raises the medal from 3 to 4.
        foreach ((float seconds, float best, bool newBest) in new[] { (40f, 30f, false), (20f, 20f, true) })
        {
            Singleton<Game>.Instance.PlayLevel(Singleton<Game>.Instance.GetCurrentLevel(), false, true);
            GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
            // This passes staging without pressing Start.
            Singleton<Game>.Instance.SetWaitForStaging(false);
            GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
            WinAt(seconds);
            // Compared in centiseconds, so float-to-microsecond rounding does not matter.
            Assert.Equal(Utils.ConvertSeconds_FloatToCentiseconds(best), Utils.ConvertMicrosecondsToCentiseconds(stats.GetTimeBestMicroseconds()));
            Assert.Equal(newBest, stats.IsNewBest());
            Assert.Equal(newBest, results._levelCompleteNewBestText.activeSelf);
            Assert.Equal(newBest ? 4 : 3, stats.GetMedalAchieved());
        }
        // After the loop the results screen shows the last run, the 20 s one.
        Assert.Equal(Game.GetTimerFormatted(stats.GetTimeLastMicroseconds()), results._resultsScreenLevelTime.text);
    }

    // Dash carries the player forward at the dash speed; the bomb flies ahead and its explosion kills the
    // enemy it lands by, while the player stays put; the stomp slams down and its blast kills what stands
    // within its radius; the fireball carries the player forward like a dash that hurts nothing; the zipline
    // pulls the player to the point looked at (the enemy) and stops short of it; the telefrag carries the
    // player into the enemy, which dies, and gives the RAPTURE card.
    [Theory]
    [InlineData("RIFLE", 16f, 9.5f, 10.5f, true, "KATANA:10")]
    [InlineData("MACHINEGUN", 16f, 0f, 0.1f, false, "KATANA:10")]
    [InlineData("STOMP", 8f, 0f, 0.1f, false, "KATANA:10")]
    [InlineData("FIREBALL", 16f, 9.5f, 10.5f, true, "KATANA:10")]
    [InlineData("DOMINION", 16f, 9f, 10.5f, true, "KATANA:10")]
    [InlineData("BOOKOFLIFE", 16f, 10.5f, 11.5f, false, "RAPTURE:1,KATANA:10")]
    public void ADiscardedCardUsesItsAbility(string cardID, float enemyZ, float minForward, float maxForward, bool enemySurvives, string hand)
    {
        EnemySpawner spawner = null;
        PlayLevel(encounter =>
        {
            Pickup(cardID, new Vector3(0f, -1f, 5f));
            spawner = Enemy(encounter, global::Enemy.Type.jock, new Vector3(0f, 0f, enemyZ));
        });
        TakePickup();
        // Measured after the pickup, so only the ability's own movement counts.
        Vector3 start = RM.drifter.transform.position;
        Discard();
        EngineLoop.Run(80);
        if (MainMenu.Instance()._screenItemShowcase.GetIsVisible())
        {
            MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke(); // the telefrag's RAPTURE card, first seen
            EngineLoop.Run(80);
        }
        Assert.Equal(hand, Hand());
        // Only the forward (z) displacement is checked. The stomp and bomb cases require under 0.1
        // m.
        Assert.InRange(RM.drifter.transform.position.z - start.z, minForward, maxForward);
        Assert.Equal(enemySurvives, spawner.GetSpawnedEnemy().GetIsAlive());
    }

    // Takes the card pickup placed ahead and closes the card's showcase that its first pickup brings up.
    internal static void TakePickup()
    {
        // 25 frames forward reach the pickup at z 5. The next 100 frames give the showcase time to
        // open before its done button is clicked.
        Walk(1f, 25);
        EngineLoop.Run(100);
        MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        EngineLoop.Run(30);
    }

    // The floor ends in a ledge 10 m ahead over a pit floor 5 m down, which the level's fail-state detector
    // watches: the plain one by the player's height, the deluxe one by the cards that could get the run out
    // (PISTOL's Elevate) while the player stands in the pit's region.
    [Theory]
    [InlineData(false, null, true)]
    [InlineData(true, null, true)]
    [InlineData(true, "PISTOL", false)]
    public void FallingIntoThePitRaisesTheRestartAlertUnlessACardCanGetTheRunOut(bool deluxe, string cardID, bool alert)
    {
        PlayLevel(encounter =>
        {
            // Shrunk to 10 by 20, the floor spans z -10 to 10, so the ledge is at z 10.
            GameObject.Find("Floor").GetComponent<BoxCollider>().size = new Vector3(10f, 1f, 20f);
            BoxCollider pit = new GameObject("PitFloor").AddComponent<BoxCollider>();
            pit.size = new Vector3(200f, 1f, 200f);
            // This floor's top is at y -6, 5 m below the main floor's top.
            pit.transform.position = new Vector3(0f, -6.5f, 0f);
            BoxCollider region = new GameObject("PitRegion").AddComponent<BoxCollider>();
            region.isTrigger = true;
            region.size = new Vector3(200f, 6f, 200f);
            // The region spans y -8 to -2, so only a player in the pit is inside it.
            region.transform.position = new Vector3(0f, -5f, 0f);
            if (cardID != null)
            {
                Pickup(cardID, new Vector3(0f, -1f, 5f));
            }
            GameObject detector = new GameObject("FailState Detector");
            // The detector is configured while inactive so all its fields are set before it wakes.
            detector.SetActive(false);
            if (deluxe)
            {
                FailStateDetector_Deluxe d = detector.AddComponent<FailStateDetector_Deluxe>();
                d.neededCards = new[] { FailStateDetector_Deluxe.CardTypes.Elevate };
                d.availableResources_Enemies = new EnemySpawner[0];
                d.dontDestroy = new ObjectSpawner[0];
                // Every array is assigned, even the empty ones, so the detector gets no null
                // lists.
                d.dontKill = d.dontTriggerIfEnemiesDead = new EnemySpawner[0];
                d.dontTriggerIfDestroyed = new Breakable[0];
                d.dontTriggerIfPlayerInRegion = new Collider[0];
                d.onlyTriggerIfPlayerInRegion = new Collider[] { region };
            }
            else
            {
                detector.AddComponent<FailStateDetector>().conditions = new[]
                {
                    new FailStateDetector.FailStateCondition { conditionType = FailStateDetector.FailStateCondition.ConditionType.PlayerBelowHeight, belowHeightCheckY = -3f },
                };
            }
            detector.SetActive(true);
        });
        if (cardID != null)
        {
            TakePickup();
        }
        PlayerUIAlert ui = RM.overlayUI.uiAlertObject;
        // 200 frames on the floor must raise no alert.
        EngineLoop.Run(200);
        Assert.False(ui.internalHolder.gameObject.activeSelf);

        Walk(1f, 60);
        EngineLoop.Run(240);
        // 60 frames of walking carry the player off the ledge, and 240 more let them land alive in
        // the pit.
        Assert.True(RM.drifter.GetIsGrounded() && RM.drifter.transform.position.y < -4f && RM.mechController.GetIsAlive());
        Assert.Equal(alert, ui.internalHolder.gameObject.activeSelf);
        // The alert text key is the restart alert when it shows, and null when it does not.
        Assert.Equal(alert ? PlayerUIAlertManager.ALERT_TEXT_RESTART : null, ui.textBox_Localized.key);
    }

    // A discarded Resurrect card opens the portal where the player stands; the next death brings the player
    // back to it alive, once: the portal closes, and a death after that is a death.
    [Fact]
    public void TheResurrectionPortalBringsTheKilledPlayerBackToItOnce()
    {
        PlayLevel(encounter => Pickup("RESURRECT", new Vector3(0f, -1f, 5f)));
        TakePickup();
        // The portal opens at the player's position at the moment of the discard.
        Vector3 portal = RM.drifter.transform.position;
        Discard();
        Assert.True(RM.mechController.resurrectionPortal.GetIsActive() && RM.ui.resurrectIndicatorHolder.activeSelf);
        Walk(1f, 30);
        Assert.True(RM.drifter.transform.position.z > portal.z + 3f);
        // The portal object sits 1 m below that player position.
        Assert.Equal(portal - Vector3.up, RM.mechController.resurrectionPortal.transform.position, new Vector3Comparer(0.01f));

        // One point of damage from just ahead is enough to kill here.
        RM.mechController.OnHit(1, RM.drifter.transform.position + Vector3.forward);
        EngineLoop.Run(2);
        // Two frames later the player is alive again at the portal, and the portal and its
        // indicator are gone.
        Assert.True(RM.mechController.GetIsAlive());
        Assert.Equal(portal, RM.drifter.transform.position, new Vector3Comparer(0.1f));
        Assert.False(RM.mechController.resurrectionPortal.GetIsActive() || RM.ui.resurrectIndicatorHolder.activeSelf);
        RM.mechController.OnHit(1, RM.drifter.transform.position + Vector3.forward);
        // A hit right after coming back still leaves the player alive.
        Assert.True(RM.mechController.GetIsAlive());

        EngineLoop.Run(120);
        RM.mechController.OnHit(1, RM.drifter.transform.position + Vector3.forward);
        // 120 frames later, the same hit is fatal.
        Assert.False(RM.mechController.GetIsAlive());
    }

    // A resurrection that cuts a tripwire's discharge short leaves the wire armed: the player, back at the
    // portal, who walks into its beam again trips it again.
    [Fact]
    public void ATripwireCutShortByAResurrectionTripsAgain()
    {
        EnemySpawner spawner = null;
        PlayLevel(encounter =>
        {
            Pickup("RESURRECT", new Vector3(0f, -1f, 5f));
            spawner = Enemy(encounter, global::Enemy.Type.tripwire, new Vector3(10f, 0f, 12f));
            // At x 10 and turned -90° about y, the spawner faces along -x, across the walking path
            // at z 12.
            spawner.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        });
        TripwireWeapon wire = (TripwireWeapon)spawner.GetSpawnedEnemy().CurrentWeapon;
        TakePickup();
        Vector3 portal = RM.drifter.transform.position;
        Discard();

        Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        // The wire must trip within 60 frames of walking. The player is then kept walking until
        // past z 14, with at most 10 frames allowed for that.
        GameHarness.RunUntil(() => wire.IsRunningTripRoutine, 60);
        GameHarness.RunUntil(() => RM.drifter.transform.position.z > 14f, 10);
        Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        Assert.True(wire.IsRunningTripRoutine);
        RM.mechController.OnHit(1, RM.drifter.transform.position + Vector3.forward);
        EngineLoop.Run(60);
        Assert.True(RM.mechController.GetIsAlive());
        Assert.Equal(portal, RM.drifter.transform.position, new Vector3Comparer(0.1f));
        // After the player comes back at the portal, the trip routine is no longer running.
        Assert.False(wire.IsRunningTripRoutine);

        Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        // Walking forward again must trip the wire again within 60 frames.
        GameHarness.RunUntil(() => wire.IsRunningTripRoutine, 60);
        Act(GameInput.GameActions.MoveVertical).SetValue(0f);
    }

    // TUT_MOVEMENT with one of each object a level designer places: each card holder and object spawner holds its
    // object, the goal's gate 30 m ahead finishing the level when the player, not a crate in it, enters. Won at once
    // with an ace and replayed, the dark insight, hidden before, is there, and a level whose goal is the book of life
    // gets the book. The chest and a crystal, broken, drop their card, which the player walks over to and takes; the
    // vendor, hit, vends.
    [Fact]
    public void EachObjectALevelPlacesIsSpawnedAndPlaysItsPart()
    {
        // This test boots and places its level itself through MenusTests instead of using
        // PlayLevel.
        GameHarness.Boot(GameHarness.NewDataFolder());
        // Maps each holder type to the component its spawned object must carry.
        var holders = new Dictionary<CardPickupSpawner.Type, Type>
        {
            [CardPickupSpawner.Type.Card] = typeof(CardPickup), [CardPickupSpawner.Type.Chest] = typeof(Breakable),
            [CardPickupSpawner.Type.Respawner] = typeof(CardPickupRespawner), [CardPickupSpawner.Type.Vendor] = typeof(CardVendor),
            [CardPickupSpawner.Type.Crystal] = typeof(BreakableCrystal), [CardPickupSpawner.Type.Crystal_Large] = typeof(BreakableCrystal),
            [CardPickupSpawner.Type.Crystal_Forcefield] = typeof(BreakableCrystal), [CardPickupSpawner.Type.Crystal_Explosive] = typeof(BreakableCrystal),
            [CardPickupSpawner.Type.Crystal_Explosive_Shell] = typeof(BreakableCrystal),
        };
        var objects = new Dictionary<ObjectSpawner.Type, Type>
        {
            [ObjectSpawner.Type.Goal] = typeof(LevelGate), [ObjectSpawner.Type.ExplosiveBarrel] = typeof(BreakableBarrel),
            [ObjectSpawner.Type.BreakablePlatform] = typeof(BreakablePlatform), [ObjectSpawner.Type.EnvironmentPortal] = typeof(EnvironmentPortal),
        };
        var spawners = new Dictionary<CardPickupSpawner.Type, CardPickupSpawner>();
        var objectSpawners = new Dictionary<ObjectSpawner.Type, ObjectSpawner>();
        MenusTests.PlaceFloor("TUT_MOVEMENT", place: () =>
        {
            new GameObject("Enemy Encounter").AddComponent<EnemyEncounter>();
            int placed = 0;
            foreach (CardPickupSpawner.Type type in holders.Keys)
            {
                CardPickupSpawner spawner = new GameObject("Spawn_" + type).AddComponent<CardPickupSpawner>();
                spawner.holderType = type;
                spawner.card = Singleton<Game>.Instance.GetGameData().GetCard("RIFLE");
                // Holders alternate x between -6 and 6 and step 3 m along z: the first is at (-6,
                // -1, 4), the second at (6, -1, 7). The ninth leaves placed at 9.
                spawner.transform.position = new Vector3(placed % 2 == 0 ? -6f : 6f, -1f, 4f + 3f * placed++);
                spawners[type] = spawner;
            }
            // DarkInsight is added to the placement list but is not in objects. The spawn check
            // below skips it, and it is asserted separately.
            foreach (ObjectSpawner.Type type in new List<ObjectSpawner.Type>(objects.Keys) { ObjectSpawner.Type.DarkInsight })
            {
                ObjectSpawner spawner = new GameObject("Spawn_" + type).AddComponent<ObjectSpawner>();
                spawner._objectType = type;
                spawner._environmentPortalData = new EnvironmentPortal.EnvironmentPortalData { portalActor = Resources.Load<ActorData>("Actors/RED") };
                // The goal sits at z 30, where PlayLevel puts its gate. Continuing from placed 9
                // in insertion order, the barrel goes to (18, -1, 6), the platform to (-15, -1,
                // 12), the portal to (18, -1, 18) and DarkInsight to (-15, -1, 24).
                spawner.transform.position = type == ObjectSpawner.Type.Goal ? new Vector3(0f, -1f, 30f) : new Vector3(placed % 2 == 0 ? -15f : 18f, -1f, 6f * (placed++ - 8));
                objectSpawners[type] = spawner;
            }
            GameObject crate = new GameObject("Crate");
            crate.transform.position = new Vector3(0f, -1f, 30f);
            crate.AddComponent<BoxCollider>().isTrigger = true;
            // A trigger with a kinematic body, so it stays in the gate and the gate must tell it
            // apart from the player.
            crate.AddComponent<Rigidbody>().isKinematic = true;
        });
        GameDataManager.GetLevelStats("TUT_MOVEMENT").SetHasCompletedConversationBefore(true);
        MainMenu.Instance().SelectLevel("TUT_MOVEMENT");
        MenusTests.IntoPlay();
        // No medal before the first win.
        Assert.Equal(0, GameDataManager.GetLevelStats("TUT_MOVEMENT").GetMedalAchieved());
        foreach ((CardPickupSpawner.Type type, Type component) in holders)
        {
            GameObject held = spawners[type].GetSpawnedGameObject();
            Assert.True(held != null && held.GetComponent(component) != null, type + " holds no " + component.Name);
        }
        foreach ((ObjectSpawner.Type type, Type component) in objects)
        {
            GameObject held = objectSpawners[type].GetSpawnedObject();
            Assert.True(held != null && held.GetComponent(component) != null, type + " holds no " + component.Name);
        }
        // The dark insight is not spawned on this first run.
        Assert.Null(objectSpawners[ObjectSpawner.Type.DarkInsight].GetSpawnedObject());

        MenuScreenResults results = (MenuScreenResults)MainMenu.Instance()._screenResults;
        MenusTests.WinThenWaitFor(results._buttonReplay);
        Assert.Equal(4, GameDataManager.GetLevelStats("TUT_MOVEMENT").GetMedalAchieved());
        // Set before replaying so the new run's goal carries the book of life.
        Singleton<Game>.Instance.GetGameData().GetLevelData("TUT_MOVEMENT").useBookOfLifeLevelGoal = true;
        results._buttonReplay.ButtonRef.onClick.Invoke();
        MenusTests.IntoPlay();
        Assert.NotNull(objectSpawners[ObjectSpawner.Type.DarkInsight].GetSpawnedObject().GetComponent<DarkInsight>());
        // The book is the goal object's first child.
        Assert.NotNull(objectSpawners[ObjectSpawner.Type.Goal].GetSpawnedObject().transform.GetChild(0).GetComponent<BookOfLife>());

        foreach (CardPickupSpawner.Type type in new[] { CardPickupSpawner.Type.Chest, CardPickupSpawner.Type.Crystal })
        {
            BaseDamageable holder = spawners[type].GetSpawnedGameObject().GetComponent<BaseDamageable>();
            // A hit for the holder's full current health must return true and break it.
            Assert.True(holder.OnHit(holder.transform.position, holder.CurrentHealth));
            CardPickup card = holder.GetDroppedCard();
            Vector3 way = card.transform.position - RM.drifter.transform.position;
            // The signed angle around up, between the current forward and the flat direction to
            // the card, turns the view toward the card.
            Look(Vector3.SignedAngle(RM.drifter.transform.forward, new Vector3(way.x, 0f, way.z), Vector3.up));
            Act(GameInput.GameActions.MoveVertical).SetValue(1f);
            // The card compares equal to null once Unity destroys it on pickup.
            GameHarness.RunUntil(() => card == null, 120);
            Act(GameInput.GameActions.MoveVertical).SetValue(0f);
            EngineLoop.Run(100);
            // Taking the card opens the showcase, which is closed before the next holder.
            MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        }
        Assert.True(spawners[CardPickupSpawner.Type.Chest].CardHasBeenCollected);
        // With both rifles taken, the hand holds one RIFLE entry with 4 rounds.
        Assert.Equal("RIFLE:4,KATANA:10", Hand());

        CardVendor vendor = spawners[CardPickupSpawner.Type.Vendor].GetSpawnedGameObject().GetComponent<CardVendor>();
        // A single hit must bring the vending-use counter to 1 within 300 frames.
        vendor.OnHit(vendor.transform.position, 1);
        GameHarness.RunUntil(() => GameDataManager.saveData.playerAchievementData.vendingMachineUses == 1, 300);
    }

    /// <summary>
    /// Equality within a distance tolerance, used for the position assertions.
    /// </summary>
    class Vector3Comparer : IEqualityComparer<Vector3>
    {
        readonly float _tolerance;
        public Vector3Comparer(float tolerance) { _tolerance = tolerance; }
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude <= _tolerance;
        /// <summary>
        /// Every vector gets the same hash because vectors within the tolerance must hash alike.
        /// Assert.Equal decides by Equals.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }
}
