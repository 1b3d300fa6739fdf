/*
 * Hub content asset listing locations, each with its actions and visibility state, plus
 * relationship conversation actors and display texts. LocationDict builds a lookup by location ID
 * on first access and caches it, so later changes to locationData are not reflected in it.
 * GetAllHubConversationKnots walks every location's actions and collects the IDs of the
 * conversation actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "hubcontentdata.asset", menuName = "Alice/Hub Content Data")]
public class HubContentData : ScriptableObject
{
    public HubActionPlaylist actionPlaylist;
    public HubContentLocationData[] locationData;
    /// <summary>
    /// Private and built only by LocationDict, so the asset does not store it.
    /// </summary>
    private Dictionary<string, HubContentLocationData> _locationDict;

    public ActorData[] relationshipConversations;

    public string countdownText = "Replace me with real text!";
    public string episodeTitleText = "Episode 0 - Placeholders Are Meant To Be Replaced";
    public string neonCountdownText = "777 Neons Remaining";
    public string episodeOutroText = "Keep On Shining";

    public Dictionary<string, HubContentLocationData> LocationDict
    {
        get
        {
            if (_locationDict == null)
            {
                _locationDict = new Dictionary<string, HubContentLocationData>();
                for (int i = 0; i < locationData.Length; i++)
                {
                    // Dictionary.Add throws if two entries share a locationID.
                    _locationDict.Add(locationData[i].location.locationID, locationData[i]);
                }
            }
            return _locationDict;
        }
    }

    public List<string> GetAllHubConversationKnots()
    {
        List<string> knotList = new List<string>();
        for (int e = 0; e < locationData.Length; e++)
        {
            for (int a = 0; a < locationData[e].locationActions.Length; a++)
            {
                if (locationData[e].locationActions[a].actionType == HubAction.ActionType.Conversation)
                {
                    // Duplicates are kept, in location order and then action order.
                    knotList.Add(locationData[e].locationActions[a].conversationID);
                }
            }
        }
        return knotList;
    }
}

[Serializable]
public class HubContentLocationData
{
    public LocationData location;
    public HubAction[] locationActions;
    /// <summary>
    /// Hidden is 0 and Active is 10; new entries default to Active.
    /// </summary>
    public LocationState state = LocationState.Active;

    public enum LocationState
    {
        Hidden = 0,
        Active = 10
    }
}
