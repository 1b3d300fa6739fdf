/*
 * Decides whether one tip condition holds, by comparing campaign level indices, matching a level
 * ID, checking whether the current level is a side quest, or looking for a BossManager in the
 * scene. The level being tested is either the current level or the farthest story level, chosen by
 * currentLevelType. In the editor, while the static debugMode is set, each evaluation also logs
 * both level IDs and their indices.
 */
using System;
using UnityEngine;

[Serializable]
public class TipCondition
{
    public static bool debugMode = true;

    public enum TipConditionType
    {
        OnLevelBefore = 000,
        OnLevelAfter = 100,
        OnLevel = 200,
        IsMainQuest = 300,
        IsSidequest = 400,
        IsBossFight = 500
    }

    public TipConditionType tipType;

    [Tooltip("Used for Level ID")]
    public string tipDataString;

    public enum CurrentLevelType
    {
        CurrentLevel,
        CurrentFarthestStoryLevel = 100
    }

    public CurrentLevelType currentLevelType = CurrentLevelType.CurrentLevel;

    /// <summary>
    /// Any type not matched in the switch returns true.
    /// </summary>
    public bool Evaluate()
    {
        if (Application.isEditor && debugMode)
        {
            int currentLevelIndex = GetCurrentLevelIndex();
            int testLevelIndex = (tipDataString != "") ? GetLevelIndex(tipDataString) : 0;
            Debug.Log("Condition: " + tipType + ". Current Level: " + GetCurrentLevelID() + " " + currentLevelIndex + ". Testing level: " + tipDataString + " " +testLevelIndex);
        }

        switch (tipType)
        {
            case TipConditionType.OnLevelBefore:
                // With the current level at campaign index 3 and tipDataString at index 5, 3 < 5
                // gives true.
                return GetCurrentLevelIndex() < GetLevelIndex(tipDataString);
            case TipConditionType.OnLevelAfter:
                return GetCurrentLevelIndex() > GetLevelIndex(tipDataString);
            case TipConditionType.OnLevel:
                return GetCurrentLevelID() == tipDataString;
            case TipConditionType.IsMainQuest:
                return !Singleton<Game>.Instance.GetCurrentLevel().isSidequest;
            case TipConditionType.IsSidequest:
                return Singleton<Game>.Instance.GetCurrentLevel().isSidequest;
            case TipConditionType.IsBossFight:
                return GameObject.FindObjectOfType<BossManager>() != null;
        }

        return true;
    }

    private int GetLevelIndex(string levelID)
    {
        GameData data = Singleton<Game>.Instance.GetGameData();
        LevelInformation level = Singleton<Game>.Instance.GetGameData().GetLevelInformation(data.GetLevelData(levelID));
        // An unknown level gives index 0, so OnLevelBefore then needs a current index below zero
        // to pass.
        if (level != null)
        {
            return level.levelIndexInCampaign;
        }
        return 0;
    }

    private int GetCurrentLevelIndex()
    {
        return GetLevelIndex(GetCurrentLevelID());
	}

    private string GetCurrentLevelID()
    {
        switch (currentLevelType)
        {
            case CurrentLevelType.CurrentLevel:
                return Singleton<Game>.Instance.GetCurrentLevel().levelID;
            
            case CurrentLevelType.CurrentFarthestStoryLevel:
                return Singleton<Game>.Instance.GetGameData().GetCurrentStoryLevel();
        }
        // Fallback ID for a currentLevelType value not handled above.
        return "empty";
    }
};
