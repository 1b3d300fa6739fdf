/*
 * Sets up a level's info and insight panels and decides whether the leaderboard is shown and
 * loaded for that level or for level rush.
 */
using UnityEngine;

public class LeaderboardsAndLevelInfo : MonoBehaviour
{
    public LevelInfo levelInfoRef;
    public Leaderboards leaderboardsRef;
    public InsightInfo insightInfoRef;

    public void SetModeLevelRush(LevelRush.LevelRushType levelRushType, bool heavenRush)
    {
        levelInfoRef.SetModeLevelRush();
        // Level rush boards are always opened in just-fetch mode, with no upload.
        leaderboardsRef.SetModeLevelRush(levelRushType, true, heavenRush);
    }

    //isnewscore used to allow a delay before viewing the leaderboards etc.
    public void SetLevel(LevelData level, bool fromStore, bool isNewScore = false, bool skipNewScoreInitalDelay = false, bool justRequestingScores = true)
    {
        insightInfoRef.SetLevel(level);
        levelInfoRef.SetLevel(level, fromStore, isNewScore, skipNewScoreInitalDelay);
        GameData gameData = Singleton<Game>.Instance.GetGameData();
        // The leaderboard is shown and loaded only for completed levels with the archive unlocked
        // and not opened from the store; otherwise it is hidden without a request.
        if (Singleton<Game>.Instance.GetGameData().GetLevelStats(level.levelID).GetCompleted()
            && gameData.IsArchiveUnlockedForLevel(level) && !fromStore)
        {
            leaderboardsRef.gameObject.SetActive(true);
            leaderboardsRef.SetLevel(level, justRequestingScores, false);
        }
        else
        {
            leaderboardsRef.gameObject.SetActive(false);
        }
    }
}
