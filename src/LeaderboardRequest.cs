/*
 * Bundles the arguments of one leaderboard load into a single value.
 */
using UnityEngine;

public struct LeaderboardRequest
{
    public LevelData _levelData;

    public Leaderboards _leaderboardsRef;
    public LeaderboardIntegrationSteam.LeaderboardLoadedCallback _newCallback;
    public LevelRush.LevelRushType _levelRushType;
    public bool _heavenRush;

    /// <summary>
    /// Copies the level, leaderboard, callback, rush type and heaven flag into the fields.
    /// </summary>
    public LeaderboardRequest(LevelData levelData, Leaderboards leaderboardsRef, LeaderboardIntegrationSteam.LeaderboardLoadedCallback newCallback, LevelRush.LevelRushType levelRushType, bool heavenRush, bool justRequestingScores)
    {
        _levelData = levelData;
        _leaderboardsRef = leaderboardsRef;
        _levelRushType = levelRushType;
        _newCallback = newCallback;
        _heavenRush = heavenRush;

    }
}
