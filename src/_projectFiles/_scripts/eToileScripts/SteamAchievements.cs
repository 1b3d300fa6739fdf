/*
 * Wraps Steam user stats and achievements in static calls that can be made before Steam is ready.
 * Until Steam has returned the current stats, SetStat and SetAchievement queue their requests
 * instead of calling Steam. CheckNeededActions initializes the wrapper and keeps at most one stats
 * request outstanding at a time. When OnUserStatsReceived arrives for this app, it copies Steam's
 * unlock states into Achievements, marks stats as received and flushes the queues with a single
 * StoreStats call.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;

/// <summary>
/// A queued stat write waiting for Steam stats to arrive.
/// </summary>
public struct StatStoreRequest
{
	public string statID;
	public int statValue;

	public StatStoreRequest(string newID, int newValue)
	{
		statID = newID;
		statValue = newValue;
	}
}

public static class SteamAchievements
{
	private static AppId_t appID;

	private static Callback<UserStatsStored_t> statsStoredResult;
	private static Callback<UserStatsReceived_t> statsReceivedResult;
	private static Callback<UserAchievementStored_t> achievementStoredResult;

	private static bool initialized = false;
	private static bool statsRecieved = false;
	private static bool statsRequested = false;

	private static List<string> achievementSetRequests = new List<string>();
	private static List<StatStoreRequest> statRequests = new List<StatStoreRequest>();

    /// <summary>
    /// Returns false when already initialized or when Steam is not running; the stored-request
    /// flush here returns early because the stats request is still pending, so the real flush
    /// happens in OnUserStatsReceived.
    /// </summary>
    public static bool Initialize()
    {
		if (initialized)
			return false;

		if (!SteamManager.Initialized)
			return false;

		initialized = true;
		
		appID = SteamUtils.GetAppID();

		statsStoredResult = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		statsReceivedResult = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		achievementStoredResult = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);

		if(!SteamUserStats.RequestCurrentStats())
		{
			statsRecieved = false;
			return false;
		}

		statsRequested = true;

		CheckStoredRequests();

		return true;
    }

	/// <summary>
	/// True only once stats are received; otherwise it requests stats if no request is outstanding
	/// and reports false, so callers queue their work.
	/// </summary>
	private static bool CheckNeededActions()
	{
		if (initialized == false)
		{
			if (!Initialize())
				return false;
		}

		if(statsRecieved == false)
		{
			if (statsRequested)
				return false;

			if (!SteamUserStats.RequestCurrentStats())
				return false;

			statsRequested = true;
			return false;
		}

		return true;
	}

	public static void SetStat(string statID, int statValue)
	{
		if(!CheckNeededActions())
		{
			bool found = false;

			// Keeps only the latest value per stat: SetStat("X", 3) followed by SetStat("X", 5)
			// before stats arrive leaves one pending entry with 5.
			for(int i = 0; i < statRequests.Count; ++i)
			{
				if(statRequests[i].statID == statID)
				{
					statRequests[i] = new StatStoreRequest(statID, statValue);
					found = true;
					break;
				}
			}

			if(!found)
				statRequests.Add(new StatStoreRequest(statID, statValue));

			return;
		}

		if(!SteamUserStats.SetStat(statID, statValue))
			Debug.LogError("Failure setting steam stat " + statID + " to value " + statValue);
	}

    public static void SetAchievement(string achievementID)
    {
        if (!CheckNeededActions())
        {
            if (!achievementSetRequests.Contains(achievementID))
                achievementSetRequests.Add(achievementID);

            return;
        }

		// check for existing achievement progress to avoid unnecessary Set API calls
		if (Achievements.GetAchievementProgress(achievementID))
			return;

        if (!SteamUserStats.SetAchievement(achievementID))
			Debug.LogError("Failure setting steam achievement: " + achievementID);
    }

	public static void StoreStats()
    {
		if (!CheckNeededActions())
			return;

        if (!SteamUserStats.StoreStats())
			Debug.LogError("Failure storing stats.");
    }

    static void OnUserStatsStored(UserStatsStored_t pCallback)
    {
		ulong gameId = pCallback.m_nGameID;

		if (gameId != appID.m_AppId)
			return;
    }

    static void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
		// Cleared before the checks, so a failed or foreign-app response lets the next
		// CheckNeededActions call request stats again.
		statsRequested = false;

		if (pCallback.m_nGameID != appID.m_AppId)
			return;

		if (pCallback.m_eResult != EResult.k_EResultOK)
		{
			Debug.LogWarning("Receiving steam stats failed: " + pCallback.m_eResult);
			return;
		}

        bool achievementUnlocked;

        for(int i = 0; i < Achievements.achievementIDs.Count; ++i)
        {
            if (SteamUserStats.GetAchievement(Achievements.achievementIDs[i], out achievementUnlocked))
            {
                Achievements.SetAchievementProgress(Achievements.achievementIDs[i], achievementUnlocked);
            }
            else
            {
				Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + Achievements.achievementIDs[i]);
            }
        }

		statsRecieved = true;

		CheckStoredRequests();
    }

    static void OnUserAchievementStored(UserAchievementStored_t pCallback)
    {
		if (pCallback.m_nGameID != appID.m_AppId)
			return;

        // Marks the achievement as unlocked in local progress once Steam confirms it was stored.
        Achievements.SetAchievementProgress(pCallback.m_rgchAchievementName, true);
	}

	private static void CheckStoredRequests()
	{
		if (!CheckNeededActions())
			return;

		// CheckNeededActions is true here, so these calls write straight to Steam instead of
		// queueing again, and StoreStats runs once if anything was pending.
		for (int i = statRequests.Count - 1; i >= 0; --i)
			SetStat(statRequests[i].statID, statRequests[i].statValue);

		for (int i = achievementSetRequests.Count - 1; i >= 0; --i)
			SetAchievement(achievementSetRequests[i]);

		if (statRequests.Count > 0 || achievementSetRequests.Count > 0)
			StoreStats();

		statRequests.Clear();
		achievementSetRequests.Clear();
	}

}
