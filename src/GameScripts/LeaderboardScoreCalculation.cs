/*
 * Converts between Steam leaderboard integers and game values: it decodes stored scores into
 * display times and medals, and it builds the integer score and detail value for uploads from the
 * game's records.
 */
using UnityEngine;

public static class LeaderboardScoreCalculation
{
    /// <summary>
    /// The decoding is delegated to the game data, using the detail int that was stored with the
    /// entry.
    /// </summary>
    public static void GetLevelRushScoreData(int scoreMilliseconds, int numberOfIncompleteLevelsParam, out int timeMilliseconds)
    {
        timeMilliseconds = Game.Instance.GetGameData().GetParsedLevelRushScore(scoreMilliseconds, numberOfIncompleteLevelsParam);
    }

    public static void GetGlobalNeonScoreData(int scoreInCentiseconds, int numLevelsCompletedParam, out int timeCentiseconds)
    {
        timeCentiseconds = Game.Instance.GetGameData().GetParsedGlobalNeonScore(scoreInCentiseconds, numLevelsCompletedParam);
    }

    /// <summary>
    /// Medal tiers are 4 at or below the ace time, 3 at or below gold, 2 at or below silver, and 1
    /// otherwise. For example, with ace at 20 s and gold at 25 s, 22000 ms gives 3. Sidequests
    /// always give -1.
    /// </summary>
    public static void GetLevelScoreData(int scoreMilliseconds, LevelData levelData, out int timeMilliseconds, out int medalAchieved)
    {
        timeMilliseconds = scoreMilliseconds;
        LevelStats levelStatsData = GameDataManager.levelStats[levelData.levelID];

        medalAchieved = 1;

        if (timeMilliseconds <= Utils.ConvertSeconds_FloatToMilliseconds(levelData.GetTimeAce()))
        {
            medalAchieved = 4;
        }
        else if (timeMilliseconds <= Utils.ConvertSeconds_FloatToMilliseconds(levelData.GetTimeGold()))
        {
            medalAchieved = 3;
        }
        else if (timeMilliseconds <= Utils.ConvertSeconds_FloatToMilliseconds(levelData.GetTimeSilver()))
        {
            medalAchieved = 2;
        }

        if (levelData.isSidequest)
        {
            medalAchieved = -1;
        }
    }

    public static void GetGlobalNeonScoreUploadData(out int score, out int scoreParam)
    {
        score = Game.Instance.GetGameData().GetGlobalNeonScore(out scoreParam);
    }

    /// <summary>
    /// Microseconds are divided by 1000 and truncated to int, so 61,234,567 µs uploads as 61234.
    /// </summary>
    public static void GetLevelRushScoreUploadData(out int score, out int scoreParam)
    {
        LevelRushCompletedData levelRushData = LevelRush.GetCompletedLevelRushStats();
        score = (int)(levelRushData.GetLevelRushScoreMicroseconds() / 1000);

        //This is the number of levels that were not completed.
        scoreParam = 0;
    }

    /// <summary>
    /// Uploads the level's last recorded time, converted from microseconds to milliseconds.
    /// </summary>
    public static void GetLevelScoreUploadData(LevelData levelData, out int score)
    {
        LevelStats levelStatsData = GameDataManager.levelStats[levelData.levelID];
        score = (int)Utils.ConvertMicrosecondsToMilliseconds(levelStatsData.GetTimeLastMicroseconds());
    }
}
