/*
 * Exercises the Steam leaderboard and achievement paths. Some tests win GRID_PORT through
 * WinGridPort; others write results straight into level stats with RecordWin and open the results
 * board with ResultsBoard. Either way, the board is then read back as text rows through Rows.
 * Opponents and their scores are seeded through SteamStandIn before the win, so the board fetched
 * afterwards ranks them beside the player. Each test begins with Launch or WinGridPort, both of
 * which call NewProcess first, so each one starts on fresh static Steam state.
 */
using System;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests
{
    /// <summary>
    /// Fixed Steam ID for the seeded opponent; each test that adds it also gives it a score before
    /// the level is won.
    /// </summary>
    static readonly CSteamID Rival = new CSteamID(7001);

    // Each boot is a new launch of the program: the game's static Steam state starts over as in a new process.
    static void Launch()
    {
        GameHarness.NewProcess();
        GameHarness.Boot(GameHarness.NewDataFolder());
        EngineLoop.Run(3);
    }

    // Plays GRID_PORT from staging and walks into the open gate; the results screen's routine shows the board.
    static Leaderboards WinGridPort(Action whilePlaying)
    {
        // whilePlaying runs once play has begun and before the player moves, so anything it seeds
        // on the Steam side exists before the win uploads and the board loads.
        GameHarness.NewProcess();
        PlayTests.PlayLevel();
        whilePlaying();
        // Holding forward walks the player into the gate; the axis is reset to 0 once Results
        // shows, so the held input does not carry into later steps.
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 300);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        Leaderboards board = ((MenuScreenResults)MainMenu.Instance()._screenResults).leaderboardsAndLevelInfoRef.leaderboardsRef;
        // Rows appearing is the sign that the board's asynchronous fetch has finished; 1500 frames
        // is only the upper wait limit.
        GameHarness.RunUntil(() => Rows(board).Length > 0, 1500);
        return board;
    }

    static string BestTime(string levelID)
    {
        // The best time is reduced to whole milliseconds before it is formatted, matching the
        // millisecond value a level score uploads, so the string can be compared with the board's
        // row.
        return Game.GetTimerFormattedMillisecond(Utils.ConvertMillisecondsToMicroseconds(Utils.ConvertMicrosecondsToMilliseconds(GameDataManager.levelStats[levelID].GetTimeBestMicroseconds())));
    }

    // What the win routine records for a finished run: the time, the medal with its insight, the ace count.
    static void RecordWin(string levelID, float seconds)
    {
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData(levelID);
        LevelStats stats = GameDataManager.levelStats[levelID];
        // The time is passed on unconditionally; whether it becomes the new best is decided inside
        // UpdateTimeMicroseconds.
        stats.UpdateTimeMicroseconds(Utils.ConvertSeconds_FloatToMicroseconds(seconds));
        // Medal 4 is ace, down to 1. The limits are checked from the tightest outward, so a time
        // under several limits gets the best medal it qualifies for; a time above the silver limit
        // still gets 1.
        int medal = seconds <= level.GetTimeAce() ? 4 : seconds <= level.GetTimeGold() ? 3 : seconds <= level.GetTimeSilver() ? 2 : 1;
        // Only a medal better than the stored one is saved and rewarded, so repeating a level at
        // the same or a lower medal grants no insight and adds no second ace.
        if (medal > stats.GetMedalAchieved())
        {
            stats.SetMedalAchieved(medal);
            stats.RewardInsightXp(medal);
            if (medal == 4)
            {
                Achievements.IncrementAceMedals();
            }
        }
    }

    // The results screen's board for a won level, as its level-complete routine sets it, once its rows are in.
    static Leaderboards ResultsBoard(string levelID)
    {
        MenuScreenResults results = (MenuScreenResults)MainMenu.Instance()._screenResults;
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData(levelID);
        // The last flag is the inverse of IsNewBest, so a run that did not improve the best is
        // marked that way when the board is set up.
        results.leaderboardsAndLevelInfoRef.SetLevel(level, false, true, false, !GameDataManager.levelStats[levelID].IsNewBest());
        Leaderboards board = results.leaderboardsAndLevelInfoRef.leaderboardsRef;
        // Waits until the message holder hides, or until it shows something other than the loading
        // text (the no-scores message, for example), then runs two more frames before the board is
        // read.
        GameHarness.RunUntil(() => !board.messageHolder.activeSelf || board.messageText_Localized.key != board.loadingMessage, 200);
        EngineLoop.Run(2);
        return board;
    }

    internal static string[] Rows(Leaderboards board)
    {
        // Each row becomes "rank name score", with " *" added when the name is drawn in the
        // highlight colour, so the player's own row can be told apart by text alone, e.g. "2
        // Player 0:24.500 *".
        return board.scoreHolderTransform.GetComponentsInChildren<LeaderboardScore>()
            .Select(row => row._ranking.text + " " + row._username.text + " " + row._scoreValue.text + (row._username.color == row.highlightedColor ? " *" : ""))
            .ToArray();
    }

    internal static bool Achieved(string id)
    {
        // Only the out value is used; the call's own return value is discarded.
        SteamUserStats.GetAchievement(id, out bool achieved);
        return achieved;
    }

    [Fact]
    public void WinningUploadsTheTimeAndTheResultsBoardRanksTheFasterRunFirst()
    {
        Leaderboards board = WinGridPort(() =>
        {
            SteamStandIn.AddUser(Rival, "Rival", false);
            SteamStandIn.SetLeaderboardScore("GRID_PORT", Rival, 1000);
        });
        string time = BestTime("GRID_PORT");
        // In this first view the player is alone at rank 1 and the friends button is not
        // interactable; Rival shows up only after the global button switches boards.
        Assert.Equal(new[] { "1 Player " + time + " *" }, Rows(board));
        Assert.False(board.friendsButton.interactable);

        board.globalButton.onClick.Invoke();
        EngineLoop.Run(3);
        // Rival's 1000 ms shows as 0:01.000 and ranks first, putting the player at rank 2; with
        // two entries on one page, neither the start nor the end button is enabled.
        Assert.Equal(new[] { "1 Rival 0:01.000", "2 Player " + time + " *" }, Rows(board));
        Assert.Equal(2, board.GetUserRanking());
        Assert.False(board.startButton.interactable);
        Assert.False(board.endButton.interactable);

        // a board asked for while another is loading waits its turn, then loads
        board.SetLevel(Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT"), true);
        bool loaded = false;
        LeaderboardIntegrationSteam.SetupLeaderboardForGlobalRankings(board, (result, offline) => loaded = result);
        // The value is checked before any frame runs, so the queued request cannot have completed
        // yet; it must then finish within 200 frames.
        Assert.False(loaded);
        GameHarness.RunUntil(() => loaded, 200);
    }

    // The neon score screen opens from a location's action in the hub, as its hub action does.
    [Fact]
    public void TheGlobalNeonScoreScreenUploadsTheSumOverCompletedLevelsAndRanksFullCompletionFirst()
    {
        WinGridPort(() =>
        {
            SteamStandIn.AddUser(Rival, "Rival", true);
            // Rival's neon score is seeded under the GlobalNeonRankings board name, with an extra
            // array of values.
            SteamStandIn.SetLeaderboardScore("GlobalNeonRankings", Rival, 6000, new[] { 5 });
        });
        LocationData office = ScriptableObject.CreateInstance<LocationData>();
        office.locationID = "LOC_OFFICE";
        office.background = new Sprite();
        HubAction neon = new HubAction { ID = "A_NEON", actionType = HubAction.ActionType.GlobalNeonScores, conditions = new HubActionConditions[0] };
        // A bare location with one neon-scores action and no conditions replaces the campaign's
        // repeating hub content, so that action is what the location screen builds a button for.
        Singleton<Game>.Instance.GetGameData().GetCurrentCampaign().hubContentRepeating.locationData = new[] { new HubContentLocationData { location = office, locationActions = new[] { neon } } };
        MainMenu.Instance().EnterLocation(office);
        MenuButtonHubAction button = null;
        // Polls each frame for a hub action button whose parent is named "Menu Action Button", and
        // clicks only once it is interactable; the assignment inside the condition keeps the
        // button that was found.
        GameHarness.RunUntil(() => (button = MainMenu.Instance()._screenLocation.GetComponentsInChildren<MenuButtonHubAction>().FirstOrDefault(b => b.transform.parent.name == "Menu Action Button")) != null && button._button.interactable, 600);
        button._button.onClick.Invoke();
        MenuScreenGlobalNeonScore screen = MainMenu.Instance()._screenGlobalNeonScore;
        GameHarness.RunUntil(() => Rows(screen._leaderboardsRef).Length > 0, 100);

        // The neon sum works in centiseconds (see GetGlobalNeonScoreData), so the player's best is
        // cut to centiseconds and converted back before formatting, to match the board's row.
        long centiseconds = Utils.ConvertMicrosecondsToCentiseconds(GameDataManager.levelStats["GRID_PORT"].GetTimeBestMicroseconds());
        Assert.Equal(MainMenu.State.GlobalNeonScore, MainMenu.Instance().GetCurrentState());
        Assert.Equal(new[] { "1 Rival 1:00.000", "2 Player " + Game.GetTimerFormattedMillisecond(Utils.ConvertCentisecondsToMicroseconds(centiseconds)) + " *" }, Rows(screen._leaderboardsRef));
        Assert.Equal(("#2", "Player", "1/5"), (screen.ranking.text, screen.userName.text, screen.levelsCompletionPercentage.text));
        // The aggregate timer is formatted with GetTimerFormatted while the rows use
        // GetTimerFormattedMillisecond, so the two strings for the same sum are built differently.
        Assert.Equal(Game.GetTimerFormatted(Utils.ConvertCentisecondsToMicroseconds(centiseconds)), screen.aggregateTimer.text);
    }

    [Fact]
    public void WinningWithAnAceTimeSetsTheAceAchievementsOnceTheirCountIsReached()
    {
        // The check runs inside the level, before the win, proving these achievements start unset
        // in the new process.
        WinGridPort(() => Assert.False(Achieved("ACE_FIRST") || Achieved("ALLMEMORIES") || Achieved("RED_RELATIONSHIP") || Achieved("RED_SIDEQUEST")));
        // Medal 4 is ace on RecordWin's scale, so the real run through the gate is fast enough to
        // earn it and to increment ACE_MEDALS once.
        Assert.Equal(4, GameDataManager.levelStats["GRID_PORT"].GetMedalAchieved());
        Assert.True(Achieved("ACE_FIRST"));
        Assert.False(Achieved("ACE_ALL"));
        SteamUserStats.GetStat("ACE_MEDALS", out int aces);
        Assert.Equal(1, aces);

        // Two more aces are recorded directly, given in seconds; ACE_ALL is expected afterwards,
        // so aces on these three levels reach its count.
        RecordWin("TUT_MOVEMENT", 17f);
        RecordWin("TUT_SHOOTINGRANGE", 13f);
        EngineLoop.Run(3);
        Assert.True(Achieved("ACE_ALL"));
        Assert.True(Achievements.GetAchievementProgress("ACE_ALL"));
    }

    [Theory]
    [InlineData(25750, 4)]
    [InlineData(26500, 3)]
    [InlineData(35500, 2)]
    [InlineData(50500, 1)]
    public void ALevelScoreUnpacksToItsTimeAndTheMedalOfThatTime(int scoreMilliseconds, int medal)
    {
        Launch();
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT");
        // The unpacked time equals the score passed in, and the medal is derived from that time
        // against GRID_PORT's limits rather than read from the score: 25750 gives 4 and 50500
        // gives 1.
        LeaderboardScoreCalculation.GetLevelScoreData(scoreMilliseconds, level, out int time, out int medalShown);
        Assert.Equal((scoreMilliseconds, medal), (time, medalShown));

        // Recording the same time (25750 ms becomes 25.75 s) and packing it again returns the same
        // milliseconds, so for a single level the upload and the unpack are inverses.
        RecordWin("GRID_PORT", scoreMilliseconds / 1000f);
        LeaderboardScoreCalculation.GetLevelScoreUploadData(level, out int packed);
        Assert.Equal(scoreMilliseconds, packed);
    }

    [Fact]
    public void TheGlobalNeonScorePacksTheCompletedTimesAndUnpacksWithoutTheIncompletePadding()
    {
        Launch();
        // Two levels are recorded, 24.5 s and 30 s; completed is 2, and the sum unpacks as 2450 +
        // 3000 = 5450 centiseconds.
        RecordWin("GRID_PORT", 24.5f);
        RecordWin("TUT_MOVEMENT", 30f);
        LeaderboardScoreCalculation.GetGlobalNeonScoreUploadData(out int packed, out int completed);
        Assert.Equal(2, completed);
        // Passing the completed count lets the unpack leave out the padding for unfinished levels,
        // so only the two recorded times are summed.
        LeaderboardScoreCalculation.GetGlobalNeonScoreData(packed, completed, out int centiseconds);
        Assert.Equal(5450, centiseconds);
    }

    [Fact]
    public void ASlowerRunUploadsNothingAndTheBoardKeepsTheBest()
    {
        Launch();
        RecordWin("GRID_PORT", 24.5f);
        // The first board is opened after the 24.5 s best; the 40 s run recorded after it is
        // slower, so the second board still shows 0:24.500.
        ResultsBoard("GRID_PORT");
        RecordWin("GRID_PORT", 40f);
        Leaderboards board = ResultsBoard("GRID_PORT");
        Assert.Equal(new[] { "1 Player 0:24.500 *" }, Rows(board));
    }

    [Fact]
    public void PagingStopsAtTheEndsAndAnEmptyBoardSaysSo()
    {
        Launch();
        for (int i = 1; i <= 24; i++)
        {
            // Runner i scores 20000 + 100·i ms, so the 24 runners span 20.1 s to 22.4 s in 0.1 s
            // steps, all ahead of the player's 25 s; the player therefore ranks 25th.
            SteamStandIn.AddUser(new CSteamID(8000UL + (ulong)i), "Runner" + i, false);
            SteamStandIn.SetLeaderboardScore("GRID_PORT", new CSteamID(8000UL + (ulong)i), 20000 + i * 100);
        }
        RecordWin("GRID_PORT", 25f);
        Leaderboards board = ResultsBoard("GRID_PORT");
        board.globalButton.onClick.Invoke();
        EngineLoop.Run(3);
        // The global board opens on the page holding the player, whose row is the last one at rank
        // 25.
        Assert.Equal("25 Player 0:25.000 *", Rows(board).Last());

        board.startButton.onClick.Invoke();
        EngineLoop.Run(3);
        // Start jumps to rank 1; on the first page both backward controls are disabled.
        Assert.Equal("1 Runner1 0:20.100", Rows(board).First());
        Assert.False(board.leftArrowButton.interactable || board.startButton.interactable);
        board.rightArrowButton.onClick.Invoke();
        EngineLoop.Run(3);
        // One page to the right begins at rank 11, so a page holds ten rows.
        Assert.Equal("11 Runner11 0:21.100", Rows(board).First());
        board.endButton.onClick.Invoke();
        EngineLoop.Run(3);
        // End shows the last ten of 25 entries, ranks 16 to 25 starting with Runner16 at 21.6 s,
        // and both forward controls are disabled.
        Assert.Equal(10, Rows(board).Length);
        Assert.Equal("16 Runner16 0:21.600", Rows(board).First());
        Assert.False(board.rightArrowButton.interactable || board.endButton.interactable);

        RecordWin("TUT_SHOOTINGRANGE", 40f);
        // Clearing _newBest marks the shooting-range time as not new; with no other scores seeded
        // for that level, its board has no rows and shows the no-scores message.
        GameDataManager.levelStats["TUT_SHOOTINGRANGE"]._newBest = false;
        board = ResultsBoard("TUT_SHOOTINGRANGE");
        Assert.Empty(Rows(board));
        Assert.Equal("Interface/LEADERBOARD_NOSCORES", board.messageText_Localized.key);
    }

    [Fact]
    public void AnAchievementIsSetOnlyOnceItsConditionHolds()
    {
        Launch();
        AchievementData data = GameDataManager.saveData.playerAchievementData;
        // The save's count is set one below the requirement before IncrementVendingMachineUses
        // runs, and the stat afterwards equals that same count, so the call reports the stored
        // count and the test raises the count itself before the second call.
        data.vendingMachineUses = data.GetVendingMachineUseRequirement() - 1;
        Achievements.IncrementVendingMachineUses();
        Achievements.SyncFistsAchievement();
        // The fists, boss and gift achievements must stay unset while their conditions are unmet
        // in a fresh save; a boss-kill sync with 0 does not satisfy BOSS_CLOCKTOWER.
        Achievements.SyncBossKill(0);
        EngineLoop.Run(3);
        Assert.False(Achieved("VENDOR") || Achieved("FIST") || Achieved("BOSS_CLOCKTOWER") || Achieved("GIFT_COLLECT_ALL"));
        SteamUserStats.GetStat("VENDING_MACHINE_USES", out int uses);
        Assert.Equal(data.GetVendingMachineUseRequirement() - 1, uses);

        data.vendingMachineUses++;
        Achievements.IncrementVendingMachineUses();
        // SendMessage calls OnTriggerEnter by name with a collider on an object named "Player", as
        // a trigger hit would; this sets idiotIsland in the save and sets the IDIOTISLAND
        // achievement.
        new GameObject("IdiotIsland").AddComponent<IdiotIslandAchievement>().SendMessage("OnTriggerEnter", new GameObject("Player").AddComponent<BoxCollider>());
        EngineLoop.Run(3);
        Assert.True(Achieved("VENDOR") && Achieved("IDIOTISLAND"));
        Assert.True(data.idiotIsland);
    }
}
