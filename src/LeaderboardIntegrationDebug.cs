/*
 * Fakes a leaderboard load. LoadLeaderboardForLevel clears the previous data and generates between
 * 10 and 9999 random entries, about one in a hundred flagged as friends plus the user's own entry.
 * It then pushes the counts and user ranking to the Leaderboards object and fires the completion
 * callback once. GetScoreDataForGlobalRank reads the generated list back by 1-based rank.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LeaderboardIntegrationDebug
{
    // properties
    public delegate void LeaderboardLoadedCallback(bool result, bool offline = false);
    /// <summary>
    /// Invoked once with true by OnLoadComplete and then cleared.
    /// </summary>
    public static LeaderboardLoadedCallback onLeaderboardLoadingCompleteCallback = null;

    /// <summary>
    /// Positions in globalScores of the entries flagged as friends, in ascending order.
    /// </summary>
    private static List<int> friendScoreIndices = new List<int>();
    private static List<ScoreData> globalScores = new List<ScoreData>();
    private static Leaderboards leaderboardsRef = null;

    /////////////////////////////////////////
    // HELPER
    /////////////////////////////////////////

    /* this function will take the non-friend ranking of someone
    get all their score data */

    public static ScoreData GetScoreDataForGlobalRank(int globalRank, bool friendsOnly)
    {
        // Ranks are 1-based, so rank 1 maps to index 0; with friendsOnly, rank 1 is the first
        // friend entry.
        globalRank--;
        if (friendsOnly)
        {
            return globalScores[friendScoreIndices[globalRank]];
        }
        return globalScores[globalRank];
    }

    /////////////////////////////////////////
    // LEADERBOARD LOADING
    /////////////////////////////////////////

    // this function does giant loop. could be problematic if we do this a lot, but for now we'll see
    public static void LoadLeaderboardForLevel(Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        // Must be set before SetLeaderboardNull, which writes through it.
        leaderboardsRef = newRef;

        SetLeaderboardNull();

        onLeaderboardLoadingCompleteCallback = newCallback;

        int friendScores = 0;
        int globalScoresAmount = UnityEngine.Random.Range(10, 10000);

        // The upper bound is excluded, so the user's index runs from 1 to count-1 and always falls
        // inside the loop, where it is always flagged as a friend.
        int randomIndex = UnityEngine.Random.Range(1, globalScoresAmount); // user's index

        for (int i = 0; i < globalScoresAmount; i++)
        {
            bool isFriend;

            // random chance 
            isFriend = (UnityEngine.Random.value > 0.99f || i == randomIndex) ? true : false;

            if (isFriend)
            {
                friendScores++;
                friendScoreIndices.Add(i);
            }

            globalScores.Add(SpoofScoreData(i, i == randomIndex));
        }

        leaderboardsRef.SetUserRanking(randomIndex);
        leaderboardsRef.SetScoreCountGlobal(globalScoresAmount);
        leaderboardsRef.SetScoreCountFriends(friendScores);

        OnLoadComplete();
    }

    private static ScoreData SpoofScoreData(int ranking, bool userScore)
    {

        // The ranking fills the first two arguments; two later arguments are random, from 1 to
        // 9999 and either 1 or 2.
        return new ScoreData
        (
            ranking,
            ranking,
            null,
            "Username",
            UnityEngine.Random.Range(1, 10000),
            UnityEngine.Random.Range(1, 3),
            userScore,
            -1,
            true
        );
    }
    private static void SetLeaderboardNull()
    {
        leaderboardsRef.SetUserRanking(-1);
        leaderboardsRef.SetScoreCountGlobal(-1);
        leaderboardsRef.SetScoreCountFriends(-1);

        globalScores.Clear();
        friendScoreIndices.Clear();
    }

    private static void OnLoadComplete()
    {
        if (onLeaderboardLoadingCompleteCallback != null)
        {
            onLeaderboardLoadingCompleteCallback(true);
            onLeaderboardLoadingCompleteCallback = null;
        }
    }

}
