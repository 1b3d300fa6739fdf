/*
 * Serializable per-level progress: best and last run times in microseconds, insight XP, medal,
 * collectible and conversation flags, and the last playthrough. Completion is derived from the
 * last time being positive, so the default of -1 means never finished. The setters call
 * GameDataManager.SaveGame at once, either always or when saveGame is true, which lets a caller
 * pass false for several changes and save once.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelStats
{
    public static class TimeMedal { public const int MedalGold = 3; }

    /// <summary>
    /// Excluded from serialization, so it only describes the latest UpdateTimeMicroseconds call
    /// made since loading.
    /// </summary>
    [NonSerialized]
    public bool _newBest = false;

    /// <summary>
    /// Starts at a large sentinel so that any real first time is smaller and becomes the best.
    /// </summary>
    public long _timeBestMicroseconds = 999999999999;
    public long _timeLastMicroseconds = -1;

    public int _insightXp = 0;
    public int _insightXpLastValue = 0;

    public int _medalAchieved = 0;

    public bool _collectibleFound = false;

    public bool _completedConversationBefore;
    public bool _completedConversationAfter;

    public bool _forceUnlocked = false;

    public LevelPlaythrough _lastPlaythrough;

    public static int TRYS_PERLEVEL = 4;
    public static int MAX_INSIGHT_LEVEL = 4;

    public bool GetCompleted()
    {
        return _timeLastMicroseconds > 0;
    }

    public long GetTimeLastMicroseconds()
    {
        return _timeLastMicroseconds;
    }

    public long GetTimeBestMicroseconds()
    {
        return _timeBestMicroseconds;
    }

    public bool IsNewBest()
    {
        return _newBest;
    }

    public void SetCollectibleFound()
    {
        _collectibleFound = true;
    }

    public bool HasCollectibleBeenFound()
    {
        return _collectibleFound;
    }

    /// <summary>
    /// Every call records the last time. The best and the flag change only on a strict improvement,
    /// so a time equal to the best sets _newBest to false.
    /// </summary>
    public void UpdateTimeMicroseconds(long newTime)
    {
        if (newTime < _timeBestMicroseconds)
        {
            _timeBestMicroseconds = newTime;
            _newBest = true;
        }
        else
        {
            _newBest = false;
        }
        _timeLastMicroseconds = newTime;
    }

    /// <summary>
    /// The value before this call is first copied to _insightXpLastValue. With TRYS_PERLEVEL 4 and
    /// xp 5 (level 1): medal 3 jumps xp to 12, medal 1 adds one to give 6, and a negative medal
    /// leaves it at 5. The result is capped at 4 * 4 = 16.
    /// </summary>
    public void RewardInsightXp(int medal)
    {
        _insightXpLastValue = _insightXp;
        int level = GetInsightLevel();
        if (medal > level)
        {
            _insightXp = medal * TRYS_PERLEVEL;
        }
        else if (medal >= 0)
        {
            _insightXp++;
        }

        _insightXp = Mathf.Min(_insightXp, MAX_INSIGHT_LEVEL * TRYS_PERLEVEL);
    }

    /// <summary>
    /// Integer division, so xp 7 gives level 1 and xp 16 gives level 4.
    /// </summary>
    public int GetInsightLevel(int xpValue)
    {
        return xpValue / TRYS_PERLEVEL;
    }

    public int GetInsightLevel()
    {
        return GetInsightLevel(_insightXp);
    }

    public bool GetForceUnlocked()
    {
        return _forceUnlocked;
    }

    public void SetForceUnlocked(bool val, bool saveGame = true)
    {
        _forceUnlocked = val;
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }

    public bool HasCompletedConversationBefore()
    {
        return _completedConversationBefore;
    }

    public void SetHasCompletedConversationBefore(bool val)
    {
        _completedConversationBefore = val;
        GameDataManager.SaveGame();
    }

    public bool HasCompletedConversationAfter()
    {
        return _completedConversationAfter;
    }

    public void SetHasCompletedConversationAfter(bool val)
    {
        _completedConversationAfter = val;
        GameDataManager.SaveGame();
    }

    public int GetMedalAchieved()
    {
        return _medalAchieved;
    }

    public void SetMedalAchieved(int val, bool saveGame = true)
    {
        _medalAchieved = val;
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }

    public void SetLastPlaythrough(LevelPlaythrough newPlaythrough, bool saveGame = true)
    {
        _lastPlaythrough = newPlaythrough;
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }
}
