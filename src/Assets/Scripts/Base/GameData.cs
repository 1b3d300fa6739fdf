/*
 * Holds the game's authored content as a Unity asset: campaigns made of missions made of levels,
 * unlisted levels, player cards, lore unlock thresholds, medal sprites and render pipeline assets.
 * It answers queries that combine this content with the player's progress. Nearly every method
 * walks campaigns, then missionData, then levels in list order, so that order decides level
 * indices, which level counts as "next", and which entry wins when IDs repeat. Progress is read
 * from static state on GameDataManager (saveData, campaignStats, missionStats, levelStats) and
 * from Game.Instance's current level, and is changed only by UnlockArchiveForPreviousMission. The
 * current story mission is the campaign's farthest mission index plus one, and the current level
 * is that mission's farthest level plus one; the status, archive and score methods build on these.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine.Rendering;

/// <summary>
/// Exposes the asset in the Unity Create menu so instances can be authored as .asset files in the
/// editor.
/// </summary>
[CreateAssetMenu(fileName = "gamedata.asset", menuName = "Alice/Game Data")]
public class GameData : ScriptableObject
{
    /// <summary>
    /// The campaign, mission and level nesting order is meaningful: GetNextArchiveLevel,
    /// GetLevelInformation's running index and the story-progress lookups all depend on list
    /// positions.
    /// </summary>
    public List<CampaignData> campaigns = new List<CampaignData>();
    /// <summary>
    /// Only GetLevelData(string) and the ID-listing methods search these levels. Every progress,
    /// score and medal method sees only the levels inside campaigns.
    /// </summary>
    public List<LevelData> unlistedLevels = new List<LevelData>();
    public List<PlayerCardData> cards = new List<PlayerCardData>();
    public List<PlayerCardData> randomCards = new List<PlayerCardData>();
    /// <summary>
    /// Indexed by saveData.nextLoreUnlockIndex. An index equal to or past Count means every lore
    /// entry has been unlocked.
    /// </summary>
    public List<LoreUnlockInfo> loreUnlockInfo = new List<LoreUnlockInfo>();

    public RenderPipelineAsset highShadow_PC;
    public RenderPipelineAsset medShadow_PC;
    public RenderPipelineAsset lowShadow_PC;
    public Sprite medalSprite_None;
    public Sprite medalSprite_Bronze;
    public Sprite medalSprite_Silver;
    public Sprite medalSprite_Gold;
    public Sprite medalSprite_Ace;
    public Sprite medalSprite_Sidequest;
    public Sprite medalSprite_Dev;

    public TextAsset editorUserPrefs;

    /// <summary>
    /// Declared const, so it is a compile-time value that Unity does not serialize and that cannot
    /// be edited on the asset.
    /// </summary>
    public const Platform currentPlatform = Platform.STEAM;

    public int moneyBronze = 10;
    public int moneySilver = 10;
    public int moneyGold = 10;
    public int moneyAce = 10;

    /// <summary>
    /// Returns false rather than indexing out of range once every lore entry is unlocked, so
    /// callers need not check HasPlayerUnlockedAllLore first.
    /// </summary>
    public bool DoesPlayerHaveEnoughLoreMoneyForNextUnlock()
    {
        int unlockIndex = GameDataManager.saveData.nextLoreUnlockIndex;

        if (unlockIndex >= loreUnlockInfo.Count)
        {
            return false;
        }

        return GameDataManager.saveData.GetMoneyLore() >= loreUnlockInfo[unlockIndex].requiredLoreMoney;
    }

    /// <summary>
    /// Maps the medal ints used by level stats to sprites: -1 is sidequest and 0 to 4 run from none
    /// to ace. Any other value logs an error and returns null, so callers must handle a missing
    /// sprite.
    /// </summary>
    public Sprite GetSpriteForMedal(int medal)
    {
        switch(medal)
        {
            case -1:
                return medalSprite_Sidequest;

            case 0:
                return medalSprite_None;

            case 1:
                return medalSprite_Bronze;

            case 2:
                return medalSprite_Silver;

            case 3:
                return medalSprite_Gold;

            case 4:
                return medalSprite_Ace;

            default:
                Debug.LogError("No medal for int argument: " + medal);
                return null;
        }
    }

    public bool HasPlayerUnlockedAllLore()
    {
        return GameDataManager.saveData.nextLoreUnlockIndex >= loreUnlockInfo.Count;
    }

    /// <summary>
    /// Returns the sentinel -1 when nothing is left to unlock. Callers should test
    /// HasPlayerUnlockedAllLore first rather than compare money against -1.
    /// </summary>
    public int GetRequiredLoreMoneyForNextUnlock()
    {
        int unlockIndex = GameDataManager.saveData.nextLoreUnlockIndex;

        if (unlockIndex >= loreUnlockInfo.Count)
        {
            Debug.LogError("No more lore to unlock!");
            return -1;
        }

        return loreUnlockInfo[unlockIndex].requiredLoreMoney;
    }

    /// <summary>
    /// Returns the literal "ERROR" instead of an ID once all lore is unlocked.
    /// </summary>
    public string GetNextLoreUnlockID()
    {
        int unlockIndex = GameDataManager.saveData.nextLoreUnlockIndex;

        if (unlockIndex >= loreUnlockInfo.Count)
        {
            Debug.LogError("No more lore to unlock!");
            return "ERROR";
        }

        return loreUnlockInfo[unlockIndex].LORE_ID;
    }

    /// <summary>
    /// Has no bounds check. The List indexer throws ArgumentOutOfRangeException for an index
    /// outside 0 to Count - 1, so callers must pass a valid unlock index.
    /// </summary>
    public string GetActionIDForLoreUnlock(int unlockIndex)
    {
        return loreUnlockInfo[unlockIndex].LORE_ACTION_ID;
    }

    /// <summary>
    /// Linear search by ID that returns the first match in list order, or null when no card has
    /// that ID.
    /// </summary>
    public PlayerCardData GetCard(string cardID)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].cardID == cardID)
            {
                return cards[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a new list on each call, in the same order as cards, holding only cards flagged
    /// soldInStore.
    /// </summary>
    public List<PlayerCardData> GetStoreCards()
    {
        List<PlayerCardData> foundCards = new List<PlayerCardData>();

        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].soldInStore)
            {
                foundCards.Add(cards[i]);
            }
        }

        return foundCards;
    }

    public bool IsCurrentLevelPartOfInProgressMission()
    {
        LevelData currentLevelData = Game.Instance.GetCurrentLevel();

        return IsLevelPartOfInProgressMission(currentLevelData);
    }

    /// <summary>
    /// The in-progress check runs first, on the mission from GetCurrentStoryMission. The level must
    /// then be found in the campaigns (root not null) and belong to that same mission. Unlisted
    /// levels and null data therefore always give false.
    /// </summary>
    public bool IsLevelPartOfInProgressMission(LevelData levelData)
    {
        LevelInformation root = GetLevelInformation(levelData);
        string currentStoryMission = GetCurrentStoryMission();

        return GameDataManager.missionStats[currentStoryMission].IsMissionInProgress() && root != null && currentStoryMission == root.missionID;
    }

    /// <summary>
    /// Targets the previous mission (the farthest one recorded, without the +1), so it unlocks the
    /// archive of the mission just finished rather than the one now under way.
    /// </summary>
    public void UnlockArchiveForPreviousMission()
    {
        string currentStoryMission = GetCurrentStoryMission(true);
        GameDataManager.missionStats[currentStoryMission].UnlockArchive();
    }

    public bool IsArchiveUnlockedForCurrentLevel()
    {
        return IsArchiveUnlockedForLevel(Game.Instance.GetCurrentLevel());
    }

    /// <summary>
    /// Sidequest levels are always unlocked. So is any level not found in campaigns (null data or
    /// an unlisted level), and so is every level while GS.forceUnlockArchive is set. Otherwise the
    /// level's own completion decides it. The root != null on the last line always holds by then.
    /// </summary>
    public bool IsArchiveUnlockedForLevel(LevelData levelData)
    {
        LevelInformation root = GetLevelInformation(levelData);

        if(levelData != null && levelData.isSidequest)
        {
            return true;
        }

        if (root == null || GS.forceUnlockArchive)
        {
            return true;
        }

        return root != null && GameDataManager.levelStats[root.levelID].GetCompleted();
    }

    public bool IsArchiveUnlockedForCurrentMission()
    {
        string currentStoryMission = GetCurrentStoryMission();
        return GameDataManager.missionStats[currentStoryMission].IsArchiveUnlocked();
    }

    public bool IsArchiveUnlockedForPreviousMission()
    {
        string currentStoryMission = GetCurrentStoryMission(true);
        return GameDataManager.missionStats[currentStoryMission].IsArchiveUnlocked();
    }

    /// <summary>
    /// Calculates how many milliseconds are added for levels that are not completed
    /// </summary>
    public long CalculateIncompleteLevelCostMilliseconds(int incompleteLevelCounter)
    {
        // The cap is converted from seconds to milliseconds once, and every step of the loop is
        // scaled by it.
        int maxLevelTimeMilliseconds = (int)Utils.ConvertSecondsToMilliseconds(Game.Instance.maxLevelTime);

        long incompleteLevelScoreCost = 0;
        // The missing levels are charged from the largest count downward, and each one costs cap
        // times its position plus one. With a cap of 1000 ms and 3 incomplete levels, the sum is
        // 3001 + 2001 + 1001 = 6003 ms. A counter of zero or less skips the loop and costs
        // nothing.
        while (incompleteLevelCounter > 0)
        {
            int characterRankAdd = maxLevelTimeMilliseconds * incompleteLevelCounter + 1;
            incompleteLevelScoreCost += characterRankAdd;
            incompleteLevelCounter--;
        }

        return incompleteLevelScoreCost;
    }

    /// <summary>
    /// The score is lower-is-better total time in centiseconds. It adds each completed level's best
    /// time, in every mission type, then adds the incomplete-level penalty. The out parameter
    /// reports how many levels counted as completed, which GetParsedGlobalNeonScore needs to undo
    /// the penalty.
    /// </summary>
    public int GetGlobalNeonScore(out int numberOfCompletedLevels)
    {
        long finalScoreResult = 0;
        numberOfCompletedLevels = 0;

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    LevelStats currentLevelStats = GameDataManager.levelStats[campaigns[i].missionData[j].levels[k].levelID];

                    if (currentLevelStats.GetCompleted() == true)
                    {
                        numberOfCompletedLevels += 1;

                        long levelTimeForNeon = Utils.ConvertMicrosecondsToCentiseconds(currentLevelStats.GetTimeBestMicroseconds());
                        // Each level's centisecond time is cast to int before it is added to the
                        // long total.
                        finalScoreResult += (int)levelTimeForNeon;
                    }
                }
            }
        }

        // Late-add incomplete levels
        finalScoreResult += Utils.ConvertMillisecondsToCentiseconds(
            CalculateIncompleteLevelCostMilliseconds(GetNumLevels() - numberOfCompletedLevels));

        return (int)finalScoreResult;
    }

    /// <summary>
    /// The fourth column is a running counter that is never reset between campaigns, matching
    /// levelIndexInCampaign from GetLevelInformation.
    /// </summary>
    public void PrintLevels()
    {
        int unlistedIndex = 0;

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    Debug.Log(i.ToString() + "   " + j.ToString() + "    " + campaigns[i].missionData[j].levels[k].levelID + "    " + unlistedIndex.ToString());
                    unlistedIndex += 1;
                }
            }
        }
    }

    /// <summary>
    /// Core missions count only when includeNeonQuests is set, and SideQuest missions only when
    /// includeRelationshipQuests is set. Missions of any other type are never counted. The rank and
    /// ace methods call it with (true, false) to count only core levels.
    /// </summary>
    public int GetNumLevels(bool includeNeonQuests = true, bool includeRelationshipQuests = true)
    {
        int count = 0;

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if ((includeNeonQuests && campaigns[i].missionData[j].missionType == MissionData.MissionType.Core) ||
                    (includeRelationshipQuests && campaigns[i].missionData[j].missionType == MissionData.MissionType.SideQuest))
                {
                    count += campaigns[i].missionData[j].levels.Count;
                }
            }
        }

        return count;
    }

    public int GetNumSidequestsCompleted()
    {
        int count = 0;

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionType == MissionData.MissionType.SideQuest)
                {
                    for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                    {
                        if (GetLevelStats(campaigns[i].missionData[j].levels[k].levelID).GetCompleted())
                        {
                            count++;
                        }
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// A mission is skipped only when it is a SideQuest and excludeSideQuests is true. Missions of
    /// every other type are always included.
    /// </summary>
    public int GetNumLevelsCompeleted(bool excludeSideQuests = false)
    {
        int count = 0;

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionType != MissionData.MissionType.SideQuest || !excludeSideQuests)
                {
                    for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                    {
                        if (GetLevelStats(campaigns[i].missionData[j].levels[k].levelID).GetCompleted())
                        {
                            count++;
                        }
                    }
                }
            }
        }

        return count;
    }


    /// <summary>
    /// The denominator is every SideQuest level, plus every Core level unless sidequestsOnly is
    /// set. With the default -1, the incomplete count is measured from level stats. Any other value
    /// is taken as the incomplete count and no stats are read. For example, 40 eligible levels with
    /// 10 incomplete give (40 - 10) / 40 * 100 = 75.
    /// </summary>
    public int GetCompletionPercentage(int numberOfIncompleteEntries = -1, bool sidequestsOnly = false)
    {
        int count = 0;
        int incompleteCount = 0;
        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (campaigns[i].missionData[j].missionType == MissionData.MissionType.SideQuest || (!sidequestsOnly && campaigns[i].missionData[j].missionType == MissionData.MissionType.Core))
                    {
                        count++;
                        if (numberOfIncompleteEntries == -1 && !GetLevelStats(campaigns[i].missionData[j].levels[k].levelID).GetCompleted())
                        {
                            incompleteCount++;
                        }
                    }
                }
            }
        }

        if (numberOfIncompleteEntries == -1)
        {
            numberOfIncompleteEntries = incompleteCount;
        }

        return Mathf.RoundToInt(((float)count - (float)numberOfIncompleteEntries) / (float)count * 100.0f);
    }

    /// <summary>
    /// Removes the padding added for incomplete levels from a global neon score.
    /// </summary>
    public int GetParsedGlobalNeonScore(int timeInCentiseconds, int completedLevels)
    {
        return (int)(timeInCentiseconds - Utils.ConvertMillisecondsToCentiseconds(CalculateIncompleteLevelCostMilliseconds(GetNumLevels() - completedLevels)));
    }

    /// <summary>
    /// Returns the time unchanged. numberofIncompleteLevels does not affect the result.
    /// </summary>
    public int GetParsedLevelRushScore(int timeInMilliseconds, int numberofIncompleteLevels)
    {
        return timeInMilliseconds;
    }

    /// <summary>
    /// Returns null for null data and for a level ID not found in campaigns; the second case also
    /// logs a warning. The first match in walk order wins.
    /// </summary>
    public LevelInformation GetLevelInformation(LevelData data)
    {
        LevelInformation info = new LevelInformation();

        if (data == null)
        {
            return null;
        }

        // Never reset between campaigns, so levelIndexInCampaign is the level's position in the
        // flattened list of all campaigns' levels, not within its own campaign.
        int levelCounterIndex = 0;
        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (campaigns[i].missionData[j].levels[k].levelID == data.levelID)
                    {
                        info.campaign = i;
                        info.mission = j;
                        info.levelIndex = k;
                        info.levelIndexInCampaign = levelCounterIndex;

                        info.campaignID = campaigns[i].campaignID;
                        info.missionID = campaigns[i].missionData[j].missionID;
                        info.levelID = data.levelID;

                        // Checks the single-level case first, so a mission with one level gets
                        // OnlyLevel rather than FirstLevel. In a three-level mission, k = 0 gives
                        // FirstLevel, k = 1 gives None and k = 2 gives LastLevel.
                        if (k == 0 && k >= campaigns[i].missionData[j].levels.Count - 1)
                        {
                            info.order = LevelInformation.Order.OnlyLevel;
                        }
                        else if (k == 0)
                        {
                            info.order = LevelInformation.Order.FirstLevel;
                        }
                        else if (k >= campaigns[i].missionData[j].levels.Count - 1)
                        {
                            info.order = LevelInformation.Order.LastLevel;
                        }
                        else
                        {
                            info.order = LevelInformation.Order.None;
                        }

                        return info;
                    }
                    levelCounterIndex += 1;
                }
            }
        }

        Debug.LogWarning("Couldn't find level in GameData!");

        return null;
    }

    public CampaignData GetCurrentCampaign()
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {
                return campaigns[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True only when the story status is MissionInProgress and at least one level of that mission
    /// has a recorded farthest level.
    /// </summary>
    public bool HasStartedCurrentMission()
    {
        StoryStatus status = GetStoryStatus();

        if(status != StoryStatus.MissionInProgress)
        {
            return false;
        }

        return HasCompletedFirstLevelInCurrentMission();
    }

    /// <summary>
    /// Uses the campaign matching saveData.currentCampaign. The current mission is farthest mission
    /// + 1, so with 3 missions and farthest 2 the index 3 exceeds 2 and the result is
    /// CampaignComplete. Inside the mission, a farthest level at or past its last index gives
    /// MissionComplete. Otherwise the mission's in-progress flag chooses between MissionInProgress
    /// and NoMission. None is returned only when no campaign matches.
    /// </summary>
    public StoryStatus GetStoryStatus()
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {

                int currentMission = GameDataManager.campaignStats[campaigns[i].campaignID].GetFarthestMission() + 1;
                if (currentMission > campaigns[i].missionData.Count - 1)
                {
                    return StoryStatus.CampaignComplete;
                }

                string missionID = campaigns[i].missionData[currentMission].missionID;
                int levelIndex = GameDataManager.missionStats[missionID].GetFarthestLevel() + 1;
                if (levelIndex > campaigns[i].missionData[currentMission].levels.Count - 1)
                {
                    return StoryStatus.MissionComplete;
                }

                if (GameDataManager.missionStats[missionID].IsMissionInProgress())
                {
                    return StoryStatus.MissionInProgress;
                }

                return StoryStatus.NoMission;
            }
        }

        return StoryStatus.None;
    }

    public bool HasCompletedFirstLevelInCurrentMission()
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {
                int currentMission = GameDataManager.campaignStats[campaigns[i].campaignID].GetFarthestMission() + 1;
                if (currentMission < campaigns[i].missionData.Count)
                {
                    string missionID = campaigns[i].missionData[currentMission].missionID;
                    int levelIndex = GameDataManager.missionStats[missionID].GetFarthestLevel() + 1;
                    // levelIndex is farthest level + 1, so this is true whenever the farthest
                    // level is 0 or more.
                    return levelIndex > 0;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the next unplayed level of the current mission. When the mission index runs past the
    /// campaign, a completed game returns the campaign's last level, and otherwise an error is
    /// logged and null returned. If the mission exists but all its levels are done, the loop
    /// carries on, and the call ends in the "couldn't find a campaign" error and null.
    /// </summary>
    public LevelData GetCurrentStoryLevelData()
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {
                int currentMission = GameDataManager.campaignStats[campaigns[i].campaignID].GetFarthestMission() + 1;

                if (currentMission < campaigns[i].missionData.Count)
                {
                    string missionID = campaigns[i].missionData[currentMission].missionID;
                    int levelIndex = GameDataManager.missionStats[missionID].GetFarthestLevel() + 1;

                    if(levelIndex < campaigns[i].missionData[currentMission].levels.Count)
                    {
                        return campaigns[i].missionData[currentMission].levels[levelIndex];
                    }
                }
                else
                {
                    if(GameDataManager.saveData.gameCompleted)
                    {
                        int lastMission = campaigns[i].missionData.Count - 1;
                        int lastLevel = campaigns[i].missionData[lastMission].levels.Count - 1;

                        return campaigns[i].missionData[lastMission].levels[lastLevel];
                    }

                    Debug.LogError("DATA Something's not right. The current mission exceeds the missions list for this campaign. Campaign: " + campaigns[i].campaignID + ". Mission: " + currentMission);
                    return null;
                }
            }
        }

        Debug.LogError("DATA Couldn't find a campaign to match the current campaign " + GameDataManager.saveData.currentCampaign);
        return null;
    }

    /// <summary>
    /// Used to put the next level in the archive screen (even if the next level is part of the next mission)
    /// </summary>
    public LevelData GetNextArchiveLevel()
    {
        LevelData currentLevel = Game.Instance.GetCurrentLevel();

        if (currentLevel == null)
        {
            return null;
        }

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (campaigns[i].missionData[j].levels[k].levelID == currentLevel.levelID)
                    {
                        if (k + 1 < campaigns[i].missionData[j].levels.Count)
                        {
                            return campaigns[i].missionData[j].levels[k + 1];
                        }
                        else
                        {
                            if(j + 1 < campaigns[i].missionData.Count)
                            {
                                return campaigns[i].missionData[j + 1].levels[0];
                            }
                            else
                            {
                                Debug.Log("Tried to get next archive level but this was the very last level in the campaign.");
                                return null;
                            }
                        }
                    }
                }
            }
        }

        Debug.LogError("DATA Couldn't find a campaign to match the current campaign " + GameDataManager.saveData.currentCampaign);
        return null;
    }

    public string GetCurrentStoryLevel()
    {
        LevelData currentLevel = GetCurrentStoryLevelData();

        if (currentLevel == null)
        {
            return null;
        }

        return currentLevel.levelID;
    }

    /// <summary>
    /// Returns the raw farthest mission index from campaign stats, not the +1 current mission. A
    /// missing campaign also yields -1.
    /// </summary>
    public int GetFarthestCompletedStoryMission()
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {
                return GameDataManager.campaignStats[campaigns[i].campaignID].GetFarthestMission();
            }
        }

        return -1;
    }

    /// <summary>
    /// Without the flag, returns the mission at farthest + 1. With getPreviousInstead it returns
    /// the farthest mission itself, and Mathf.Max turns an index of -1 into 0. For example, with 4
    /// missions and farthest 1, the default gives index 2 and previous gives index 1. An index past
    /// the end falls back to the last mission, logging an error unless the game is completed.
    /// </summary>
    public string GetCurrentStoryMission(bool getPreviousInstead = false)
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == GameDataManager.saveData.currentCampaign)
            {
                int currentMissionIndex = GameDataManager.campaignStats[campaigns[i].campaignID].GetFarthestMission();

                if(!getPreviousInstead)
                {
                    currentMissionIndex += 1;
                }

                if (currentMissionIndex < campaigns[i].missionData.Count)
                {
                    return campaigns[i].missionData[Mathf.Max(0, currentMissionIndex)].missionID;
                }
                else if(!GameDataManager.saveData.gameCompleted)
                {
                    Debug.LogError("DATA Tried to get current story mission but the mission index exceeded the campaign list count");
                }
                return campaigns[i].missionData[Mathf.Max(0, campaigns[i].missionData.Count - 1)].missionID;
            }
        }

        Debug.LogError("DATA Couldn't find the current mission in " + GameDataManager.saveData.currentCampaign);
        return null;
    }




    /// <summary>
    /// Returns the serialized list itself, so changes a caller makes to it change this asset's
    /// data.
    /// </summary>
    public List<CampaignData> GetCampaigns()
    {
        return campaigns;
    }

    public CampaignData GetCampaign(string campaignID)
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == campaignID)
            {
                return campaigns[i];
            }
        }

        return null;
    }

    public MissionData GetMission(string missionID)
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionID == missionID)
                {
                    return campaigns[i].missionData[j];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Campaign levels are searched before unlistedLevels, so a campaign level wins when an ID
    /// appears in both.
    /// </summary>
    public LevelData GetLevelData(string levelID)
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (campaigns[i].missionData[j].levels[k].levelID == levelID)
                    {
                        return campaigns[i].missionData[j].levels[k];
                    }
                }
            }
        }

        for (int i = 0; i < unlistedLevels.Count; i++)
        {
            if (unlistedLevels[i].levelID == levelID)
            {
                return unlistedLevels[i];
            }
        }

        return null;
    }


    /// <summary>
    /// Gets a list of number of medals earned, where the index is what medal. 0 is no medal, 3 is gold, 4 is ace
    /// </summary>
    public int[] GetMedalData(string missionID = "")
    {
        int[] medals = new int[5];

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionID == missionID || missionID == "")
                {
                    for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                    {
                        medals[GameDataManager.levelStats[campaigns[i].missionData[j].levels[k].levelID].GetMedalAchieved()]++;
                    }
                }
            }
        }

        return medals;
    }


    /// <summary>
    /// Counts only Core missions. This is the overload that GetGoldMedals(), GetAceMedals() and the
    /// rank methods reach.
    /// </summary>
    public int[] GetMedalData()
    {
        int[] medals = new int[5];

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionType == MissionData.MissionType.Core)
                {
                    for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                    {
                        medals[GameDataManager.levelStats[campaigns[i].missionData[j].levels[k].levelID].GetMedalAchieved()]++;
                    }
                }
            }
        }

        return medals;
    }


    /// <summary>
    /// Element 0 is how many collectibles have been found and element 1 is how many exist. Only
    /// levels flagged hasCollectible count toward either, across all campaigns and mission types.
    /// </summary>
    public int[] GetCollectibleData()
    {
        int[] counter = new int[2];
        counter[0] = 0;
        counter[1] = 0;

        // returns how many collected, max # of collectibles

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (campaigns[i].missionData[j].levels[k].hasCollectible)
                    {
                        counter[1]++;
                        if (GetLevelStats(campaigns[i].missionData[j].levels[k].levelID).HasCollectibleBeenFound())
                        {
                            counter[0]++;
                        }
                    }
                }
            }
        }

        return counter;
    }

    /// <summary>
    /// A GS.forceMedalCount of 0 or more replaces the real count. Otherwise gold and ace are both
    /// counted as gold. The parameterless overload below is the one chosen when no argument is
    /// passed.
    /// </summary>
    public int GetGoldMedals(string missionID = "")
    {
        if (GS.forceMedalCount > -1)
        {
            return GS.forceMedalCount;
        }

        int[] medals = GetMedalData(missionID);

        return medals[3] + medals[4];
    }
    public int GetGoldMedals()
    {
        if (GS.forceMedalCount > -1)
        {
            return GS.forceMedalCount;
        }
        int[] medals = GetMedalData();

        return medals[3] + medals[4];
    }

    public int GetAceMedals()
    {
        int[] medals = GetMedalData();

        return medals[4];
    }

    /// <summary>
    /// Compares ace medals on core levels with the number of core levels, reading that count
    /// through Game.Instance's GameData rather than this instance.
    /// </summary>
    public bool GetHasAllAceMedals()
    {
        return GetAceMedals() == Game.Instance.GetGameData().GetNumLevels(true, false);
    }

    public int GetNeonRankForDisplay()
    {
        return GetNeonRank() + 1;
    }

    /// <summary>
    /// Counts core levels that still lack gold or ace. For example, 90 core levels with 88
    /// gold-or-better medals give rank 2, which GetNeonRankForDisplay shows as 3. It honours
    /// GS.forceMedalCount through GetGoldMedals.
    /// </summary>
    public int GetNeonRank()
    {
        return GetNumLevels(true, false) - GetGoldMedals();
    }


    public int GetNeonRankForDisplay(int medals)
    {
        return GetNeonRank(medals) + 1;
    }
    /// <summary>
    /// Same as GetNeonRank() but takes the medal count from the caller, so GS.forceMedalCount has
    /// no effect here.
    /// </summary>
    public int GetNeonRank(int medals)
    {
        return GetNumLevels(true, false) - medals;
    }

    /// <summary>
    /// Returns one level ID per line in campaign order, then a separator line, then the unlisted
    /// IDs. Each ID ends with a newline, including the last.
    /// </summary>
    public string GetLevelDataIDs()
    {
        string levels = "";

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    levels += campaigns[i].missionData[j].levels[k].levelID;
                    levels += "\n";
                }
            }
        }

        levels += "--- UNLISTED LEVELS ---" + "\n";

        for (int i = 0; i < unlistedLevels.Count; i++)
        {
            levels += unlistedLevels[i].levelID;
            levels += "\n";
        }

        return levels;
    }

    /// <summary>
    /// Builds a new flat list of every campaign level in walk order. Unlisted levels are left out.
    /// </summary>
    public List<LevelData> GetLevelData()
    {
        List<LevelData> levelData = new List<LevelData>();

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    levelData.Add(campaigns[i].missionData[j].levels[k]);
                }
            }
        }

        return levelData;
    }

    public List<LevelData> GetSidequestData()
    {
        List<LevelData> levelData = new List<LevelData>();

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                if (campaigns[i].missionData[j].missionType == MissionData.MissionType.SideQuest)
                {
                    for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                    {
                        levelData.Add(campaigns[i].missionData[j].levels[k]);
                    }
                }
            }
        }

        return levelData;
    }

    /// <summary>
    /// Campaign level IDs come first in walk order; unlisted IDs are appended only when unlisted is
    /// true.
    /// </summary>
    public List<string> GetLevelDataIDsList(bool unlisted)
    {
        List<string> levelData = new List<string>();

        for (int i = 0; i < campaigns.Count; i++)
        {
            for (int j = 0; j < campaigns[i].missionData.Count; j++)
            {
                for (int k = 0; k < campaigns[i].missionData[j].levels.Count; k++)
                {
                    levelData.Add(campaigns[i].missionData[j].levels[k].levelID);
                }
            }
        }

        if (unlisted)
        {
            for (int i = 0; i < unlistedLevels.Count; i++)
            {
                levelData.Add(unlistedLevels[i].levelID);
            }
        }

        return levelData;
    }



    /// <summary>
    /// Passes the ID straight to GameDataManager.GetLevelStats, whereas other methods here index
    /// GameDataManager.levelStats directly.
    /// </summary>
    public LevelStats GetLevelStats(string levelID)
    {
        return GameDataManager.GetLevelStats(levelID);
    }
}
