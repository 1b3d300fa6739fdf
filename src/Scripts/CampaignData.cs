/*
 * Holds one campaign's authored content as a Unity asset: its ID, display name, ordered missions,
 * type and repeating hub content. The sidequest flags are read and cleared through the
 * per-campaign stats that GameDataManager.campaignStats holds under campaignID, so campaignID must
 * match a key there.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "campaigndata.asset", menuName = "Alice/Campaign Data")]
public class CampaignData : ScriptableObject
{
    public enum CampaignType
    {
        MainQuest = 10,
        Sidequest = 20,
    }

    public string campaignID;
    public string campaignDisplayName;
    public List<MissionData> missionData = new List<MissionData>();
    public CampaignType campaignType = CampaignType.MainQuest;

    public HubContentData hubContentRepeating;

    /// <summary>
    /// Linear search that returns the first mission whose missionID equals id, or null when none
    /// matches; later duplicates are never returned.
    /// </summary>
    public MissionData GetMissionData(string id)
    {
        for (int i = 0; i < missionData.Count; i++)
        {
            if (missionData[i].missionID == id)
                return missionData[i];
        }
        return null;
    }

    public bool AreNewSidquestsAvailable()
    {
        CampaignStats campaignStats = GameDataManager.campaignStats[campaignID];
        return campaignStats.AreNewSidequestsAvailable();
    }

    public bool AreNewMemoriesAvailable()
    {
        return Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock();
    }

    public void MarkSidequestsViewed()
    {
        GameDataManager.campaignStats[campaignID].SetNewSidequestsAvailable(false);
    }
}
