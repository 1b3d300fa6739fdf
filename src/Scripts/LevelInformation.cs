using UnityEngine;

public class LevelInformation
{
    public int campaign;
    public int mission;
    public int levelIndex; // just the index of the level in the mission
    public int levelIndexInCampaign; // the index including missions before this level
    public string campaignID;
    public string missionID;
    public string levelID;
    public Order order;

    /// <summary>
    /// None is 0, so a new LevelInformation starts with order None.
    /// </summary>
    public enum Order
    {
        None = 0,
        FirstLevel,
        LastLevel,
        OnlyLevel
    }
}
