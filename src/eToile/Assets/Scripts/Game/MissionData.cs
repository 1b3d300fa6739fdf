/*
 * Mission asset grouping an ordered list of LevelData with hub content, music, type and dialogues.
 * It looks up levels by ID and asks GameDataManager's saved stats whether any level is unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "missiondata.asset", menuName = "Alice/Mission Data")]
public class MissionData : ScriptableObject
{
    public enum MissionType
    {
        MainQuest,
        /// <summary>
        /// Core is an alias carrying the same value as MainQuest, so the two compare equal.
        /// </summary>
        Core = MainQuest,
        SideQuest
    }

    public string missionID;
    public string missionDisplayName;

    public int medalsRequired;
    public HubContentData hubContentData;

    public List<LevelData> levels = new List<LevelData>();

    public string musicID = "";

    public MissionType missionType;

    public List<MissionDialogue> missionDialogues = new List<MissionDialogue>();

    /// <summary>
    /// Linear search that returns the first level with an exactly matching levelID, or null if none
    /// matches.
    /// </summary>
    public LevelData GetLevelData(string id)
    {
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].levelID == id) return levels[i];
        }
        return null;
    }

    public bool GetHasUnlockedLevel()
    {
        bool unlocked = false;
        for (int i = 0; i < levels.Count; i++)
        {
            // A level counts if it is force-unlocked or completed; the loop stops at the first one
            // found, and an empty list returns false.
            unlocked = (GameDataManager.GetLevelStats(levels[i].levelID).GetForceUnlocked() || GameDataManager.GetLevelStats(levels[i].levelID).GetCompleted());
            if (unlocked) break;
        }
        return unlocked;
    }
}
