/*
 * Drives the game's level rush end to end through its menus and inputs, with each scenario on a
 * fresh launch. Launch resets the rush statics, boots a data folder and sets up both red levels;
 * LaunchUnlocked saves the red unlock (and hell if asked) and launches again from that save.
 * StartRedRush walks the title to the rush screen and starts the red rush. Stage waits for each
 * level's staging screen, returns its level and counter and starts play, and GhostsTests.WinAt
 * finishes the level at a given time. The tests check the rush clock, saved bests, Steam rows and
 * achievements, hell health and miracles, level order and unlock gating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and calls Dispose after it, so every test, passed or
/// failed, leaves the rush statics reset for the next.
/// </summary>
public class RushTests : IDisposable
{
    // The red rush of the shipped data: its two levels, in campaign order.
    static readonly string[] RedLevels = { "TUT_MOVEMENT", "TUT_SHOOTINGRANGE" };

    // A rush still running when a test ends ends with the program, as a new launch starts without one.
    public void Dispose()
    {
        Relaunch();
    }

    // Each boot is a new launch of the program: the game's static rush and Steam state start over.
    static void Relaunch()
    {
        GameHarness.NewProcess();
        // The names must match the private static fields exactly: GetField returns null for an
        // unknown name and the SetValue call then throws, so a renamed field breaks every test
        // here.
        foreach (string name in new[] { "m_currentLevelRush", "m_completedLevelRushStats" })
        {
            typeof(LevelRush).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new LevelRushStats());
        }
    }

    // Boots and places the red levels' content as a level designer would: a floor, the finish gate 30 m
    // ahead, an empty encounter, and whatever place adds.
    static MainMenu Launch(string data, Action place = null)
    {
        // Relaunch comes before Boot so the boot never sees a rush or completed stats left by an
        // earlier launch in the same process.
        Relaunch();
        GameHarness.Boot(data);
        foreach (string levelID in RedLevels)
        {
            // The place action is handed to the setup of each red level, not only the first.
            MenusTests.PlaceFloor(levelID, gate: true, place);
        }
        return MainMenu.Instance();
    }

    // Unlocks the red rush (and hell for every rush if asked) in the save, then boots again with it.
    static MainMenu LaunchUnlocked(string data, bool hell = false, Action place = null)
    {
        // This first boot only makes a save to unlock into, so its content setup leaves out place.
        Launch(data);
        LevelRush.UnlockLevelRush(LevelRush.LevelRushType.RedRush);
        if (hell)
        {
            LevelRush.UnlockHellRush();
        }
        // The second Launch relaunches and boots the same folder, so the unlocks reach this menu
        // only through what was saved.
        return Launch(data, place);
    }

    // The title's level rush entry, whose screen shows the faces of the unlocked rushes only; then the red face.
    static void StartRedRushScreen(MainMenu menu)
    {
        menu._screenTitle.levelRushButton.GetComponent<Button>().onClick.Invoke();
        // Thirty frames let the title hand over to the rush screen before its state and faces are
        // read.
        EngineLoop.Run(30);
        MenuScreenLevelRush rush = menu._screenLevelRush;
        // Only the red rush is unlocked, so the red face shows and the heaven face stays hidden.
        Assert.Equal((MainMenu.State.LevelRush, true, false), (menu.GetCurrentState(), rush.redButton.gameObject.activeSelf, rush.heavenButton.gameObject.activeSelf));
        rush.redButton.ButtonRef.onClick.Invoke();
        EngineLoop.Run(5);
    }

    // From the title: the red face, hell if asked, shuffle off if asked, then start.
    static void StartRedRush(MainMenu menu, bool hell = false, bool shuffle = true)
    {
        StartRedRushScreen(menu);
        MenuScreenLevelRush rush = menu._screenLevelRush;
        if (hell)
        {
            rush.hellToggle.OnPointerClick(null);
        }
        // Clicking a toggle with no pointer data flips it; shuffle starts on, so it is clicked
        // only to turn it off, and tests that expect TUT_MOVEMENT first pass shuffle: false.
        if (!shuffle)
        {
            rush.shuffleToggle.OnPointerClick(null);
        }
        rush.startRushButton.onClick.Invoke();
    }

    // Waits for the next level's staging, reads its level and rush counter, and starts it with the start button.
    static string Stage(MainMenu menu)
    {
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Staging);
        // The result reads like "TUT_MOVEMENT #1/2": the level ID, then this level's place out of
        // the rush's levels.
        string staged = Singleton<Game>.Instance.GetCurrentLevel().levelID + " " + menu._screenStaging.levelRushText.text;
        // Press and release fall in separate frames so the game sees a pressed start input.
        PlayTests.Act(GameInput.GameActions.Start).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Start).Release();
        // Returning only once the menu is closed and input is accepted lets the caller play at
        // once.
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.None && RM.acceptInput);
        return staged;
    }

    /// <summary>
    /// Rush clocks and saved best times are compared in this unit, so expected seconds go through
    /// the game's own conversion.
    /// </summary>
    static long Micro(float seconds)
    {
        return Utils.ConvertSeconds_FloatToMicroseconds(seconds);
    }

    static string Hand()
    {
        // Card IDs in hand order, comma joined, so a prefix such as "PISTOL,FISTS" checks the
        // front of the hand.
        return string.Join(",", RM.mechController.GetCurrentHand().ConvertAll(c => c.data.cardID));
    }

    static void Discard()
    {
        // The alternate fire input, pressed and released a frame apart, discards; in a hell rush
        // discarding a miracle opens the miracle screen.
        PlayTests.Act(GameInput.GameActions.FireCardAlt).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.FireCardAlt).Release();
        EngineLoop.Run(5);
    }

    [Fact]
    public void ARedRushRunsItsTwoLevelsFromTheTitleOnOneClockAndSavesItsBest()
    {
        string data = GameHarness.NewDataFolder();
        GameObject hidden = null;
        // The object carries DisableIfLevelRush and is kept in hidden to check that the rush
        // switches it off.
        MainMenu menu = LaunchUnlocked(data, place: () => hidden = new GameObject("NotInRush").AddComponent<DisableIfLevelRush>().gameObject);
        StartRedRush(menu, shuffle: false);

        Assert.Equal("TUT_MOVEMENT #1/2", Stage(menu));
        Assert.False(hidden.activeSelf);
        GhostsTests.WinAt(10f);
        MenuScreenResults results = (MenuScreenResults)menu._screenResults;
        // The results screen shows the rush clock: after a 10 s first level, 10 s.
        Assert.Equal(Game.GetTimerFormatted(Micro(10f)), results._resultsScreenLevelTime.text);
        Assert.Equal("TUT_SHOOTINGRANGE #2/2", Stage(menu));
        GhostsTests.WinAt(12f);
        // The clock carries across levels: 10 s plus 12 s shows 22 s on the second results screen,
        // not 12 s.
        Assert.Equal(Game.GetTimerFormatted(Micro(22f)), results._resultsScreenLevelTime.text);

        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.LevelRushComplete, 1000);
        EngineLoop.Run(5);
        MenuScreenLevelRushComplete complete = menu._screenLevelRushComplete;
        Assert.Equal(Game.GetTimerFormatted(Micro(22f)), complete.timeText.text);
        Assert.True(complete.clearedText.activeSelf);
        // Without hell, the complete screen names the heaven variant of the red rush and grants
        // only the heaven achievement.
        Assert.Equal("Interface/LEVELRUSH_10_RED_TITLE_HEAVEN", complete._rushName.key);
        Assert.Equal(new[] { "1 Player 0:22.000 *" }, SteamTests.Rows(complete._leaderboardsRef));
        Assert.True(SteamTests.Achieved("LEVELRUSH_RED_HEAVEN"));
        Assert.False(SteamTests.Achieved("LEVELRUSH_RED_HELL"));

        // A fresh launch from the same folder reads the rush data back from the save.
        Launch(data);
        LevelRushData saved = LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush);
        // Heaven keeps the 22 s total; hell stays at -1, with no time stored.
        Assert.Equal((Micro(22f), -1L), (saved.bestTime_HeavenMicroseconds, saved.bestTime_HellMicroseconds));
        // Rush levels do not write the level's own best time, so the 10 s first level is not its
        // saved best.
        Assert.NotEqual(Micro(10f), GameDataManager.levelStats["TUT_MOVEMENT"].GetTimeBestMicroseconds());
    }

    [Fact]
    public void DyingInAHeavenRushReplaysTheLevelWithTheTimeSpentStillOnTheClock()
    {
        MainMenu menu = LaunchUnlocked(GameHarness.NewDataFolder());
        StartRedRush(menu, shuffle: false);
        Stage(menu);
        // The hit after 120 frames of play must leave one to three seconds on the rush clock, so
        // time before death is counted.
        EngineLoop.Run(120);
        RM.mechController.OnHit(1, Vector3.forward);
        long spent = LevelRush.GetCurrentLevelRushTimerMicroseconds();
        Assert.InRange(spent, Micro(1f), Micro(3f));

        // Restart after a heaven death stages the same level again instead of ending the rush.
        PlayTests.Act(GameInput.GameActions.Restart).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Restart).Release();
        Assert.Equal("TUT_MOVEMENT #1/2", Stage(menu));
        // The replayed level's timer starts from the spent time, not zero, within a tenth of a
        // second.
        Assert.InRange(Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds(), spent, spent + Micro(0.1f));
        GhostsTests.WinAt(10f);
        // Finishing at 10 s leaves exactly spent plus 10 s: with 2 s spent, 12 s.
        Assert.Equal(spent + Micro(10f), LevelRush.GetCurrentLevelRushTimerMicroseconds());
    }

    [Fact]
    public void TheBestRushTimeIsKeptUnlessARestartedRushBeatsIt()
    {
        MainMenu menu = LaunchUnlocked(GameHarness.NewDataFolder());
        MenuScreenLevelRushComplete complete = menu._screenLevelRushComplete;
        StartRedRush(menu, shuffle: false);
        // Runs total 22 s, 30 s and 16 s: the slower second run leaves the 22 s best, the third
        // replaces it with 16 s.
        foreach ((float first, float second, float best) in new[] { (10f, 12f, 22f), (15f, 15f, 22f), (8f, 8f, 16f) })
        {
            // The first pass starts from the title; later passes start from the complete screen's
            // restart.
            if (menu.GetCurrentState() == MainMenu.State.LevelRushComplete)
            {
                complete.OnRestartButtonPressed();
            }
            Stage(menu);
            GhostsTests.WinAt(first);
            Stage(menu);
            GhostsTests.WinAt(second);
            GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.LevelRushComplete, 1000);
            EngineLoop.Run(5);
            Assert.Equal(Game.GetTimerFormatted(Micro(first + second)), complete.timeText.text);
            Assert.Equal(Micro(best), LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush).bestTime_HeavenMicroseconds);
        }
    }

    // The pause screen's and the complete screen's restart play the rush again from its first level with a
    // fresh clock; the back input on the complete screen leaves the rush for the rush screen.
    [Fact]
    public void ARushRestartsFromPauseAndFromItsEndAndBackLeavesIt()
    {
        MainMenu menu = LaunchUnlocked(GameHarness.NewDataFolder());
        MenuScreenLevelRushComplete complete = menu._screenLevelRushComplete;
        StartRedRush(menu, shuffle: false);
        Stage(menu);
        GhostsTests.WinAt(10f);
        Stage(menu);
        MenusTests.Tap(GameInput.GameActions.Pause);
        // Pausing in the second level offers the rush restart.
        Assert.True(menu._screenPause._buttonRestartLevelRush.activeSelf);
        menu._screenPause._buttonRestartLevelRush.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("TUT_MOVEMENT #1/2", Stage(menu));
        // The restart clears the clock instead of carrying the first level's 10 s.
        Assert.InRange(LevelRush.GetCurrentLevelRushTimerMicroseconds(), 0, Micro(0.5f));
        for (int run = 0; run < 2; run++)
        {
            GhostsTests.WinAt(10f);
            Stage(menu);
            GhostsTests.WinAt(12f);
            GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.LevelRushComplete, 1000);
            // Only the first finished run restarts from the complete screen; the second stays on
            // it so the back input can be tried.
            if (run == 0)
            {
                complete.buttonsToLoad.Single(b => b.name == "RestartButtonHolder").ButtonRef.onClick.Invoke();
                Assert.Equal("TUT_MOVEMENT #1/2", Stage(menu));
            }
        }
        // Back from the complete screen ends the rush and returns to the rush screen; both runs
        // took 22 s, so the best stays 22 s.
        MenusTests.Tap(GameInput.GameActions.UICancel);
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.LevelRush, 600);
        Assert.False(LevelRush.IsLevelRush());
        Assert.Equal(Micro(22f), LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush).bestTime_HeavenMicroseconds);
    }

    [Fact]
    public void AHellRushCarriesHealthToTheNextLevelAndEndsOnDeathStoringNothing()
    {
        MainMenu menu = LaunchUnlocked(GameHarness.NewDataFolder(), hell: true);
        StartRedRush(menu, hell: true, shuffle: false);
        Stage(menu);
        // A hell rush starts the mech on 3 health.
        Assert.Equal(3, RM.mechController.currentHealth);
        // The first hell level shows an item showcase that must be closed before play; seeing it
        // sets seenHellRushHint, checked below.
        GameHarness.RunUntil(() => menu._screenItemShowcase.GetIsVisible(), 100);
        menu._screenItemShowcase.doneButton.onClick.Invoke();
        RM.mechController.OnHit(1, Vector3.forward);
        int left = RM.mechController.currentHealth;
        // Health is read, not assumed, and must be 1 or 2 after one damage.
        Assert.InRange(left, 1, 2);
        GhostsTests.WinAt(10f);

        Stage(menu);
        // Health carries over: the second level starts with what the first left, not a fresh 3.
        Assert.Equal(left, RM.mechController.currentHealth);
        Assert.True(LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush).seenHellRushHint);
        RM.mechController.OnHit(left, Vector3.forward);
        Assert.False(RM.mechController.GetIsAlive());
        PlayTests.Act(GameInput.GameActions.Restart).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Restart).Release();
        // After a hell death, restart does not replay the level but ends the rush as failed.
        GameHarness.RunUntil(() => menu.GetCurrentState() != MainMenu.State.None, 600);
        Assert.Equal(MainMenu.State.LevelRushCompleteFailed, menu.GetCurrentState());

        EngineLoop.Run(5);
        MenuScreenLevelRushComplete complete = menu._screenLevelRushComplete;
        // A failed rush shows no cleared text, time or leaderboard.
        Assert.False(complete.clearedText.activeSelf || complete.timeText.gameObject.activeSelf || complete._leaderboardsRef.gameObject.activeSelf);
        LevelRushData saved = LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush);
        // Nothing is stored for either variant and no hell achievement is granted.
        Assert.Equal((-1L, -1L), (saved.bestTime_HeavenMicroseconds, saved.bestTime_HellMicroseconds));
        Assert.False(SteamTests.Achieved("LEVELRUSH_RED_HELL"));
    }

    [Fact]
    public void AHellRushsThreeMiraclesEachHandOverTheChosenCardThenRunOut()
    {
        MainMenu menu = LaunchUnlocked(GameHarness.NewDataFolder(), hell: true, place: () =>
        {
            // Four miracle cards lie along the forward path at 3, 9, 15 and 21 m, one more than
            // the rush's three miracles.
            for (int i = 0; i < 4; i++)
            {
                CardPickupSpawner spawner = new GameObject("CardSpawner").AddComponent<CardPickupSpawner>();
                spawner.card = Resources.Load<PlayerCardData>("Cards/MIRACLE");
                spawner.transform.position = new Vector3(0f, -1f, 3f + 6f * i);
            }
        });
        StartRedRush(menu, hell: true, shuffle: false);
        Stage(menu);
        GameHarness.RunUntil(() => menu._screenItemShowcase.GetIsVisible(), 100);
        menu._screenItemShowcase.doneButton.onClick.Invoke();
        for (int used = 1; used <= 4; used++)
        {
            // Walking forward picks up the next card, which comes to the front of the hand; input
            // stops once it does.
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
            GameHarness.RunUntil(() => Hand().StartsWith("MIRACLE"), 100);
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
            EngineLoop.Run(20);
            Discard();
            if (used > 3)
            {
                break;
            }
            // After discard n the miracle screen is open with 3 - n left: 2, 1, then 0.
            Assert.Equal((MainMenu.State.Miracle, 3 - used), (menu.GetCurrentState(), LevelRush.MiraclesLeft()));
            // Choosing the first offer closes the screen and leaves the hand starting with
            // PISTOL,FISTS instead of the miracle.
            menu._screenMiracle.GetComponentsInChildren<MiracleButton>()[0].GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(5);
            Assert.Equal(MainMenu.State.None, menu.GetCurrentState());
            Assert.StartsWith("PISTOL,FISTS", Hand());
        }
        // With none left, the fourth discard opens nothing and the miracle stays at the front of
        // the hand.
        Assert.Equal((MainMenu.State.None, 0), (menu.GetCurrentState(), LevelRush.MiraclesLeft()));
        Assert.StartsWith("MIRACLE", Hand());
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(7, true)]
    [InlineData(42, true)]
    [InlineData(7, false)]
    public void ARushPlaysEachOfItsLevelsOnceShuffledOrInCampaignOrder(int seed, bool shuffle)
    {
        Launch(GameHarness.NewDataFolder());
        // The seed fixes the shuffle so each case gives the same order on every run; it is put
        // back to -1 once the rush is set.
        GameDataManager.powerPrefs.seedForLevelRushLevelOrder_NegativeValuesMeansRandomizeSeed = seed;
        LevelRush.SetLevelRush(LevelRush.LevelRushType.WhiteRush, true, shuffle);
        GameDataManager.powerPrefs.seedForLevelRushLevelOrder_NegativeValuesMeansRandomizeSeed = -1;
        List<string> order = new List<string>();
        // Advancing through every mission until the last is beaten collects the order without
        // playing.
        for (; !LevelRush.HasBeatenFinalLevelRushLevel(); LevelRush.AdvanceCurrentLevelRushMission())
        {
            order.Add(LevelRush.GetCurrentLevelRushLevelData().levelID);
        }
        string[] campaign = { "TUT_MOVEMENT", "TUT_SHOOTINGRANGE", "GRID_PORT" };
        // The sorted comparison checks that each of the three levels appears once, in any order.
        Assert.Equal(campaign.OrderBy(id => id), order.OrderBy(id => id));
        // Campaign order is required exactly when shuffle is off, so a seed added here must move
        // the three levels out of campaign order.
        Assert.Equal(!shuffle, order.SequenceEqual(campaign));
    }

    [Fact]
    public void TheRushEntryItsFacesAndHellOpenOnlyOnceUnlocked()
    {
        string data = GameHarness.NewDataFolder();
        MainMenu menu = Launch(data);
        // With no rush unlocked the title hides the rush entry.
        Assert.False(menu._screenTitle.levelRushButton.activeSelf);
        menu = LaunchUnlocked(data);
        Assert.True(menu._screenTitle.levelRushButton.activeSelf);
        StartRedRushScreen(menu);
        MenuScreenLevelRush rush = menu._screenLevelRush;
        // Hell is locked: the toggle is not interactable, and clicking it leaves the heaven title.
        Assert.False(rush.hellToggle.interactable);
        Assert.True(rush.hellToggleLockedIcon.gameObject.activeSelf);
        rush.hellToggle.OnPointerClick(null);
        Assert.Equal("Interface/LEVELRUSH_10_RED_TITLE_HEAVEN", rush.titleText.key);

        // Hell is unlocked in the running game and the next launch reads it back from the save.
        LevelRush.UnlockHellRush();
        menu = Launch(data);
        StartRedRushScreen(menu);
        rush = menu._screenLevelRush;
        Assert.False(rush.hellToggleLockedIcon.gameObject.activeSelf);
        rush.hellToggle.OnPointerClick(null);
        Assert.Equal("Interface/LEVELRUSH_09_RED_TITLE_HELL", rush.titleText.key);
        // Hell unlocks for every rush at once, even the white rush, which itself stays locked.
        Assert.True(LevelRush.IsHellRushUnlocked(LevelRush.LevelRushType.WhiteRush));
        Assert.False(LevelRush.IsLevelRushUnlocked(LevelRush.LevelRushType.WhiteRush));
    }
}
