using System;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests
{
    static readonly CSteamID Rival = new CSteamID(7001);

    // Each boot is a new launch of the program: the game's static Steam state starts over as in a new process.
    static void Launch()
    {
        foreach (Type type in new[] { typeof(Achievements), typeof(SteamAchievements), typeof(LeaderboardIntegrationSteam) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly && f.FieldType.IsValueType))
            {
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
            type.TypeInitializer.Invoke(null, null);
        }
        GameHarness.Boot(GameHarness.NewDataFolder());
        EngineLoop.Run(3);
    }

    // What the win routine records for a finished run: the time, the medal with its insight, the ace count.
    static void RecordWin(string levelID, float seconds)
    {
        LevelData level = Singleton<Game>.Instance.GetGameData().GetLevelData(levelID);
        LevelStats stats = GameDataManager.levelStats[levelID];
        stats.UpdateTimeMicroseconds(Utils.ConvertSeconds_FloatToMicroseconds(seconds));
        int medal = seconds <= level.GetTimeAce() ? 4 : seconds <= level.GetTimeGold() ? 3 : seconds <= level.GetTimeSilver() ? 2 : 1;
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
        results.leaderboardsAndLevelInfoRef.SetLevel(level, false, true, false, !GameDataManager.levelStats[levelID].IsNewBest());
        Leaderboards board = results.leaderboardsAndLevelInfoRef.leaderboardsRef;
        GameHarness.RunUntil(() => !board.messageHolder.activeSelf || board.messageText_Localized.key != board.loadingMessage, 200);
        EngineLoop.Run(2);
        return board;
    }

    static string[] Rows(Leaderboards board)
    {
        return board.scoreHolderTransform.GetComponentsInChildren<LeaderboardScore>()
            .Select(row => row._ranking.text + " " + row._username.text + " " + row._scoreValue.text + (row._username.color == row.highlightedColor ? " *" : ""))
            .ToArray();
    }

    static bool Achieved(string id)
    {
        SteamUserStats.GetAchievement(id, out bool achieved);
        return achieved;
    }

    [Fact]
    public void WinningUploadsTheTimeAndTheResultsBoardRanksTheFasterRunFirst()
    {
        Launch();
        SteamStandIn.AddUser(Rival, "Rival", false);
        SteamStandIn.SetLeaderboardScore("GRID_PORT", Rival, 31250);
        RecordWin("GRID_PORT", 24.5f);
        Leaderboards board = ResultsBoard("GRID_PORT");

        Assert.Equal(new[] { "1 Player 0:24.500 *" }, Rows(board));
        Assert.False(board.friendsButton.interactable);

        board.globalButton.onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal(new[] { "1 Player 0:24.500 *", "2 Rival 0:31.250" }, Rows(board));
        Assert.Equal(1, board.GetUserRanking());
        Assert.False(board.startButton.interactable);
        Assert.False(board.endButton.interactable);
    }

    [Fact]
    public void WinningWithAnAceTimeSetsTheAceAchievementsOnceTheirCountIsReached()
    {
        Launch();
        Assert.False(Achieved("ACE_FIRST") || Achieved("ALLMEMORIES") || Achieved("RED_RELATIONSHIP") || Achieved("RED_SIDEQUEST"));

        RecordWin("GRID_PORT", 20f);
        EngineLoop.Run(3);
        Assert.True(Achieved("ACE_FIRST"));
        Assert.False(Achieved("ACE_ALL"));
        SteamUserStats.GetStat("ACE_MEDALS", out int aces);
        Assert.Equal(1, aces);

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
        LeaderboardScoreCalculation.GetLevelScoreData(scoreMilliseconds, level, out int time, out int medalShown);
        Assert.Equal((scoreMilliseconds, medal), (time, medalShown));

        RecordWin("GRID_PORT", scoreMilliseconds / 1000f);
        LeaderboardScoreCalculation.GetLevelScoreUploadData(level, out int packed);
        Assert.Equal(scoreMilliseconds, packed);
    }

    [Fact]
    public void TheGlobalNeonScorePacksTheCompletedTimesAndUnpacksWithoutTheIncompletePadding()
    {
        Launch();
        RecordWin("GRID_PORT", 24.5f);
        RecordWin("TUT_MOVEMENT", 30f);
        LeaderboardScoreCalculation.GetGlobalNeonScoreUploadData(out int packed, out int completed);
        Assert.Equal(2, completed);
        LeaderboardScoreCalculation.GetGlobalNeonScoreData(packed, completed, out int centiseconds);
        Assert.Equal(5450, centiseconds);
    }

    [Fact]
    public void ASlowerRunUploadsNothingAndTheBoardKeepsTheBest()
    {
        Launch();
        RecordWin("GRID_PORT", 24.5f);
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
            SteamStandIn.AddUser(new CSteamID(8000UL + (ulong)i), "Runner" + i, false);
            SteamStandIn.SetLeaderboardScore("GRID_PORT", new CSteamID(8000UL + (ulong)i), 20000 + i * 100);
        }
        RecordWin("GRID_PORT", 25f);
        Leaderboards board = ResultsBoard("GRID_PORT");
        board.globalButton.onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal("25 Player 0:25.000 *", Rows(board).Last());

        board.startButton.onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal("1 Runner1 0:20.100", Rows(board).First());
        Assert.False(board.leftArrowButton.interactable || board.startButton.interactable);
        board.rightArrowButton.onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal("11 Runner11 0:21.100", Rows(board).First());
        board.endButton.onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal(10, Rows(board).Length);
        Assert.Equal("16 Runner16 0:21.600", Rows(board).First());
        Assert.False(board.rightArrowButton.interactable || board.endButton.interactable);

        RecordWin("TUT_SHOOTINGRANGE", 40f);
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
        data.vendingMachineUses = data.GetVendingMachineUseRequirement() - 1;
        Achievements.IncrementVendingMachineUses();
        Achievements.SyncFistsAchievement();
        Achievements.SyncBossKill(0);
        EngineLoop.Run(3);
        Assert.False(Achieved("VENDOR") || Achieved("FIST") || Achieved("BOSS_CLOCKTOWER"));
        SteamUserStats.GetStat("VENDING_MACHINE_USES", out int uses);
        Assert.Equal(data.GetVendingMachineUseRequirement() - 1, uses);

        data.vendingMachineUses++;
        Achievements.IncrementVendingMachineUses();
        new GameObject("IdiotIsland").AddComponent<IdiotIslandAchievement>().SendMessage("OnTriggerEnter", new GameObject("Player").AddComponent<BoxCollider>());
        EngineLoop.Run(3);
        Assert.True(Achieved("VENDOR") && Achieved("IDIOTISLAND"));
        Assert.True(data.idiotIsland);
    }
}
