/*
 * Keeps the rush run in progress and the last finished one as static state, and persists best
 * times and unlock flags into GameDataManager.saveData.levelRushes. SetLevelRush starts a run with
 * fresh stats and a level order; GetCurrentLevelRushLevelData resolves the current level, the
 * timer and AdvanceCurrentLevelRushMission move the run on, and OnLevelRushComplete or
 * OnQuitLevelRush ends it. Which levels belong to a rush is worked out by walking every campaign,
 * mission and level, and GetNumLevelsInRush must filter the same way as
 * GetCurrentLevelRushLevelData so that their counts agree.
 */
using eToile;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class LevelRush
{
    /// <summary>
    /// None and Count act as sentinels, and IsLevelRush treats both as no rush; the real types
    /// WhiteRush to MikeyRush are 1 to 5, which GetIndexFromRushType shifts to save slots 0 to 4.
    /// </summary>
    public enum LevelRushType
    {
        None = 0,
        WhiteRush,
        RedRush,
        VioletRush,
        YellowRush,
        MikeyRush,
        Count,
    }

    /// <summary>
    /// Stats of the run in progress; SetLevelRush and OnQuitLevelRush replace it with a new object.
    /// </summary>
    static LevelRushStats m_currentLevelRush = new LevelRushStats();
    static LevelRushStats m_completedLevelRushStats = new LevelRushStats();

    public static LevelRushType GetCurrentLevelRushType()
    {
        return m_currentLevelRush.levelRushType;
    }

    public static long GetCurrentLevelRushTimerMicroseconds()
    {
        return m_currentLevelRush.currentTimerMicroseconds;
    }

    public static bool IsLevelRush()
    {
        return m_currentLevelRush.levelRushType != LevelRushType.None && m_currentLevelRush.levelRushType != LevelRushType.Count;
    }

    /// <summary>
    /// A hell rush is any real rush whose heavenRush is false, and CanUseMiracle allows miracles
    /// only in that mode.
    /// </summary>
    public static bool IsHellRush()
    {
        return m_currentLevelRush.levelRushType != LevelRushType.None && m_currentLevelRush.levelRushType != LevelRushType.Count && m_currentLevelRush.heavenRush == false;
    }

    public static int GetCurrentLevelRushLevelIndex()
    {
        return m_currentLevelRush.currentLevelIndex;
    }

    public static int GetHellRushHealth()
    {
        return m_currentLevelRush.healthLeft;
    }

    public static void SetHellRushHealth(int healthLeft)
    {
        m_currentLevelRush.healthLeft = healthLeft;
    }

    public static bool GetShuffleMode()
    {
        return m_currentLevelRush.shuffleLevelOrderMode;
    }

    public static LevelRushStats GetCompletedLevelRushStats()
    {
        return m_completedLevelRushStats;
    }

    /// <summary>
    /// Fresh stats reset every run field to the LevelRushStats defaults; RandomizeIndex is then
    /// sized by GetNumLevelsInRush, so the level order covers every level in this rush.
    /// </summary>
    public static void SetLevelRush(LevelRushType levelRushType, bool heavenRush, bool shuffleLevelOrder)
    {
        m_currentLevelRush = new LevelRushStats();
        m_currentLevelRush.levelRushType = levelRushType;
        m_currentLevelRush.heavenRush = heavenRush;
        m_currentLevelRush.RandomizeIndex(GetNumLevelsInRush(levelRushType), shuffleLevelOrder);
    }

    /// <summary>
    /// Drops both the current and the completed run records, then navigates the level rush menu
    /// screen back.
    /// </summary>
    public static void OnQuitLevelRush()
    {
        m_completedLevelRushStats = new LevelRushStats();
        m_currentLevelRush = new LevelRushStats();
        MainMenu.Instance()._screenLevelRush.OnNavBack();
    }

    /// <summary>
    /// Restarts the current run in place: it keeps the type and heavenRush, zeroes the index and
    /// timer, sets 3 miracles and 3 health, and rebuilds the order from the menu's shuffle toggle
    /// rather than from the shuffle flag given to SetLevelRush.
    /// </summary>
    public static void ClearLevelRushStats()
    {
        m_currentLevelRush.currentLevelIndex = 0;
        m_currentLevelRush.currentTimerMicroseconds = 0;
        m_currentLevelRush.miraclesLeft = 3;
        m_currentLevelRush.healthLeft = 3;
        m_currentLevelRush.RandomizeIndex(GetNumLevelsInRush(GetCurrentLevelRushType()), MainMenu.Instance()._screenLevelRush.shuffleToggle.isOn);
    }

    /// <summary>
    /// Stores the finished run for GetCompletedLevelRushStats, writes its time into the heaven or
    /// hell best field when it beats the saved record, and saves in either case.
    /// </summary>
    public static void OnLevelRushComplete()
    {
        m_completedLevelRushStats = m_currentLevelRush;
        LevelRushData previousData = GetLevelRushDataByType(m_currentLevelRush.levelRushType);

        if (IsCurrentLevelRushScoreBetter(previousData))
        {
            if (m_currentLevelRush.heavenRush)
            {
                previousData.bestTime_HeavenMicroseconds = m_currentLevelRush.currentTimerMicroseconds;
            }
            else
            {
                previousData.bestTime_HellMicroseconds = m_currentLevelRush.currentTimerMicroseconds;
            }
        }

        GameDataManager.SaveGame();
    }

    public static LevelRushData GetLevelRushDataByType(LevelRushType levelRushType)
    {
        for (int i = 0; i < GameDataManager.saveData.levelRushes.Length; i++)
        {
            if (levelRushType == GameDataManager.saveData.levelRushes[i].levelRushType)
            {
                return GameDataManager.saveData.levelRushes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A lower time wins, and a stored best below zero means no time has been recorded yet, so any
    /// finish counts. For example, a stored -1 against a run of 95,000,000 µs is better, while a
    /// stored 90,000,000 is not; a null entry also counts as better.
    /// </summary>
    static bool IsCurrentLevelRushScoreBetter(LevelRushData previousData)
    {
        if (previousData == null) return true;

        bool isBetter = false;
        if (m_currentLevelRush.heavenRush)
        {
            isBetter = m_currentLevelRush.currentTimerMicroseconds < previousData.bestTime_HeavenMicroseconds || previousData.bestTime_HeavenMicroseconds < 0;
        }
        else
        {
            isBetter = m_currentLevelRush.currentTimerMicroseconds < previousData.bestTime_HellMicroseconds || previousData.bestTime_HellMicroseconds < 0;
        }

        return isBetter;
    }

    public static void UpdateLevelRushTimerMicroseconds(long time)
    {
        m_currentLevelRush.currentTimerMicroseconds = time;
    }

    public static void AdvanceCurrentLevelRushMission()
    {
        m_currentLevelRush.currentLevelIndex += 1;
    }

    /// <summary>
    /// Only hell runs can spend miracles, and only while at least one remains.
    /// </summary>
    public static bool CanUseMiracle()
    {
        return m_currentLevelRush.heavenRush == false && m_currentLevelRush.miraclesLeft > 0;
    }

    public static int MiraclesLeft()
    {
        return m_currentLevelRush.miraclesLeft;
    }

    public static void UseMiracle()
    {
        if(CanUseMiracle() == false)
        {
            Debug.LogError("Attempting to use a miracle when there aren't any left!");
        }

        m_currentLevelRush.miraclesLeft--;
    }

    /// <summary>
    /// currentLevelIndex counts the levels cleared. With 10 levels in the rush, this check is true
    /// at index 10, after the last advance, while the preadvance variant is true at index 9, before
    /// that advance.
    /// </summary>
    public static bool HasBeatenFinalLevelRushLevel()
    {
        return GetNumLevelsInRush(m_currentLevelRush.levelRushType) == m_currentLevelRush.currentLevelIndex;
    }

    public static bool HasBeatenFinalLevelRushLevel_PreadvanceCheck()
    {
        return GetNumLevelsInRush(m_currentLevelRush.levelRushType) == (m_currentLevelRush.currentLevelIndex + 1);
    }

    /// <summary>
    /// randomizedIndex turns the run position into a rank among the rush's levels; the nested walk
    /// then counts matching levels in campaign, mission and level order until it reaches that rank.
    /// Red, Violet and Yellow rushes search missions of every type but keep only levels tagged with
    /// their own rush type, and White and Mikey rushes take every level of MainQuest missions. A
    /// level with ID TUT_ORIGIN is never counted. For example, with White, main missions of 3 and 2
    /// levels and one TUT_ORIGIN give 4 counted levels, and rank 3 is the last of them.
    /// </summary>
    public static LevelData GetCurrentLevelRushLevelData()
    {
        int levelIDIndex = m_currentLevelRush.randomizedIndex[m_currentLevelRush.currentLevelIndex];

        int index = 0;
        for (int i = 0; i < Singleton<Game>.Instance.GetGameData().campaigns.Count; i++)
        {
            for (int j = 0; j < Singleton<Game>.Instance.GetGameData().campaigns[i].missionData.Count; j++)
            {
                if ((m_currentLevelRush.levelRushType == LevelRushType.RedRush || m_currentLevelRush.levelRushType == LevelRushType.VioletRush || m_currentLevelRush.levelRushType == LevelRushType.YellowRush || 
                    Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].missionType == MissionData.MissionType.MainQuest))
                {
                    for (int k = 0; k < Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels.Count; k++)
                    {
                        if (Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels[k].levelID == "TUT_ORIGIN")
                        {
                            continue;
                        }

                        if (m_currentLevelRush.levelRushType == Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels[k].levelRushType ||
                            m_currentLevelRush.levelRushType == LevelRushType.WhiteRush || 
                            m_currentLevelRush.levelRushType == LevelRushType.MikeyRush)
                        {
                            if (index == levelIDIndex)
                            {
                                return Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels[k];
                            }

                            index++;
                        }
                    }
                }
            }
        }

        // Reached when no counted level has that rank; the method then falls back to the first
        // level of the first mission of the first campaign.
        Debug.LogError("No level found for index: " + levelIDIndex);
        return Singleton<Game>.Instance.GetGameData().campaigns[0].missionData[0].levels[0];
    }

    /// <summary>
    /// Uses the same mission and level filters as GetCurrentLevelRushLevelData, so valid ranks run
    /// from 0 to the returned count minus one.
    /// </summary>
    public static int GetNumLevelsInRush(LevelRushType levelRushType)
    {
        int index = 0;
        for (int i = 0; i < Singleton<Game>.Instance.GetGameData().campaigns.Count; i++)
        {
            for (int j = 0; j < Singleton<Game>.Instance.GetGameData().campaigns[i].missionData.Count; j++)
            {
                if (levelRushType == LevelRushType.RedRush || levelRushType == LevelRushType.VioletRush || levelRushType == LevelRushType.YellowRush || 
                    Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].missionType == MissionData.MissionType.MainQuest)
                {
                    for (int k = 0; k < Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels.Count; k++)
                    {
                        if (Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels[k].levelID == "TUT_ORIGIN")
                        {
                            continue;
                        }

                        if (levelRushType == Singleton<Game>.Instance.GetGameData().campaigns[i].missionData[j].levels[k].levelRushType ||
                            levelRushType == LevelRushType.WhiteRush || 
                            levelRushType == LevelRushType.MikeyRush)
                        {
                            index++;
                        }
                    }
                }
            }
        }

        return index;
    }

    /// <summary>
    /// For example, RedRush (2) maps to slot 1, while None or Count maps to -1.
    /// </summary>
    public static int GetIndexFromRushType(LevelRushType levelRushType)
    {
        if(levelRushType >= LevelRushType.WhiteRush && levelRushType <= LevelRushType.MikeyRush)
        {
            return (int)levelRushType - 1;
        }

        return -1;
    }

    /// <summary>
    /// Indexes the save array by enum order through GetIndexFromRushType, whereas
    /// GetLevelRushDataByType finds an entry by its levelRushType field, so both rely on
    /// saveData.levelRushes being stored in enum order.
    /// </summary>
    public static void UnlockLevelRush(LevelRushType levelRushToUnlock)
    {
        GameDataManager.saveData.levelRushes[GetIndexFromRushType(levelRushToUnlock)].unlocked = true;
        GameDataManager.SaveGame();
    }

    public static bool IsLevelRushUnlocked(LevelRushType levelRushToCheck)
    {
        return GameDataManager.saveData.levelRushes[GetIndexFromRushType(levelRushToCheck)].unlocked;
    }

    public static bool IsAnyLevelRushUnlocked() {
        for (int i = 0; i < GameDataManager.saveData.levelRushes.Length; i++) {
            if (GameDataManager.saveData.levelRushes[i].unlocked) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cancels any pending level setup first, then starts the level at the run's current position.
    /// </summary>
    public static void PlayCurrentLevelRushMission()
    {
        Singleton<Game>.Instance.CancelLevelSetup();
        Singleton<Game>.Instance.PlayLevel(LevelRush.GetCurrentLevelRushLevelData(), false, false);
    }

    /// <summary>
    /// Unlocks hell mode for every rush entry at once and then saves once.
    /// </summary>
    public static void UnlockHellRush()
    {
        for (int i = 0; i < GameDataManager.saveData.levelRushes.Length; i++)
        {
            GameDataManager.saveData.levelRushes[i].unlockedHellRush = true;
        }

        GameDataManager.SaveGame();
    }

    public static bool IsHellRushUnlocked(LevelRushType levelRush)
    {
        return GameDataManager.saveData.levelRushes[GetIndexFromRushType(levelRush)].unlockedHellRush;
    }
}
