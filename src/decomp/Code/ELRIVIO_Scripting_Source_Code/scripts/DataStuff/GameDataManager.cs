/*
 * Holds the player's progress, display settings and power-user options as static in-memory state,
 * and loads and saves them as JSON files. When Steam is up, each file sits in a folder named after
 * the SteamID. A save load runs LoadGame, ReadPlayerSaveData, DeserializePlayerSaveData and then
 * OnReadPlayerSaveDataComplete, which fills the static dictionaries from the file or resets them,
 * adds missing stats entries, repairs the level rush slots and runs the caller's callback.
 * SaveGame copies the dictionaries back into saveData before writing. Prefs and power prefs use
 * the same read, deserialize and complete chain, and LoadGame reads powerPrefs flags, so
 * LoadPowerPrefs must finish first for those flags to apply. Hub and dialogue queries go through
 * GetHubVariable, which tries computed game variables before stored ones.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using eToile;
using Debug = UnityEngine.Debug;

public class GameDataManager
{
    /// <summary>
    /// Tracks whether a collected item in one level still has a report waiting.
    /// OnCollectibleCollect creates a report or re-arms an existing one, and OnCollectibleTryReport
    /// consumes it.
    /// </summary>
    public class CollectibleReport
    {
        public LevelData level;
        /// <summary>
        /// Starts true, so a newly collected item reports once. It goes back to true only when
        /// OnCollectibleCollect runs again for the same level.
        /// </summary>
        public bool queuedReportOnStaging;

        public CollectibleReport(LevelData lvl)
        {
            level = lvl;
            queuedReportOnStaging = true;
        }

        /// <summary>
        /// Only the Staging type can succeed, and only once per arming. For example, collect then
        /// report gives true, a second report gives false, and collecting again makes the next
        /// report true.
        /// </summary>
        public bool OnCollectibleReported(CollectibleReportType type)
        {
            // Try every stage. Only report on the first successful stage

            // First stage
            if (type == CollectibleReportType.Staging)
            {
                if (queuedReportOnStaging)
                {
                    queuedReportOnStaging = false;
                    return true;
                }
                else return false;
            }
            else
            {
                return false;
            }
        }
    }
    // In-memory data representation
    public static Dictionary<string, CampaignStats> campaignStats = new Dictionary<string, CampaignStats>();
    /// <summary>
    /// Keyed by levelID. OnReadPlayerSaveDataComplete adds an empty entry for every level in the
    /// game data, so lookups for known levels find a key after any load.
    /// </summary>
    public static Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();
    public static Dictionary<string, MissionStats> missionStats = new Dictionary<string, MissionStats>();
    public static Dictionary<string, bool> cardShowcase = new Dictionary<string, bool>();
    /// <summary>
    /// Story and hub flags keyed by free-form IDs. Absent keys read as 0 through GetHubVariable,
    /// and SaveGame persists the dictionary.
    /// </summary>
    public static Dictionary<string, int> hubVariables = new Dictionary<string, int>();
    /// <summary>
    /// Filled only by EditorDumpHubVariableAction, mapping each hub action ID to the content that
    /// holds it. SaveGame does not write it.
    /// </summary>
    public static Dictionary<string, HubContentData> editorHubVariables = new Dictionary<string, HubContentData>();
    /// <summary>
    /// Keyed by the LevelData object itself. SaveGame does not write it, and a reset replaces it
    /// with an empty dictionary.
    /// </summary>
    public static Dictionary<LevelData, CollectibleReport> collectibleStats = new Dictionary<LevelData, CollectibleReport>();
    public static Dictionary<string, RelationshipStats> relationships = new Dictionary<string, RelationshipStats>();

    /// <summary>
    /// Read by LoadGame, ReadPlayerSaveData and SaveGame to choose plaintext or encrypted save
    /// paths. It holds default values until LoadPowerPrefs completes.
    /// </summary>
    public static PowerUserPrefs powerPrefs = new PowerUserPrefs();
    public static PlayerSavePrefs prefs = new PlayerSavePrefs();
    public static PlayerSaveData saveData = new PlayerSaveData();
    /// <summary>
    /// These two flags are set to true once the matching load has finished.
    /// </summary>
    private static bool m_initializedPrefs = false;
    private static bool m_initializedSaveData = false;

    // Need "const" for switching
    public const string VAR_NO_MISSION = "VAR_NO_MISSION";
    public const string VAR_HAS_ALL_THE_LORE = "VAR_HAS_ALL_THE_LORE";
    public const string VAR_FARTHEST_MISSION = "VAR_FARTHEST_MISSION";
    public const string VAR_MISSION_COMPLETE = "VAR_MISSION_COMPLETE";
    public const string VAR_HAS_ENOUGH_MEDALS = "VAR_HAS_ENOUGH_MEDALS";
    public const string VAR_MISSION_IN_PROGRESS = "VAR_MISSION_IN_PROGRESS";
    public const string VAR_HAS_ENOUGH_LORE_MONEY = "VAR_HAS_ENOUGH_LORE_MONEY";
    public const string VAR_BAR_UNLOCKED = "VAR_BAR_UNLOCKED";
    public const string VAR_MEMORIES_UNLOCKED = "VAR_MEMORIES_UNLOCKED";
    public const string VAR_HAS_BOUGHT_A_SIDEQUEST = "VAR_HAS_BOUGHT_A_SIDEQUEST";

    public const string VAR_HAS_TOP_PERFORMER_TICKETS = "VAR_HAS_TOP_PERFORMER_TICKETS";
    public const string VAR_TOP_PERFORMER_INDEX = "VAR_TOP_PERFORMER_INDEX";

    public const string VAR_HAS_GIFT_MIKEY = "VAR_HAS_GIFT_MIKEY";
    public const string VAR_HAS_GIFT_RAZ = "VAR_HAS_GIFT_RAZ";
    public const string VAR_HAS_GIFT_VIOLET = "VAR_HAS_GIFT_VIOLET";
    public const string VAR_HAS_GIFT_YELLOW = "VAR_HAS_GIFT_YELLOW";
    public const string VAR_HAS_GIFT_RED = "VAR_HAS_GIFT_RED";
    public const string VAR_HAS_GIFT_GREEN = "VAR_HAS_GIFT_GREEN";

    public const string VAR_HAS_MET_MIKEY = "VAR_HAS_MET_MIKEY";
    public const string VAR_HAS_MET_RAZ = "VAR_HAS_MET_RAZ";
    public const string VAR_HAS_MET_VIOLET = "VAR_HAS_MET_VIOLET";
    public const string VAR_HAS_MET_YELLOW = "VAR_HAS_MET_YELLOW";
    public const string VAR_HAS_MET_RED = "VAR_HAS_MET_RED";
    public const string VAR_HAS_MET_GREEN = "VAR_HAS_MET_GREEN";

    #region StatGetFunctions
    /// <summary>
    /// A missing ID logs an error and returns a fresh LevelStats that is not stored in the
    /// dictionary, so changes to it are lost.
    /// </summary>
    public static LevelStats GetLevelStats(string levelID)
    {
        if (levelStats.ContainsKey(levelID))
        {
            return levelStats[levelID];
        }
        Debug.LogError("DATA Couldn't find levelstats for " + levelID);
        return new LevelStats();
    }

    #endregion

    #region HubGameVariables

    // Used for checking for the current mission and story information
    public static int CheckGameVariables(string variableID)
    {
        // Returns 0 or 1 for yes/no checks, and a number for the farthest mission and the reward
        // count. Any ID not listed falls to default and returns int.MinValue + 1, which
        // GetHubVariable reads as "not a game variable".
        switch (variableID)
        {
            case VAR_FARTHEST_MISSION:
                return GetFarthestMission();
            case VAR_MISSION_IN_PROGRESS:
                if (GetMissionInProgress()) return 1; else return 0;
            case VAR_MISSION_COMPLETE:
                if (GetMissionComplete()) return 1; else return 0;
            case VAR_HAS_ENOUGH_MEDALS:
                if (GetHasEnoughMedals()) return 1; else return 0;
            case VAR_HAS_ENOUGH_LORE_MONEY:
                if (GetHasEnoughLoreMoney()) return 1; else return 0;
            case VAR_HAS_ALL_THE_LORE:
                if (GetHasAllTheLore()) return 1; else return 0;
            case VAR_NO_MISSION:
                if (GetNoMission()) return 1; else return 0;

            case VAR_BAR_UNLOCKED:
                if (saveData.IsBarLocationUnlocked()) return 1; else return 0;
            case VAR_MEMORIES_UNLOCKED:
                if (saveData.IsMemoriesLocationUnlocked()) return 1; else return 0;
            case VAR_HAS_BOUGHT_A_SIDEQUEST:
                if (saveData.GetHasBoughtSidequest()) return 1; else return 0;
            case VAR_HAS_GIFT_MIKEY:
                if (GetGiftAvailable("MIKEY")) return 1; else return 0;
            case VAR_HAS_GIFT_RAZ:
                if (GetGiftAvailable("RAZ")) return 1; else return 0;
            case VAR_HAS_GIFT_RED:
                if (GetGiftAvailable("RED")) return 1; else return 0;
            case VAR_HAS_GIFT_YELLOW:
                if (GetGiftAvailable("YELLOW")) return 1; else return 0;
            case VAR_HAS_GIFT_VIOLET:
                if (GetGiftAvailable("VIOLET")) return 1; else return 0;
            case VAR_HAS_GIFT_GREEN:
                if (GetGiftAvailable("GREEN")) return 1; else return 0;

            // To determine metness, we simply check if a mission has been completed yet.
            case VAR_HAS_MET_MIKEY:
                // Once any mission counts as farthest (value above 0), every character in these
                // cases counts as met. Before that, the stored HAS_MET_ flag decides. That ID has
                // no VAR_ prefix, so GetHubVariable reads it from hubVariables.
                if (GetFarthestMission() > 0) return 1;
                if (GetHubVariable("HAS_MET_MIKEY") == 0) return 0;
                return 1;
            case VAR_HAS_MET_RAZ:
                if (GetFarthestMission() > 0) return 1;
                if (GetHubVariable("HAS_MET_RAZ") == 0) return 0;
                return 1;
            case VAR_HAS_MET_RED:
                if (GetFarthestMission() > 0) return 1;
                if (GetHubVariable("HAS_MET_RED") == 0) return 0;
                return 1;
            case VAR_HAS_MET_YELLOW:
                if (GetFarthestMission() > 0) return 1;
                if (GetHubVariable("HAS_MET_YELLOW") == 0) return 0;
                return 1;
            case VAR_HAS_MET_VIOLET:
                if (GetFarthestMission() > 0) return 1;
                if (GetHubVariable("HAS_MET_VIOLET") == 0) return 0;
                return 1;
            case VAR_HAS_MET_GREEN:
                // Unlike the other met cases, this one checks only the stored HAS_MET_GREEN flag,
                // with no farthest-mission shortcut.
                if (GetHubVariable("HAS_MET_GREEN") == 0) return 0;
                return 1;
            case VAR_TOP_PERFORMER_INDEX:
                // Gives 0 to 10, the count of REWARD_n hub variables that are set.
                return GetNumberOfHighPerformerRewardsObtained();
            case VAR_HAS_TOP_PERFORMER_TICKETS:
                // Any ticket count of zero or below reads as 0, and any positive count reads as 1.
                if (saveData.GetNumTopPerformerTickets() <= 0) return 0;
                return 1;
            default:
                return int.MinValue + 1;
        }
    }

    // Get medals required
    public static int GetMedalsRequiredForNextMission()
    {
        // The result can go negative when the player already has more gold medals than needed. For
        // example, 10 required with 12 held gives -2.
        GameData data = Singleton<Game>.Instance.GetGameData();
        return data.GetMission(data.GetCurrentStoryMission(false)).medalsRequired - data.GetGoldMedals();
    }
    public static bool GetHasEnoughMedals()
    {
        GameData data = Singleton<Game>.Instance.GetGameData();
        return (data.GetMission(data.GetCurrentStoryMission(false)).medalsRequired <= data.GetGoldMedals());
    }

    public static bool GetHasEnoughLoreMoney()
    {
        return Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock();
    }
    public static bool GetHasAllTheLore()
    {
        return Singleton<Game>.Instance.GetGameData().HasPlayerUnlockedAllLore();
    }

    public static bool GetHasUnlockedAllMemories()
    {
        // Each memory flag is read through GetHubVariable, so the check is false as soon as any of
        // the ten is 0 or missing.
        if (GetHubVariable("main.memory_1") == 0) return false;
        if (GetHubVariable("main.memory_2") == 0) return false;
        if (GetHubVariable("main.memory_3") == 0) return false;
        if (GetHubVariable("main.memory_4") == 0) return false;
        if (GetHubVariable("main.memory_5") == 0) return false;
        if (GetHubVariable("main.memory_6") == 0) return false;
        if (GetHubVariable("main.memory_7") == 0) return false;
        if (GetHubVariable("main.memory_8") == 0) return false;
        if (GetHubVariable("main.memory_9") == 0) return false;
        if (GetHubVariable("main.memory_10") == 0) return false;
        return true;
    }
    public static bool GetMissionInProgress()
    {
        return (Singleton<Game>.Instance.GetGameData().GetStoryStatus() == StoryStatus.MissionInProgress);
    }
    public static bool GetMissionComplete()
    {
        return (Singleton<Game>.Instance.GetGameData().GetStoryStatus() == StoryStatus.MissionComplete);
    }
    public static bool GetNoMission()
    {
        return (Singleton<Game>.Instance.GetGameData().GetStoryStatus() == StoryStatus.NoMission);
    }

    public static int GetFarthestMission()
    {
        // Indexes campaignStats directly, so it throws KeyNotFoundException if the current
        // campaign has no entry. OnReadPlayerSaveDataComplete adds an entry for every campaign in
        // the game data.
        return campaignStats[Singleton<Game>.Instance.GetGameData().GetCurrentCampaign().campaignID].GetFarthestMission();
    }

    public static bool HasGameVariable(string variableID)
    {
        // Lists which IDs count as computed game variables. The VAR_HAS_MET_ IDs are handled by
        // CheckGameVariables but are not in this list, so this returns false for them.
        if (variableID == VAR_FARTHEST_MISSION || variableID == VAR_MISSION_IN_PROGRESS || variableID == VAR_MISSION_COMPLETE ||
            variableID == VAR_HAS_ENOUGH_MEDALS || variableID == VAR_HAS_ENOUGH_LORE_MONEY || variableID == VAR_HAS_ALL_THE_LORE ||
            variableID == VAR_NO_MISSION || variableID == VAR_BAR_UNLOCKED || variableID == VAR_MEMORIES_UNLOCKED ||
            variableID == VAR_HAS_BOUGHT_A_SIDEQUEST || variableID == VAR_HAS_GIFT_MIKEY || variableID == VAR_HAS_GIFT_RAZ ||
            variableID == VAR_HAS_GIFT_RED || variableID == VAR_HAS_GIFT_VIOLET || variableID == VAR_HAS_GIFT_YELLOW || variableID == VAR_HAS_GIFT_GREEN || 
             variableID == VAR_HAS_TOP_PERFORMER_TICKETS   || variableID == VAR_TOP_PERFORMER_INDEX)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region SetHubVariables
    // Get the HubVariable
    public static int GetHubVariable(string variableID)
    {
        // Any result above the sentinel means the ID is a computed variable, and its value
        // replaces whatever hubVariables holds under the same key.
        if (CheckGameVariables(variableID) > int.MinValue + 1)
        {
            return CheckGameVariables(variableID);
        }

        if (hubVariables.ContainsKey(variableID))
        {
            return hubVariables[variableID];
        }
        // Unknown IDs read as 0, the same as a flag that was never set.
        return 0;
    }

    // Set the HubVariable
    public static void SetHubVariable(string variableID, int value = 1, bool saveGame = true)
    {
        // Overwrites or adds the value. With the defaults, a call sets the flag to 1 and writes
        // the whole save file.
        if (hubVariables.ContainsKey(variableID))
        {
            hubVariables[variableID] = value;
        }
        else
        {
            hubVariables.Add(variableID, value);
        }
        if (saveGame) SaveGame();
    }

    public static int GetNumberOfHighPerformerRewardsObtained()
    {
        int retVal = 0;
        // Each REWARD_n counts once if it is nonzero. For example, only REWARD_1 and REWARD_3 set
        // gives 2.
        if (GetHubVariable("REWARD_1") != 0) retVal += 1;
        if (GetHubVariable("REWARD_2") != 0) retVal += 1;
        if (GetHubVariable("REWARD_3") != 0) retVal += 1;
        if (GetHubVariable("REWARD_4") != 0) retVal += 1;
        if (GetHubVariable("REWARD_5") != 0) retVal += 1;
        if (GetHubVariable("REWARD_6") != 0) retVal += 1;
        if (GetHubVariable("REWARD_7") != 0) retVal += 1;
        if (GetHubVariable("REWARD_8") != 0) retVal += 1;
        if (GetHubVariable("REWARD_9") != 0) retVal += 1;
        if (GetHubVariable("REWARD_10") != 0) retVal += 1;

        return retVal;
    }

    // Modify the HubVariable
    public static void ModifyHubVariable(string variableID, int amount, bool saveGame = true)
    {
        // A missing key starts from the amount itself, as if it had been 0. For example, an absent
        // key modified by 3 becomes 3.
        if (hubVariables.ContainsKey(variableID))
        {
            hubVariables[variableID] = hubVariables[variableID] + amount;
        }
        else
        {
            hubVariables.Add(variableID, amount);
        }
        if (saveGame) SaveGame();
    }
    #endregion

    #region Relationship Functions
    // Gifting Functions
    public static int GetGiftCount(string characterID)
    {
        // Characters not in relationships have 0 gifts. The six default characters are added
        // whenever the save resets.
        if (relationships.ContainsKey(characterID))
        {
            return relationships[characterID].giftsAvailable;
        }
        return 0;
    }

    public static bool GetGiftAvailable(string characterID)
    {
        return (GetGiftCount(characterID) > 0);
    }

    /// <summary>
    /// Gift counts change only in memory here. They reach disk on the next SaveGame.
    /// </summary>
    public static void OnGiftCollect(string characterID)
    {
        if (relationships.ContainsKey(characterID))
        {
            relationships[characterID].giftsAvailable++;
            Debug.Log("Gift collect: " + characterID + ". Current Gifts: " + relationships[characterID].giftsAvailable.ToString());
        }
        else
        {
            Debug.LogError(string.Format("Couldn't find {0} in relationshipStats", characterID));
        }
    }

    public static void OnGiftSpend(string characterID)
    {
        if (relationships.ContainsKey(characterID))
        {
            // Decrements by one. GetGiftAvailable reports false for any count at or below 0.
            relationships[characterID].giftsAvailable--;
            Debug.Log("Gift spend: " + characterID + ". Current Gifts: " + relationships[characterID].giftsAvailable.ToString());
        }
        else
        {
            Debug.LogError(string.Format("Couldn't find {0} in relationshipStats", characterID));
        }
    }

    // Relationship functions
    public static bool IsRelationshipMaxed(string characterID)
    {
        // An unknown actor is never maxed. A tracked character is maxed once its XP reaches
        // relationshipMax. An untracked one counts as maxed only when relationshipMax is 0 or
        // less.
        ActorData data = Singleton<Game>.Instance.GetDialogueData().GetActor(characterID);

        if (data == null)
        {
            return false;
        }
        if (relationships.ContainsKey(characterID))
        {
            if (relationships[characterID].relationshipXP >= data.relationshipMax)
            {
                return true;
            }
            return false;
        }
        if (data.relationshipMax <= 0)
        {
            return true;
        }
        return false;
    }

    public static int GetRelationshipLevel(string characterID)
    {
        if (relationships.ContainsKey(characterID))
        {
            return relationships[characterID].GetRelationshipLevel();
        }
        return 0;
    }

    public static int GetRelationshipXP(string characterID)
    {
        if (relationships.ContainsKey(characterID))
        {
            Debug.Log("Relationship level for " + characterID + ": " + relationships[characterID].relationshipXP.ToString());
            return relationships[characterID].relationshipXP;
        }
        return 0;
    }

    public static bool ModifyRelationshipXP(string characterID, int delta, bool saveGame = true)
    {
        // Actor not found
        if (relationships.ContainsKey(characterID) == false)
        {
            return false;
        }

        // Get a snapshot of what level the actor is at now
        int levelBeforeChange = relationships[characterID].GetRelationshipLevel();

        // New relationship can't fall under 0
        int newRelationship = Mathf.Max(0, relationships[characterID].relationshipXP + delta);
        relationships[characterID].relationshipXP = newRelationship;

        Debug.Log("Modify Relationship: " + characterID + " by " + delta.ToString() + ". New value: " + relationships[characterID].relationshipXP.ToString());

        // Save basically every time we get relationship xp
        if (saveGame)
        {
            // Saving happens before the level check, so the file holds the new XP whether or not a
            // level was gained.
            SaveGame();
        }


        // Check whether we increased level.
        bool increasedLevel = false;
        if (relationships[characterID].GetRelationshipLevel() > levelBeforeChange)
        {
            increasedLevel = true;
        }

        // Only a rise in level returns true. Losses, unchanged levels and characters that are not
        // tracked all return false, and the untracked case returns before any save.
        return increasedLevel;
    }

    public static float GetRelationshipProgress(string characterID)
    {
        if (relationships.ContainsKey(characterID))
        {
            return relationships[characterID].GetRelationshipProgress();
        }

        Debug.LogError("Couldn't find character " + characterID + " in relationships data");
        return 0;
    }

    #endregion
    #region Save/Read Data

    const string PLAYERSAVEDATA_KEY = "savedata.dat";
    /// <summary>
    /// With Steam initialized, the path becomes the SteamID folder plus the key. Any exception from
    /// the Steam calls is swallowed, and the bare key is used as a fallback.
    /// </summary>
    static string GetPlayerSaveDataPath()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                SteamUser.BLoggedOn();
                var playerSteamID = SteamUser.GetSteamID();
                return playerSteamID.m_SteamID.ToString() + "/" + PLAYERSAVEDATA_KEY;
            }
        }
        catch
        {

        }
        return PLAYERSAVEDATA_KEY;
    }

    static void ReadPlayerSaveData(Action<string> callback)
    {
        string path;
        // Swaps the key for its _NoEncryption variant inside the same folder. For example, a path
        // ending in savedata.dat ends in savedata_NoEncryption.dat instead.
        string plainPath = GetPlayerSaveDataPath().Replace(PLAYERSAVEDATA_KEY, PLAYERSAVEDATA_KEY.Replace(".dat", "_NoEncryption.dat"));
        // The plaintext copy is read only when the power-user flag is on and that file exists.
        // Otherwise the encrypted file is read.
        if (powerPrefs.DMG_useNonEncryptedSave && FileManagement.FileExists(plainPath, true, false))
        {
            path = plainPath;
            callback(FileManagement.GetString(path));
        }
        else
        {
            path = GetPlayerSaveDataPath();
            callback(FileManagement.GetStringWithEncryption(path));
        }
    }

    static void DeserializePlayerSaveData(string result, Action callback)
    {
        PlayerSaveData data = null;

        // Attempt to read the string
        try
        {
            // An empty or null string leaves data null, which the completion step treats the same
            // as a missing file.
            if (string.IsNullOrEmpty(result) == false)
            {
                data = new PlayerSaveData();
                data = JsonConvert.DeserializeObject<PlayerSaveData>(result);
                // Each saved dictionary is loaded into the matching static dictionary, using the
                // saved type's own Load.
                data.campaignStats.Load(campaignStats);
                data.missionStats.Load(missionStats);
                data.levelStats.Load(levelStats);
                data.cardShowcase.Load(cardShowcase);
                data.hubVariables.Load(hubVariables);
                data.relationships.Load(relationships);

                var gameData = Singleton<Game>.Instance.GetGameData();
            }
        }
        // This error is only thrown if we failed the read properly
        catch
        {
            // Any exception while parsing or loading sends null on. The completion step then
            // replaces all dictionaries, which discards anything partly loaded.
            data = null;
        }

        OnReadPlayerSaveDataComplete(data, callback);
    }

    static void OnReadPlayerSaveDataComplete(PlayerSaveData data, Action callback)
    {
        // A null result means a fresh start: empty dictionaries, the six default relationship
        // entries, and no collectible reports.
        if (data == null)
        {
            data = new PlayerSaveData();
            campaignStats = new Dictionary<string, CampaignStats>();
            levelStats = new Dictionary<string, LevelStats>();
            missionStats = new Dictionary<string, MissionStats>();
            cardShowcase = new Dictionary<string, bool>();
            hubVariables = new Dictionary<string, int>();
            relationships = new Dictionary<string, RelationshipStats>();

            relationships.Add("RED", new RelationshipStats("RED"));
            relationships.Add("YELLOW", new RelationshipStats("YELLOW"));
            relationships.Add("VIOLET", new RelationshipStats("VIOLET"));
            relationships.Add("RAZ", new RelationshipStats("RAZ"));
            relationships.Add("MIKEY", new RelationshipStats("MIKEY"));
            relationships.Add("GREEN", new RelationshipStats("GREEN"));

            collectibleStats = new Dictionary<LevelData, CollectibleReport>();
        }

        GameData mainData = Singleton<Game>.Instance.GetGameData();

        // Make sure every campaign, mission and level has stats
        for (int i = 0; i < mainData.campaigns.Count; i++)
        {
            if (campaignStats.ContainsKey(mainData.campaigns[i].campaignID) == false)
            {
                campaignStats.Add(mainData.campaigns[i].campaignID, new CampaignStats());
            }
            for (int j = 0; j < mainData.campaigns[i].missionData.Count; j++)
            {
                if (missionStats.ContainsKey(mainData.campaigns[i].missionData[j].missionID) == false)
                {
                    missionStats.Add(mainData.campaigns[i].missionData[j].missionID, new MissionStats());
                }
                for (int k = 0; k < mainData.campaigns[i].missionData[j].levels.Count; k++)
                {
                    if (levelStats.ContainsKey(mainData.campaigns[i].missionData[j].levels[k].levelID) == false)
                    {
                        levelStats.Add(mainData.campaigns[i].missionData[j].levels[k].levelID, new LevelStats());
                    }
                }
            }
        }
        
        saveData = data;

        // Fix the level rushes
        if (saveData.levelRushes.Length != 5)
        {
            saveData.levelRushes = new LevelRushData[5];
        }
        for (int i = 0; i < saveData.levelRushes.Length; i++)
        {
            if (saveData.levelRushes[i] == null)
            {
                // Empty slots get a default for the rush type at index + 1. For example, slot 0
                // uses enum value 1.
                saveData.levelRushes[i] = new LevelRushData((LevelRush.LevelRushType)(i + 1));
            }
        }
        
        Achievements.SyncAchievements();

        MainMenu m = MainMenu.Instance();
        if (m != null)
        {
            m._resourcesDisplay.OnDataLoaded();
        }
        // The flag is set and the callback runs only after all repairs, achievement sync and main
        // menu refresh are done.
        m_initializedSaveData = true;
        if (callback != null)
        {
            callback();
        }
    }

    public static void LoadGame(Action callback)
    {
        string savedGameFileName = GetPlayerSaveDataPath();
        string savedGameFilePathNoEncryption = GetPlayerSaveDataPath().Replace(PLAYERSAVEDATA_KEY, PLAYERSAVEDATA_KEY.Replace(".dat", "_NoEncryption.dat"));
        // Loads when the encrypted file exists, or when the plaintext copy exists and the
        // power-user flag allows it. Otherwise it goes straight to a fresh state.
        if ((FileManagement.FileExists(savedGameFileName, true, false) || (FileManagement.FileExists(savedGameFilePathNoEncryption, true, false) && powerPrefs.DMG_useNonEncryptedSave)))
        {
            ReadPlayerSaveData(new Action<string>((string result) =>
            {
                DeserializePlayerSaveData(result, callback);
            }));
        }
        else
        {
            OnReadPlayerSaveDataComplete(null, callback);
        }
    }

    public static void SaveLevelStats()
    {
        if (GS.savingAllowed == false)
        {
            return;
        }
        // Only the level stats snapshot is refreshed. Other sections of saveData keep whatever the
        // last SaveGame wrote, and only the encrypted file is written, even when
        // DMG_saveUnencrypted is set.
        saveData.levelStats = new SerializableDictionary<string, LevelStats>(levelStats);

        string data = JsonConvert.SerializeObject(saveData, Formatting.Indented);
        FileManagement.SetStringWithEncryption(GetPlayerSaveDataPath(), data);
    }

    public static void SaveGame()
    {
        // When GS.savingAllowed is false, nothing is written, including saves triggered by
        // SetHubVariable and ModifyRelationshipXP.
        if (GS.savingAllowed == false)
        {
            return;
        }
        // Every persisted dictionary is copied into a new serializable container before
        // serialization, so saveData matches memory at this moment.
        saveData.campaignStats = new SerializableDictionary<string, CampaignStats>(campaignStats);
        saveData.levelStats = new SerializableDictionary<string, LevelStats>(levelStats);
        saveData.missionStats = new SerializableDictionary<string, MissionStats>(missionStats);
        saveData.cardShowcase = new SerializableDictionary<string, bool>(cardShowcase);
        saveData.hubVariables = new SerializableDictionary<string, int>(hubVariables);
        saveData.relationships = new SerializableDictionary<string, RelationshipStats>(relationships);
        saveData.freshFile = false;

        // Saving checking...
        string data = JsonConvert.SerializeObject(saveData, Formatting.Indented);

        // Optional plaintext save
        if (powerPrefs.DMG_saveUnencrypted)
        {
            FileManagement.SetString(GetPlayerSaveDataPath().Replace(PLAYERSAVEDATA_KEY, PLAYERSAVEDATA_KEY.Replace(".dat", "_NoEncryption.dat")), data);
        }
        // The encrypted file is always written. The plaintext copy beside it is extra, used by the
        // DMG_ power-user flags.
        FileManagement.SetStringWithEncryption(GetPlayerSaveDataPath(), data);
    }

    // Delete Save File
    public static void DeleteSaveGameData(bool keepLevelRushData = true)
    {
        // Keeps a reference to the current level rush array before the reset below replaces
        // saveData.
        LevelRushData[] holdLevelRushData = new LevelRushData[5];
        if (saveData != null)
        {
            holdLevelRushData = saveData.levelRushes;
        }

        string savedGameFileName = GetPlayerSaveDataPath();

        if (FileManagement.FileExists(savedGameFileName))
        {
            FileManagement.DeleteFile(savedGameFileName);
        }
        GhostUtils.DeletePersonalGhosts();
        // Passing null rebuilds the fresh state, including five default level rush slots, without
        // a callback.
        OnReadPlayerSaveDataComplete(null, null);

        if (keepLevelRushData)
        {
            // Copies the held rush entries back over the defaults slot by slot, so level rush
            // progress survives the wipe.
            for (int i = 0; i < holdLevelRushData.Length; i++)
            {
                saveData.levelRushes[i] = holdLevelRushData[i];
            }
        }
        // Writes the fresh state right away, so the deleted file is replaced by a new one when
        // saving is allowed.
        SaveGame();
    }

    public static void DeleteSaveAndLevelRushData()
    {
        DeleteSaveGameData(false);
        return;
    }

    //===================
    // Save Prefs Functions
    //===================
    const string PLAYERSAVEPREFS_KEY = "prefs.dat";
    /// <summary>
    /// Uses the same SteamID folder scheme and silent fallback as the save data path.
    /// </summary>
    static string GetPlayerSavePrefsPath()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                SteamUser.BLoggedOn();
                var playerSteamID = SteamUser.GetSteamID();
                return playerSteamID.m_SteamID.ToString() + "/" + PLAYERSAVEPREFS_KEY;
            }
        }
        catch
        {

        }
        return PLAYERSAVEPREFS_KEY;
    }
    static void ReadPlayerSavePrefs(Action<string> callback)
    {
        string path = GetPlayerSavePrefsPath();
        // Prefs are stored as plain JSON, with no encrypted variant.
        callback(FileManagement.GetString(path));
    }
    static void DeserializePlayerSavePrefs(string result, Action callback)
    {
        // Attempt to read the string
        PlayerSavePrefs data = new PlayerSavePrefs();
        try
        {
            data = JsonConvert.DeserializeObject<PlayerSavePrefs>(result);
        }
        // This error is only thrown if we failed the read properly
        catch
        {
            Debug.Log("Oops-- File read failed. Not using this data file");
            // A parse failure, or a deserializer result of null, leads to default prefs in the
            // completion step.
            data = null;
        }

        OnReadPlayerSavePrefsComplete(data, callback);
    }

    static void OnReadPlayerSavePrefsComplete(PlayerSavePrefs data, Action callback)
    {
        if (data == null)
        {
            data = new PlayerSavePrefs();
        }

        prefs = data;

        // The loaded or default prefs take effect on screen and quality settings before the
        // callback runs.
        ApplyPrefs();

        m_initializedPrefs = true;
        if (callback != null)
        {
            callback();
        }
    }

    public static void LoadPrefs(Action callback)
    {
        string savedGameFileName = GetPlayerSavePrefsPath();

        if (FileManagement.FileExists(savedGameFileName))
        {
            ReadPlayerSavePrefs(new Action<string>((string result) =>
            {
                DeserializePlayerSavePrefs(result, callback);
            }));
        }
        else
        {
            OnReadPlayerSavePrefsComplete(null, callback);
        }
    }
    public static void ApplyPrefs()
    {
        // VSync is super easy
        if (prefs.vSync)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }

        // AA in MainCamera & in gamePostFX
        // MainCamera has a custom script to handle AA settings
        AntialiasingHelper cameraAA = UnityEngine.Object.FindObjectOfType<AntialiasingHelper>();
        if (cameraAA)
        {
            cameraAA.Refresh();
        }

        // Forced on every time prefs are applied, after the camera's antialiasing helper has
        // already been refreshed.
        prefs.mainCameraAA = true;
        // A zero width or height means the resolution was never chosen. The current display mode,
        // resolution and refresh rate are then captured as defaults and written to disk.
        if (prefs.resHeight == 0 || prefs.resWidth == 0)
        {
            // SET DEFAULT VALUES
            prefs.fullscreen = ScreenModeToInt(Screen.fullScreenMode);
            prefs.resWidth = Screen.currentResolution.width;
            prefs.resHeight = Screen.currentResolution.height;
            prefs.frameRateCap = Screen.currentResolution.refreshRate;
            SavePrefs();
        }
        
        // Shadow settings need the render pipeline assets from the game data, so they are skipped
        // when game data is not available yet.
        if (Singleton<Game>.Instance.GetGameData() != null)
        {
            ApplyShadowPrefs();
        }

        Screen.SetResolution(prefs.resWidth, prefs.resHeight, IntToScreenMode(prefs.fullscreen));
        Application.targetFrameRate = prefs.frameRateCap;

        // Only on HubLevel
        if (MainMenu.Instance() != null)
        {
            MainMenu.Instance()._screenOptions.ApplyCRTEffect(prefs.crt);
        }
    }

    public static void ApplyShadowPrefs()
    {
        // 0 selects low, 1 selects medium, and any other value, such as 2 or 7, selects high.
        if (prefs.shadowQuality == 0)
        {
            QualitySettings.renderPipeline = Singleton<Game>.Instance.GetGameData().lowShadow_PC;
        }
        else if (prefs.shadowQuality == 1)
        {
            QualitySettings.renderPipeline = Singleton<Game>.Instance.GetGameData().medShadow_PC;
        }
        else
        {
            QualitySettings.renderPipeline = Singleton<Game>.Instance.GetGameData().highShadow_PC;
        }
    }
    public static int ScreenModeToInt(FullScreenMode mode)
    {
        // Paired with IntToScreenMode: 0 exclusive, 1 borderless window, 2 windowed. Any other
        // mode, such as MaximizedWindow, stores as 0.
        if (mode == FullScreenMode.ExclusiveFullScreen)
        {
            return 0;
        }
        if (mode == FullScreenMode.FullScreenWindow)
        {
            return 1;
        }
        if (mode == FullScreenMode.Windowed)
        {
            return 2;
        }
        return 0;
    }

    public static FullScreenMode IntToScreenMode(int mode)
    {
        if (mode == 0)
        {
            return FullScreenMode.ExclusiveFullScreen;
        }
        if (mode == 1)
        {
            return FullScreenMode.FullScreenWindow;
        }
        if (mode == 2)
        {
            return FullScreenMode.Windowed;
        }
        // Out-of-range values such as 3 or -1 fall back to exclusive full screen.
        return FullScreenMode.ExclusiveFullScreen;
    }

    public static void SavePrefs()
    {
        string data = JsonConvert.SerializeObject(prefs, Formatting.Indented);
        FileManagement.SetString(GetPlayerSavePrefsPath(), data);
    }

    // Delete Prefs File
    public static void DeletePrefs()
    {
        string savedGameFileName = GetPlayerSavePrefsPath();

        if (FileManagement.FileExists(savedGameFileName))
        {
            FileManagement.DeleteFile(savedGameFileName);
        }

        // Resets to default prefs and applies them at once, the same path as a missing file.
        OnReadPlayerSavePrefsComplete(null, null);
    }

    // These functions are used to iterate over all the hub variable actions in the game.
    public static void EditorUpdateHubVariables()
    {
    }

    /// <summary>
    /// Registers every action in the content's playlist, then every action at each location, under
    /// its ID.
    /// </summary>
    static void EditorDumpHubVariables(HubContentData data)
    {
        if (data != null)
        {
            for (int i = 0; i < data.actionPlaylist.actionPlaylist.Length; i++)
            {
                EditorDumpHubVariableAction(data.actionPlaylist.actionPlaylist[i], data);
            }
            for (int i = 0; i < data.locationData.Length; i++)
            {
                for (int j = 0; j < data.locationData[i].locationActions.Length; j++)
                {
                    EditorDumpHubVariableAction(data.locationData[i].locationActions[j], data);
                }
            }
        }
    }

    static void EditorDumpHubVariableAction(HubAction action, HubContentData data)
    {
        // The first registration of an ID wins. Later duplicates only log a warning and are not
        // stored.
        if (editorHubVariables.ContainsKey(action.ID))
        {
            Debug.LogWarning("Duplicate Action ID found: " + action.ID);
            return;
        }
        editorHubVariables.Add(action.ID, data);
    }

    #endregion
    #region Collectible Functions
    public static void OnCollectibleCollect(LevelData ld)
    {
        // Collecting again re-arms the existing report rather than replacing it.
        if (collectibleStats.ContainsKey(ld))
        {
            collectibleStats[ld].queuedReportOnStaging = true;
        }
        else
        {
            collectibleStats.Add(ld, new CollectibleReport(ld));
        }
    }

    public static bool OnCollectibleTryReport(LevelData ld, CollectibleReportType type)
    {
        // Levels never collected report false.
        if (collectibleStats.ContainsKey(ld))
        {
            bool hasBeenSeenByPlayer = collectibleStats[ld].OnCollectibleReported(type);
            Debug.Log("Try report: " + hasBeenSeenByPlayer);
            return hasBeenSeenByPlayer;
        }
        return false;
    }

    public enum CollectibleReportType
    {
        Staging,
    }
    #endregion

    #region PowerUser Prefs
    const string POWERPREFS_KEY = "powerprefs.txt";
    static string GetPowerPrefsPath()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                SteamUser.BLoggedOn();
                var playerSteamID = SteamUser.GetSteamID();
                // Follows the same SteamID folder scheme as the other two file paths.
                return playerSteamID.m_SteamID.ToString() + "/" + POWERPREFS_KEY;
            }
        }
        catch
        {

        }
        return POWERPREFS_KEY;
    }
    static void ReadPowerPrefs(Action<string> callback)
    {
        string path = GetPowerPrefsPath();
        callback(FileManagement.GetString(path));
    }
    static void DeserializePowerPrefs(string result, Action callback)
    {
        // Attempt to read the string
        PowerUserPrefs data = new PowerUserPrefs();
        try
        {
            data = JsonConvert.DeserializeObject<PowerUserPrefs>(result);
        }
        // Gotta make one!
        catch
        {
            // A failed parse leads to defaults, which the completion step also writes back to
            // disk.
            Debug.Log("Oops-- File read failed. Not using this data file");
            data = null;
        }

        OnReadPowerPrefsComplete(data, callback);
    }

    static void OnReadPowerPrefsComplete(PowerUserPrefs data, Action callback)
    {
        // Unlike prefs, missing or unreadable power prefs are recreated on disk with defaults, so
        // the file exists after the first load.
        if (data == null)
        {
            data = new PowerUserPrefs();
            string newData = JsonConvert.SerializeObject(data, Formatting.Indented);
            FileManagement.SetString(GetPowerPrefsPath(), newData);
        }

        powerPrefs = data;

        if (callback != null)
        {
            callback();
        }
    }

    public static void LoadPowerPrefs(Action callback)
    {
        string powerPrefsPath = GetPowerPrefsPath();

        if (FileManagement.FileExists(powerPrefsPath))
        {
            ReadPowerPrefs(new Action<string>((string result) =>
            {
                DeserializePowerPrefs(result, callback);
            }));
        }
        else
        {
            OnReadPowerPrefsComplete(null, callback);
        }
    }
    #endregion
}
