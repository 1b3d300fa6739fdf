/*
 * Serializable per-campaign progress record: an unlock flag, a new-sidequest flag, an optional
 * objective text override and the farthest mission index, which starts at -1. Each setter writes
 * its field and then calls GameDataManager.SaveGame, so changes persist at once.
 * SetFarthestMission also resyncs mission achievements and can skip the save.
 */
using UnityEngine;
using System;

[Serializable]
public class CampaignStats {

    public bool _campaignUnlocked = true;
    public bool _newSidequestsAvailable = false;
    /// <summary>
    /// The override string and its exists flag are always set and cleared together, by
    /// SetOverrideObjective and ClearOverrideObjective.
    /// </summary>
    public string _overrideObjectiveString = "";
    public bool _overrideObjectiveExists = false;
    public int _farthestMission = -1;

    public bool IsCampaignUnlocked() {
        return _campaignUnlocked;
    }

    public bool AreNewSidequestsAvailable()
    {
        return _newSidequestsAvailable;
    }

    public void SetNewSidequestsAvailable(bool val)
    {
        _newSidequestsAvailable = val;
        GameDataManager.SaveGame();
    }

    public bool DoesOverrideObjectiveExist()
    {
        return _overrideObjectiveExists;
    }

    public string GetOverrideObjectiveString()
    {
        return _overrideObjectiveString;
    }

    public int GetFarthestMission()
    {
        return _farthestMission;
    }

    public void SetFarthestMission(int value, bool checkForNewContent = true, bool saveGame = true)
    {
        _farthestMission = value;

        // The achievements sync runs even when saveGame is false, so a caller that skips the save
        // still gets achievements updated.
        Achievements.SyncMissionCompleteAchievements(true);

        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }

    public void SetOverrideObjective(string newObjective)
    {
        _overrideObjectiveExists = true;
        _overrideObjectiveString = newObjective;
        GameDataManager.SaveGame();
    }

    public void ClearOverrideObjective()
    {
        _overrideObjectiveString = "";
        _overrideObjectiveExists = false;
        GameDataManager.SaveGame();
    }
}
