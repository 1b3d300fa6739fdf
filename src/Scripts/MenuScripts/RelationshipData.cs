/*
 * Describes one character's relationship track and measures progress on it. RelationshipData holds
 * the XP threshold per level and a reward list, and counts rewards and side quests against
 * GameDataManager's level stats and relationship level. RelationshipReward tags each list slot
 * with a kind. RelationshipStats is the saved XP, turned into a level or progress fraction by
 * fetching the actor's thresholds on every call.
 */
using System.Collections.Generic;
using UnityEngine;

// What a character's relationship levels cost and what each level unlocks.
[System.Serializable]
public class RelationshipData
{
    /// <summary>
    /// Starts with one 0 threshold, so a new track has only level 0, which any non-negative XP
    /// reaches.
    /// </summary>
    public int[] relationshipXP = new int[] { 0 };
    public List<RelationshipReward> relationshipRewards = new List<RelationshipReward>();

    // Side quests given: in all, unlocked, and unlocked but not yet played to the end (unread).
    public int[] GetSidequestCount()
    {
        int[] count = new int[3];
        for (int i = 0; i < relationshipRewards.Count; i++)
        {
            // Side quest rewards with no level assigned are skipped; those whose level has no
            // stats entry count only toward the total.
            if (relationshipRewards[i].IsSidequest() && relationshipRewards[i].rewardSidequest != null)
            {
                count[0]++;
                if (GameDataManager.levelStats.TryGetValue(relationshipRewards[i].rewardSidequest.levelID, out LevelStats stats) && stats.GetForceUnlocked())
                {
                    count[1]++;
                    if (!stats.GetCompleted())
                    {
                        count[2]++;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns dialogue total, dialogue unlocked, memory total, memory unlocked. The reward at list
    /// index i unlocks once the level exceeds i. Example: level 2 and rewards [Dialogue, Memory,
    /// Dialogue] give [2, 1, 1, 1]. Other kinds still take up an index but are not counted.
    /// </summary>
    public int[] GetRewardCount(string actorID)
    {
        int[] count = new int[4];
        int level = GameDataManager.GetRelationshipLevel(actorID);
        for (int i = 0; i < relationshipRewards.Count; i++)
        {
            int slot = relationshipRewards[i].IsDialogue() ? 0 : relationshipRewards[i].IsMemory() ? 2 : -1;
            if (slot < 0)
            {
                continue;
            }
            count[slot]++;
            if (level > i)
            {
                count[slot + 1]++;
            }
        }
        return count;
    }

    // All of the character's side quests completed; a character without side quests has none completed.
    public bool CompletedAllSideQuests()
    {
        int sidequests = 0;
        for (int i = 0; i < relationshipRewards.Count; i++)
        {
            if (!relationshipRewards[i].IsSidequest() || relationshipRewards[i].rewardSidequest == null)
            {
                continue;
            }
            sidequests++;
            // The first side quest that has no stats or is not completed ends the check with
            // false.
            if (!GameDataManager.levelStats.TryGetValue(relationshipRewards[i].rewardSidequest.levelID, out LevelStats stats) || !stats.GetCompleted())
            {
                return false;
            }
        }
        return sidequests > 0;
    }
}

// What one relationship level unlocks: a conversation, a memory, a side quest or a hub item.
[System.Serializable]
public class RelationshipReward
{
    public enum RewardType
    {
        Unassigned,
        Dialogue,
        Memory,
        Sidequest,
        RazReward,
        MikeyReward
    }

    public RewardType reward = RewardType.Unassigned;
    public string rewardDialogue = "";
    public LevelData rewardSidequest;
    public ItemData razRewardItem;
    public ItemData mikeyRewardItem;

    public bool IsDialogue()
    {
        return reward == RewardType.Dialogue;
    }

    public bool IsMemory()
    {
        return reward == RewardType.Memory;
    }

    public bool IsSidequest()
    {
        return reward == RewardType.Sidequest;
    }

    public bool IsRazReward()
    {
        return reward == RewardType.RazReward;
    }

    public bool IsMikeyReward()
    {
        return reward == RewardType.MikeyReward;
    }

    /// <summary>
    /// Side quest and item rewards show their level or item name, or an empty string when none is
    /// assigned; dialogue and memory rewards return fixed strings.
    /// </summary>
    public string GetDisplayText()
    {
        switch (reward)
        {
            case RewardType.Sidequest:
                return rewardSidequest != null ? rewardSidequest.GetLevelDisplayName() : "";
            case RewardType.RazReward:
                return razRewardItem != null ? razRewardItem.itemName : "";
            case RewardType.MikeyReward:
                return mikeyRewardItem != null ? mikeyRewardItem.itemName : "";
            case RewardType.Dialogue:
                return "Interface/RELATIONSHIP_REWARD_DIALOGUE";
            case RewardType.Memory:
                return "Interface/RELATIONSHIP_REWARD_MEMORY";
            default:
                return "";
        }
    }
}

// A character's saved relationship progress: experience and gifts waiting to be given.
public class RelationshipStats
{
    public string characterID;
    public int relationshipXP;
    public int giftsAvailable;

    public RelationshipStats(string characterID)
    {
        this.characterID = characterID;
    }

    /// <summary>
    /// Looked up through the game's dialogue data, which matches the ID without regard to case;
    /// null when the actor or its relationship data is missing, which the callers turn into level 0
    /// and progress 0.
    /// </summary>
    private int[] GetThresholds()
    {
        ActorData actor = Singleton<Game>.Instance.GetDialogueData().GetActor(characterID);
        return actor != null && actor.relationshipData != null ? actor.relationshipData.relationshipXP : null;
    }

    /// <summary>
    /// The level is the last index whose threshold is at most the XP. Example: thresholds [0, 100,
    /// 250] and 180 XP give level 1. XP below every threshold gives 0.
    /// </summary>
    public int GetRelationshipLevel()
    {
        int[] thresholds = GetThresholds();
        if (thresholds == null)
        {
            return 0;
        }
        int level = 0;
        for (int i = 0; i < thresholds.Length; i++)
        {
            if (thresholds[i] <= relationshipXP)
            {
                level = i;
            }
        }
        return level;
    }

    /// <summary>
    /// The fraction of the way from the current level's threshold to the next, and 1 at the top
    /// level. Example: thresholds [0, 100, 250] and 180 XP give (180 - 100) / (250 - 100), about
    /// 0.53.
    /// </summary>
    public float GetRelationshipProgress()
    {
        int[] thresholds = GetThresholds();
        if (thresholds == null || thresholds.Length == 0)
        {
            return 0f;
        }
        int level = GetRelationshipLevel();
        if (level >= thresholds.Length - 1)
        {
            return 1f;
        }
        return Mathf.InverseLerp(thresholds[level], thresholds[level + 1], relationshipXP);
    }
}
