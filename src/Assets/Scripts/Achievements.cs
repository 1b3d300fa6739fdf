/*
 * Mirrors save-game progress into platform achievements and stats through the SteamAchievements
 * wrapper. Initialize fills a local dictionary with every ID from achievementIDs set to false, and
 * SetAchievement checks that dictionary before it forwards an unlock. Each Sync method reads flags
 * or counts from GameDataManager.saveData or the Game singleton's data, unlocks the achievements
 * whose condition holds, and returns whether it forwarded any unlock. Each Increment method pushes
 * a counter as a stat and then runs the matching Sync. With storeStats true a method stores its
 * own results; SyncAchievements runs every check with storeStats false and stores once at the end.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Achievements
{
    // STATICS ============================================
    private static bool initialized = false;

    /// <summary>
    /// These IDs are the keys sent to SteamAchievements and used in achievementProgress. C# runs
    /// static field initializers in textual order, so they must stay above achievementIDs. If the
    /// list were declared first, it would be built from fields that are still null, and Initialize
    /// would then fail when it adds a null key.
    /// </summary>
    private static string A_MISSION_1_ID = "MISSIONCOMPLETE_1";
    private static string A_MISSION_2_ID = "MISSIONCOMPLETE_2";
    private static string A_MISSION_3_ID = "MISSIONCOMPLETE_3";
    private static string A_MISSION_4_ID = "MISSIONCOMPLETE_4";
    private static string A_MISSION_5_ID = "MISSIONCOMPLETE_5";
    private static string A_MISSION_6_ID = "MISSIONCOMPLETE_6";
    private static string A_MISSION_7_ID = "MISSIONCOMPLETE_7";
    private static string A_MISSION_8_ID = "MISSIONCOMPLETE_8";
    private static string A_MISSION_9_ID = "MISSIONCOMPLETE_9";
    private static string A_MISSION_10_ID = "MISSIONCOMPLETE_10";
    private static string A_MISSION_11_ID = "MISSIONCOMPLETE_11";
    private static string A_MISSION_12_ID = "MISSIONCOMPLETE_12";
    /// <summary>
    /// Unlocked by SyncMissionCompleteAchievements from the saved beatGame flag, separately from
    /// the twelve mission IDs.
    /// </summary>
    private static string A_GAME_BEATEN_ID = "BEATGAME";
    private static string A_GOOD_ENDING_ID = "GOODENDING";
    private static string A_OFF_MAP_STOMP_ID = "STOMP";
    private static string A_VENDING_MACHINE_ID = "VENDOR";
    private static string A_ALL_MEMORIES_ID = "ALLMEMORIES";
    /// <summary>
    /// Granted by Sync100PercentAchievement once the global completion percentage reaches 100.
    /// </summary>
    private static string A_100_PERCENT_ID = "100_PERCENT";
    private static string A_FIRST_RED_MEM = "RED_MEMORY";
    private static string A_COMPLETE_RED_REL = "RED_RELATIONSHIP";
    private static string A_COMPLETE_ALL_RED_LEVELS = "RED_SIDEQUEST";
    private static string A_FIRST_YELLOW_MEM = "YELLOW_MEMORY";
    private static string A_COMPLETE_YELLOW_REL = "YELLOW_RELATIONSHIP";
    private static string A_COMPLETE_ALL_YELLOW_LEVELS = "YELLOW_SIDEQUEST";
    private static string A_FIRST_VIOLET_MEM = "VIOLET_MEMORY";
    private static string A_COMPLETE_VIOLET_REL = "VIOLET_RELATIONSHIP";
    private static string A_COMPLETE_ALL_VIOLET_LEVELS = "VIOLET_SIDEQUEST";
    private static string A_COMPLETE_MIKEY_REL = "MIKEY_RELATIONSHIP";
    private static string A_COMPLETE_RAZ_REL = "RAZ_RELATIONSHIP";
    private static string A_COIN = "COIN";
    private static string A_COMPLETE_GREEN_REL = "GREEN_RELATIONSHIP";
    /// <summary>
    /// The first and all ace achievements are driven by element 4 of GetMedalData() in
    /// SyncAceMedalAchievements. This one has no ID assigned to half.
    /// </summary>
    private static string A_FIRST_ACE_MEDAL_ID = "ACE_FIRST";
    private static string A_HALF_ACE_MEDAL_ID = "ACE_HALF";
    private static string A_ALL_ACE_MEDALS_ID = "ACE_ALL";
    private static string A_FIRST_HIGH_PERFORMER_ID = "HEAVENLYDELIGHT_FIRST";
    private static string A_ALL_HIGH_PERFORMERS_ID = "HEAVENLYDELIGHT_ALL";
    private static string A_TRIPWIRE_ID = "TRIPWIRE";
    private static string A_FISTS_ID = "FIST";
    private static string A_AMMO_DEATH_ID = "FIST_DEATH";
    /// <summary>
    /// The three plain boss IDs are reached by index 0, 1 and 2 in SyncBossKill. The two early IDs
    /// are reached through SyncEarlyGreenAchievement.
    /// </summary>
    private static string A_BOSS_CLOCKTOWER_ID = "BOSS_CLOCKTOWER";
    private static string A_BOSS_CLOCKTOWER_EARLY_ID = "BOSS_CLOCKTOWER_EARLY";
    private static string A_BOSS_TEMPLE_ID = "BOSS_TEMPLE";
    private static string A_BOSS_TEMPLE_EARLYID = "BOSS_TEMPLE_EARLY";
    private static string A_BOSS_HANDOFGOD_ID = "BOSS_HANDOFGOD";
    private static string A_BOOKOFLIFE_ID = "BOOKOFLIFE";
    private static string A_BOOKOFDEATH_ID = "BOOKOFDEATH";
    private static string A_FIRST_GIFT_ID = "GIFT_GIVE_FIRST";
    private static string A_HALF_COLLECTIBLE_ID = "GIFT_COLLECT_HALF";
    private static string A_ALL_COLLECTIBLES_ID = "GIFT_COLLECT_ALL";
    private static string A_MIMIC_DEATH_ID = "MIMIC_DEATH";
    private static string A_MIMIC_DEATH_BOOKOFLIFE_ID = "MIMIC_BOOKOFLIFE";
    private static string A_PARRY_ID = "PARRY";
    /// <summary>
    /// Each rush colour has a heaven and a hell variant. SyncLevelRushAchievements unlocks a
    /// variant when that variant's recorded best time is positive.
    /// </summary>
    private static string A_LEVEL_RUSH_WHITE_HEAVEN = "LEVELRUSH_WHITE_HEAVEN";
    private static string A_LEVEL_RUSH_WHITE_HELL = "LEVELRUSH_WHITE_HELL";
    private static string A_LEVEL_RUSH_RED_HEAVEN = "LEVELRUSH_RED_HEAVEN";
    private static string A_LEVEL_RUSH_RED_HELL = "LEVELRUSH_RED_HELL";
    private static string A_LEVEL_RUSH_VIOLET_HEAVEN = "LEVELRUSH_VIOLET_HEAVEN";
    private static string A_LEVEL_RUSH_VIOLET_HELL = "LEVELRUSH_VIOLET_HELL";
    private static string A_LEVEL_RUSH_YELLOW_HEAVEN = "LEVELRUSH_YELLOW_HEAVEN";
    private static string A_LEVEL_RUSH_YELLOW_HELL = "LEVELRUSH_YELLOW_HELL";
    private static string A_LEVEL_RUSH_MIKEY_HEAVEN = "LEVELRUSH_MIKEY_HEAVEN";
    private static string A_LEVEL_RUSH_MIKEY_HELL = "LEVELRUSH_MIKEY_HELL";
    private static string A_IDIOT_ISLAND_ID = "IDIOTISLAND";

    // STATS:
    private static string S_VENDING_MACHINE_USES_ID = "VENDING_MACHINE_USES";
    /// <summary>
    /// Stat IDs go to SetStat, not SetAchievement. They are not part of achievementIDs and have no
    /// entry in achievementProgress.
    /// </summary>
    private static string S_COLLECTIBLES_ID = "COLLECTIBLES";
    private static string S_MEMORIES_ID = "MEMORIES";
    private static string S_SIDEQUESTS_ID = "SIDEQUESTS";
    private static string S_ACE_MEDALS_ID = "ACE_MEDALS";
    private static string S_HIGH_PERFORMER_COUNT_ID = "HIGH_PERFORMER_COUNT";


    // STATICS ============================================

    public static List<string> achievementIDs = new List<string>()
    {
        A_MISSION_1_ID,
        A_MISSION_2_ID,
        A_MISSION_3_ID,
        A_MISSION_4_ID,
        A_MISSION_5_ID,
        A_MISSION_6_ID,
        A_MISSION_7_ID,
        A_MISSION_8_ID,
        A_MISSION_9_ID,
        A_MISSION_10_ID,
        A_MISSION_11_ID,
        A_MISSION_12_ID,
        A_GAME_BEATEN_ID,
        A_GOOD_ENDING_ID,
        A_OFF_MAP_STOMP_ID,
        A_VENDING_MACHINE_ID,
        A_ALL_MEMORIES_ID,
        A_100_PERCENT_ID,
        A_FIRST_RED_MEM,
        A_COMPLETE_RED_REL,
        A_COMPLETE_ALL_RED_LEVELS,
        A_FIRST_YELLOW_MEM,
        A_COMPLETE_YELLOW_REL,
        A_COMPLETE_ALL_YELLOW_LEVELS,
        A_FIRST_VIOLET_MEM,
        A_COMPLETE_VIOLET_REL,
        A_COMPLETE_ALL_VIOLET_LEVELS,
        A_COMPLETE_MIKEY_REL,
        A_COMPLETE_RAZ_REL,
        A_COIN,
        A_COMPLETE_GREEN_REL,
        A_FIRST_ACE_MEDAL_ID,
        A_HALF_ACE_MEDAL_ID,
        A_ALL_ACE_MEDALS_ID,
        A_FIRST_HIGH_PERFORMER_ID,
        A_ALL_HIGH_PERFORMERS_ID,
        A_TRIPWIRE_ID,
        A_FISTS_ID,
        A_AMMO_DEATH_ID,
        A_BOSS_CLOCKTOWER_ID,
        A_BOSS_CLOCKTOWER_EARLY_ID,
        A_BOSS_TEMPLE_ID,
        A_BOSS_TEMPLE_EARLYID,
        A_BOSS_HANDOFGOD_ID,
        A_BOOKOFLIFE_ID,
        A_BOOKOFDEATH_ID,
        A_FIRST_GIFT_ID,
        A_HALF_COLLECTIBLE_ID,
        A_ALL_COLLECTIBLES_ID,
        A_MIMIC_DEATH_ID,
        A_MIMIC_DEATH_BOOKOFLIFE_ID,
        A_PARRY_ID,
        A_LEVEL_RUSH_WHITE_HEAVEN,
        A_LEVEL_RUSH_WHITE_HELL,
        A_LEVEL_RUSH_RED_HEAVEN,
        A_LEVEL_RUSH_RED_HELL,
        A_LEVEL_RUSH_VIOLET_HEAVEN,
        A_LEVEL_RUSH_VIOLET_HELL,
        A_LEVEL_RUSH_YELLOW_HEAVEN,
        A_LEVEL_RUSH_YELLOW_HELL,
        A_LEVEL_RUSH_MIKEY_HEAVEN,
        A_LEVEL_RUSH_MIKEY_HELL,
        A_IDIOT_ISLAND_ID,
    };

    /// <summary>
    /// Holds the local unlocked flag for each achievement ID and is filled only by Initialize.
    /// SetAchievement reads it but does not write it, so a flag turns true only through
    /// SetAchievementProgress. The indexer throws KeyNotFoundException for any ID that was never
    /// seeded, including every ID before Initialize has run.
    /// </summary>
    private static Dictionary<string, bool> achievementProgress = new Dictionary<string, bool>();
    public static void Initialize()
    {
        // The guard makes Initialize run once per session. Later calls, including the one inside
        // each SyncAchievements, keep flags that were changed through SetAchievementProgress
        // instead of resetting them to false.
        if (initialized)
            return;

        initialized = true;
        achievementProgress.Clear();
        for (int i = 0; i < achievementIDs.Count; i++)
        {
            // Duplicate IDs in the list would simply overwrite the same key, so the dictionary
            // ends with one false entry per distinct ID.
            achievementProgress[achievementIDs[i]] = false;
        }
    }

    public static bool GetAchievementProgress(string ID)
    {
        // Reads the dictionary directly, so an unknown ID or a call before Initialize throws
        // rather than returning false.
        return achievementProgress[ID];
    }

    public static void SetAchievementProgress(string ID, bool val)
    {
        // Adds the key if it is missing, so this can record an ID that is not in achievementIDs.
        achievementProgress[ID] = val;
    }

    public static void IncrementVendingMachineUses(bool storeStats = true, bool force = false)
    {
        // When force is false, the early return skips all work once the local flag is already
        // true. SynAchievementsInternal passes force true so the stat is always pushed during a
        // full sync.
        if (!force && achievementProgress[A_VENDING_MACHINE_ID] == true)
            return;

        // Sends the saved vendingMachineUses count as the stat value. This method does not change
        // the count itself.
        SetStat(S_VENDING_MACHINE_USES_ID, GameDataManager.saveData.playerAchievementData.vendingMachineUses);
        // The same threshold test as SyncVendingMachineAchievement. For example, with a
        // requirement of 5, a saved count of 5 unlocks the achievement and a count of 4 does not.
        if (GameDataManager.saveData.playerAchievementData.vendingMachineUses >=
            GameDataManager.saveData.playerAchievementData.GetVendingMachineUseRequirement())
        {
            SetAchievement(A_VENDING_MACHINE_ID);
        }

        if (storeStats)
        {
            OnAchievementsSet();
        }
    }
    
    public static void IncrementCollectibles(bool storeStats, bool force = false)
    {
        // Same guard pattern as the vending method, keyed on the all-collectibles flag.
        if (!force && achievementProgress[A_ALL_COLLECTIBLES_ID] == true)
            return;

        int[] collectibleData = Singleton<Game>.Instance.GetGameData().GetCollectibleData();
        // Element 0 of GetCollectibleData() becomes the stat. SyncCollectibleAchievements then
        // compares element 0 with element 1 to decide the unlocks.
        SetStat(S_COLLECTIBLES_ID, collectibleData[0]);
        // Passes false so this call does not store by itself; the storeStats branch below stores
        // instead.
        SyncCollectibleAchievements(false);

        if (storeStats)
        {
            OnAchievementsSet();
        }
    }
    
    public static void IncrementMemories(bool storeStats, bool force = false)
    {
        if (!force && achievementProgress[A_ALL_MEMORIES_ID] == true)
            return;

        GameData gameData = Singleton<Game>.Instance.GetGameData();
        // Each entry is a hub-variable key. Element i is looked up for lore entry i in the loop
        // below.
        string[] memoryIds = new[]
        {
            "main.memory_1",
            "main.memory_2",
            "main.memory_3",
            "main.memory_4",
            "main.memory_5",
            "main.memory_6",
            "main.memory_7",
            "main.memory_8",
            "main.memory_9",
            "main.memory_10",
        };
            
        int memoriesEncountered = 0;
        // The loop bound comes from loreUnlockInfo.Count, but the key comes from memoryIds, so
        // this count can differ from the one SyncMemoriesAchievements computes from
        // LORE_ACTION_ID.
        for (int i = 0; i < gameData.loreUnlockInfo.Count; i++)
        {
            // A hub variable counts as encountered when its value is anything other than 0,
            // whether positive or negative.
            if (GameDataManager.GetHubVariable(memoryIds[i]) != 0)
            {
                memoriesEncountered++;
            }
        }

        SetStat(S_MEMORIES_ID, memoriesEncountered);
        SyncMemoriesAchievements(false);

        if (storeStats)
        {
            OnAchievementsSet();
        }
    }
    
    public static void IncrementAceMedals(bool storeStats = true, bool force = false)
    {
        if (!force && achievementProgress[A_ALL_ACE_MEDALS_ID] == true)
            return;

        int[] medalData = Singleton<Game>.Instance.GetGameData().GetMedalData();
        // Sends element 4 of GetMedalData() as the ace medal stat, the same element
        // SyncAceMedalAchievements tests.
        SetStat(S_ACE_MEDALS_ID, medalData[4]);
        SyncAceMedalAchievements(false);

        if (storeStats)
        {
            OnAchievementsSet();
        }
    }
    
    public static void IncrementHighPerformerCount(bool storeStats, bool force = false)
    {
        if (!force && achievementProgress[A_ALL_HIGH_PERFORMERS_ID] == true)
            return;

        // This count is read once and sent as the stat. SyncHighPerformerAchievements reads it
        // again for its own thresholds.
        int highPerformerCount = GameDataManager.GetNumberOfHighPerformerRewardsObtained();
        SetStat(S_HIGH_PERFORMER_COUNT_ID, highPerformerCount);
        SyncHighPerformerAchievements(false);

        if (storeStats)
        {
            OnAchievementsSet();
        }
    }
    
    public static void SyncAchievements()
    {
        // Both local and platform initialization run before any checks. The local call is guarded,
        // so repeated syncs do not clear flags set through SetAchievementProgress.
        Initialize();
        SteamAchievements.Initialize();
        // Does every check without storing in between, then issues one StoreStats call at the end.
        SynAchievementsInternal();
    }

    private static void SynAchievementsInternal()
    {
        // Each line is written as call || completedAny so the Sync call is always evaluated. If
        // the operands were swapped, short-circuiting would skip every later check once one had
        // returned true.
        bool completedAny = false;
        completedAny = SyncMissionCompleteAchievements(false) || completedAny;
        completedAny = SyncTripwireAchievement(false)         || completedAny;
        completedAny = SyncOffMapStompAchievement(false)      || completedAny;
        completedAny = SyncFistsAchievement(false)            || completedAny;
        completedAny = SyncAmmoDeathAchievement(false)        || completedAny;
        
        // The argument true checks the clock tower early kill and false checks the temple early
        // kill.
        completedAny = SyncEarlyGreenAchievement(true, false) || completedAny;
        completedAny = SyncEarlyGreenAchievement(false, false) || completedAny;

        completedAny = SyncBonusEndingAchievement(false)      || completedAny;
        completedAny = Sync100PercentAchievement(false)       || completedAny;
        completedAny = SyncHighPerformerAchievements(false)   || completedAny;
        completedAny = SyncLevelRushAchievements(false)       || completedAny;

        completedAny = SyncBookOfLifeMimicAchievement(false)  || completedAny;
        completedAny = SyncMimicAchievement(false)            || completedAny;

        completedAny = SyncParryAchievement(false)            || completedAny;

        completedAny = SyncFirstGift(false)                   || completedAny;
        completedAny = SyncGetCoinAchievement(false)          || completedAny;
        completedAny = SyncIdiotIsland(false)                 || completedAny;
        
        completedAny = SyncWriteGreenInBookOfLife(false)      || completedAny;
        completedAny = SyncWriteGreenInBookOfDeath(false)     || completedAny;
        
        // Indices 0, 1 and 2 select the clock tower, temple and hand-of-god boss achievements in
        // SyncBossKill.
        completedAny = SyncBossKill(0, false)                 || completedAny;
        completedAny = SyncBossKill(1, false)                 || completedAny;
        completedAny = SyncBossKill(2, false)                 || completedAny;

        // Actors are looked up by ID. SyncCompletedRelationship matches on ID, while
        // SyncCharacterQuests and SyncCharacterFirstMemory match on displayName.
        ActorData redActor = Singleton<Game>.Instance.GetDialogueData().GetActor("RED");
        ActorData yellowActor = Singleton<Game>.Instance.GetDialogueData().GetActor("YELLOW");
        ActorData violetActor = Singleton<Game>.Instance.GetDialogueData().GetActor("VIOLET");
        ActorData mikeyActor = Singleton<Game>.Instance.GetDialogueData().GetActor("MIKEY");
        ActorData razActor = Singleton<Game>.Instance.GetDialogueData().GetActor("RAZ");
        ActorData greenActor = Singleton<Game>.Instance.GetDialogueData().GetActor("GREEN");


        // Only the red, yellow and violet actors are passed here, the three that the quest and
        // first-memory tables cover.
        completedAny = SyncCharacterQuests(false, redActor) || completedAny;
        completedAny = SyncCharacterQuests(false, yellowActor) || completedAny;
        completedAny = SyncCharacterQuests(false, violetActor) || completedAny;

        completedAny = SyncCharacterFirstMemory(false, redActor) || completedAny;
        completedAny = SyncCharacterFirstMemory(false, yellowActor) || completedAny;
        completedAny = SyncCharacterFirstMemory(false, violetActor) || completedAny;

        completedAny = SyncCompletedRelationship(false, redActor) || completedAny;
        completedAny = SyncCompletedRelationship(false, yellowActor) || completedAny;
        completedAny = SyncCompletedRelationship(false, violetActor) || completedAny;
        completedAny = SyncCompletedRelationship(false, mikeyActor) || completedAny;
        completedAny = SyncCompletedRelationship(false, razActor) || completedAny;
        completedAny = SyncCompletedRelationship(false, greenActor) || completedAny;
        
        // force true makes every Increment method push its stat even when its completion
        // achievement is already flagged locally. storeStats false leaves storing to the single
        // call below.
        IncrementVendingMachineUses(false, true);
        IncrementCollectibles(false, true);
        IncrementMemories(false, true);
        IncrementAceMedals(false, true);
        IncrementHighPerformerCount(false, true);
        // Runs whatever completedAny ends up as, so a full sync always stores stats.
        OnAchievementsSet();
    }

    public static bool SyncMissionCompleteAchievements(bool storeStats)
    {
        bool completedAny = false;
        // notch is the index of the farthest completed story mission. Each mission k+1 unlocks
        // when notch is at least k. For example, notch 3 unlocks missions 1 to 4, and a negative
        // notch unlocks none.
        int notch = Singleton<Game>.Instance.GetGameData().GetFarthestCompletedStoryMission();
        if (notch >= 0)
        {
            // SetAchievement stays on the left of || so each lower mission is still forwarded when
            // a higher one is also due.
            completedAny = SetAchievement(A_MISSION_1_ID) || completedAny;
        }
        if (notch >= 1)
        {
            completedAny = SetAchievement(A_MISSION_2_ID) || completedAny;
        }
        if (notch >= 2)
        {
            completedAny = SetAchievement(A_MISSION_3_ID) || completedAny;
        }
        if (notch >= 3)
        {
            completedAny = SetAchievement(A_MISSION_4_ID) || completedAny;
        }
        if (notch >= 4)
        {
            completedAny = SetAchievement(A_MISSION_5_ID) || completedAny;
        }
        if (notch >= 5)
        {
            completedAny = SetAchievement(A_MISSION_6_ID) || completedAny;
        }
        if (notch >= 6)
        {
            completedAny = SetAchievement(A_MISSION_7_ID) || completedAny;
        }
        if (notch >= 7)
        {
            completedAny = SetAchievement(A_MISSION_8_ID) || completedAny;
        }
        if (notch >= 8)
        {
            completedAny = SetAchievement(A_MISSION_9_ID) || completedAny;
        }
        if (notch >= 9)
        {
            completedAny = SetAchievement(A_MISSION_10_ID) || completedAny;
        }
        if (notch >= 10)
        {
            completedAny = SetAchievement(A_MISSION_11_ID) || completedAny;
        }
        if (notch >= 11)
        {
            completedAny = SetAchievement(A_MISSION_12_ID) || completedAny;
        }
        // Beating the game is checked from its own saved flag, independent of notch.
        if (GameDataManager.saveData.playerAchievementData.beatGame)
        {
            completedAny = SetAchievement(A_GAME_BEATEN_ID) || completedAny;
        }

        // The bitwise & on two bools gives the same result as && here, since both operands are
        // plain values.
        if (completedAny & storeStats) { OnAchievementsSet(); }

        return completedAny;
    }

    public static bool SyncTripwireAchievement(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.tripwireKill)
        {
            completedAny = SetAchievement(A_TRIPWIRE_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncBossKill(int index, bool storeStats = true)
    {
        // Built on each call. The index passed in selects the entry, so valid indices are 0 to 2,
        // matching the bossKills slots that are read.
        string[] BOSS_ACHIEVEMENT_SETS =
        {
            A_BOSS_CLOCKTOWER_ID,
            A_BOSS_TEMPLE_ID,
            A_BOSS_HANDOFGOD_ID,
        };
        bool completedAny = false;

        // bossKills is indexed with the same index as the array above, so the saved kill flag and
        // the achievement must stay in the same order.
        if (GameDataManager.saveData.playerAchievementData.bossKills[index])
        {
            completedAny = SetAchievement(BOSS_ACHIEVEMENT_SETS[index]);
            if(completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static void WriteGreenBookOfLife()
    {
        // Records which book was written in last and saves right away, before the one-time
        // achievement flag is handled.
        GameDataManager.saveData._lastWroteInBookOfLife = true;
        GameDataManager.SaveGame();
   
        // The achievement flag is set and saved only the first time, so repeat writes cost one
        // save instead of two.
        if (GameDataManager.saveData.playerAchievementData.greenBookOfLife == false)
        {
            GameDataManager.saveData.playerAchievementData.greenBookOfLife = true;
            GameDataManager.SaveGame();
        }
        // storeStats true makes the sync store immediately when it forwards the unlock.
        SyncWriteGreenInBookOfLife(true);
    }

    public static void WriteGreenBookOfDeath()
    {
        // Same flow as WriteGreenBookOfLife, with the last-wrote flag cleared to mark the book of
        // death.
        GameDataManager.saveData._lastWroteInBookOfLife = false;
        GameDataManager.SaveGame();
   
        if (GameDataManager.saveData.playerAchievementData.greenBookOfDeath == false)
        {
            GameDataManager.saveData.playerAchievementData.greenBookOfDeath = true;
            GameDataManager.SaveGame();
        }
        SyncWriteGreenInBookOfDeath(true);
    }

    /// <summary>
    /// Also called from the full sync with storeStats false. A true saved flag is enough to unlock,
    /// however the flag got set.
    /// </summary>
    public static bool SyncWriteGreenInBookOfLife(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.greenBookOfLife)
        {
            completedAny = SetAchievement(A_BOOKOFLIFE_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncWriteGreenInBookOfDeath(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.greenBookOfDeath)
        {
            completedAny = SetAchievement(A_BOOKOFDEATH_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    /// <summary>
    /// Pattern for single-flag achievements: when the saved flag is true, forward the unlock, store
    /// only if something was forwarded and storeStats is true, and return whether an unlock was
    /// forwarded.
    /// </summary>
    public static bool SyncGetCoinAchievement(bool storeStats = true)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.gotcoin)
        {
            completedAny = SetAchievement(A_COIN);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    /// <summary>
    /// Default storeStats true makes a bare call store immediately, unlike the full sync, which
    /// passes false.
    /// </summary>
    public static bool SyncOffMapStompAchievement(bool storeStats = true)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.offMapStomp)
        {
            completedAny = SetAchievement(A_OFF_MAP_STOMP_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    /// <summary>
    /// The book-of-life mimic death and the plain mimic death are separate saved flags and separate
    /// achievements.
    /// </summary>
    public static bool SyncBookOfLifeMimicAchievement(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.bookOfLifeMimicDeath)
        {
            completedAny = SetAchievement(A_MIMIC_DEATH_BOOKOFLIFE_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncMimicAchievement(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.mimicDeath)
        {
            completedAny = SetAchievement(A_MIMIC_DEATH_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncFirstGift(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.firstGift)
        {
            completedAny = SetAchievement(A_FIRST_GIFT_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncParryAchievement(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.parry)
        {
            completedAny = SetAchievement(A_PARRY_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    /// <summary>
    /// Same threshold test as IncrementVendingMachineUses, without pushing the stat.
    /// </summary>
    public static bool SyncVendingMachineAchievement(bool storeStats)
    {
        bool completedAny = false;

        if (GameDataManager.saveData.playerAchievementData.vendingMachineUses >=
            GameDataManager.saveData.playerAchievementData.GetVendingMachineUseRequirement())
        {
            completedAny = SetAchievement(A_VENDING_MACHINE_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }
    
    /// <summary>
    /// Reads the saved fistsCard flag and forwards the FIST achievement.
    /// </summary>
    public static bool SyncFistsAchievement(bool storeStats = true)
    {
        bool completedAny = false;
        if (GameDataManager.saveData.playerAchievementData.fistsCard)
        {
            completedAny = SetAchievement(A_FISTS_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }
        
        return completedAny;
    }

    /// <summary>
    /// Reads the saved deathByNoAmmo flag and forwards the FIST_DEATH achievement.
    /// </summary>
    public static bool SyncAmmoDeathAchievement(bool storeStats = true)
    {
        bool completedAny = false;
        if (GameDataManager.saveData.playerAchievementData.deathByNoAmmo)
        {
            completedAny = SetAchievement(A_AMMO_DEATH_ID);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncEarlyGreenAchievement(bool clockTower, bool storeStats)
    {
        // Entry 0 is the clock tower early kill and entry 1 is the temple early kill. The choice
        // below uses clockTower to pick the entry and the matching saved flag.
        string[] A_EARLY_GREEN_IDS =
        {
            A_BOSS_CLOCKTOWER_EARLY_ID,
            A_BOSS_TEMPLE_EARLYID,
        };
        bool completedAny = true;
        if ((clockTower && GameDataManager.saveData.playerAchievementData.earlyGreenKillClockTower) ||
            (!clockTower && GameDataManager.saveData.playerAchievementData.earlyGreenKillTemple))
        {
            completedAny = SetAchievement(A_EARLY_GREEN_IDS[clockTower ? 0 : 1]);
            if (completedAny & storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    /// <summary>
    /// Reads the collectible counts fresh instead of taking them from IncrementCollectibles, so it
    /// can also be called on its own.
    /// </summary>
    public static bool SyncCollectibleAchievements(bool storeStats)
    {
        bool completedAny = false;
        int[] collectibleData = Singleton<Game>.Instance.GetGameData().GetCollectibleData();
        // The half achievement needs strictly more than half. With a total of 14, a count of 7
        // fails (7 > 7.0 is false) and a count of 8 passes. With a total of 7, a count of 4 passes
        // (4 > 3.5).
        if ((float)collectibleData[0] > ((float)collectibleData[1] / 2.0f))
        {
            completedAny = SetAchievement(A_HALF_COLLECTIBLE_ID);
        }
        // Equality unlocks the all-collectibles achievement. A total of 0 with a count of 0 also
        // counts as equal.
        if (collectibleData[0] == collectibleData[1])
        {
            completedAny = SetAchievement(A_ALL_COLLECTIBLES_ID) || completedAny;
        }

        if (completedAny && storeStats) { OnAchievementsSet(); }

        return completedAny;
    }

    public static bool SyncMemoriesAchievements(bool storeStats)
    {
        GameData gameData = Singleton<Game>.Instance.GetGameData();
        int memoriesEncountered = 0;
        for (int i = 0; i < gameData.loreUnlockInfo.Count; i++)
        {
            // Counts every lore entry whose LORE_ACTION_ID hub variable is non-zero.
            if (GameDataManager.GetHubVariable(gameData.loreUnlockInfo[i].LORE_ACTION_ID) != 0)
            {
                memoriesEncountered++;
            }
        }

        bool completedAny = false;
        // Needs every lore entry counted. An empty loreUnlockInfo gives 0 >= 0, which also
        // unlocks.
        if (memoriesEncountered >= gameData.loreUnlockInfo.Count)
        {
            completedAny = SetAchievement(A_ALL_MEMORIES_ID) || completedAny;
        }

        if (completedAny && storeStats) { OnAchievementsSet(); }

        return completedAny;
    }

    public static bool SyncCharacterQuests(bool storeStats, ActorData actor)
    {
        string[] QUEST_ACHIEVEMENTS =
        {
            A_COMPLETE_ALL_RED_LEVELS,
            A_COMPLETE_ALL_YELLOW_LEVELS,
            A_COMPLETE_ALL_VIOLET_LEVELS
        };
        // Completion is read from the actor's relationship data instead of a saved achievement
        // flag.
        bool completedAll = actor.relationshipData.CompletedAllSideQuests();
        int index = -1;
        // The actor is mapped to its table slot by display-name key: red 0, yellow 1, violet 2.
        if (actor.displayName == "Interface/ACTORNAME_NEONRED")
        {
            index = 0;
        }
        else if (actor.displayName == "Interface/ACTORNAME_NEONYELLOW")
        {
            index = 1;
        }
        else if (actor.displayName == "Interface/ACTORNAME_NEONVIOLET")
        {
            index = 2;
        }

        bool completedAny = false;
        if (completedAll)
        {
            completedAny = SetAchievement(QUEST_ACHIEVEMENTS[index]);
            if (completedAny && storeStats)
            {
                // The quest flag is recorded and saved only when this call forwarded the unlock
                // and storeStats is true. The full sync passes false, so it never writes this
                // flag.
                GameDataManager.saveData.playerAchievementData.quests[index] = true;
                GameDataManager.SaveGame();
                OnAchievementsSet();
            }
        }

        return completedAny;
    }

    public static bool SyncCharacterFirstMemory(bool storeStats, ActorData actor)
    {
        string[] MEMORY_ACHIEVEMENTS =
        {
            A_FIRST_RED_MEM,
            A_FIRST_YELLOW_MEM,
            A_FIRST_VIOLET_MEM,
        };

        int index = -1;
        // Same display-name mapping as SyncCharacterQuests. Any other actor returns false before
        // any rewards are read.
        if (actor.displayName == "Interface/ACTORNAME_NEONRED")
        {
            index = 0;
        }
        else if (actor.displayName == "Interface/ACTORNAME_NEONYELLOW")
        {
            index = 1;
        }
        else if (actor.displayName == "Interface/ACTORNAME_NEONVIOLET")
        {
            index = 2;
        }
        if (index == -1)
            return false;

        int totalMemoriesObtained = 0;
        for (int i = 0; i < actor.relationshipData.relationshipRewards.Count; i++)
        {
            // Reward i counts only if it is a memory and i is below the actor's relationship
            // level. For example, at level 3 only rewards 0, 1 and 2 are considered.
            if (actor.relationshipData.relationshipRewards[i].IsMemory() &&
                i < GameDataManager.GetRelationshipLevel(actor.ID))
                totalMemoriesObtained++;
        }

        bool completedAny = false;
        // One memory reward within reach is enough to unlock.
        if (totalMemoriesObtained > 0)
        {
            completedAny = SetAchievement(MEMORY_ACHIEVEMENTS[index]);
            if (completedAny && storeStats)
            {
                // As with quests, the saved firstMemory slot is written only when storeStats is
                // true and the unlock was forwarded.
                GameDataManager.saveData.playerAchievementData.firstMemory[index] = true;
                GameDataManager.SaveGame();
                OnAchievementsSet();
            }
        }

        return completedAny;
    }

    public static bool SyncCompletedRelationship(bool storeStats, ActorData actor)
    {
        string[] RELATIONSHIP_ACHIEVEMENTS =
        {
            A_COMPLETE_RED_REL,
            A_COMPLETE_YELLOW_REL,
            A_COMPLETE_VIOLET_REL,
            A_COMPLETE_MIKEY_REL,
            A_COMPLETE_RAZ_REL,
            A_COMPLETE_GREEN_REL,
        };

        int index = -1;
        // Unlike the other two actor methods, this one matches on actor.ID and covers six actors,
        // including mikey, raz and green.
        if (actor.ID == "RED")
        {
            index = 0;
        }
        else if (actor.ID == "YELLOW")
        {
            index = 1;
        }
        else if (actor.ID == "VIOLET")
        {
            index = 2;
        }
        else if (actor.ID == "MIKEY")
        {
            index = 3;
        }
        else if (actor.ID == "RAZ")
        {
            index = 4;
        }
        else if (actor.ID == "GREEN")
        {
            index = 5;
        }
        if (index == -1)
            return false;

        bool completedAny = false;
        // The relationship counts as maxed at the last index of relationshipXP. For example, an XP
        // table with 6 entries needs level 5 or higher.
        if (GameDataManager.GetRelationshipLevel(actor.ID) >= (actor.relationshipData.relationshipXP.Length-1))
        {
            completedAny = SetAchievement(RELATIONSHIP_ACHIEVEMENTS[index]);
            if (completedAny && storeStats)
            {
                // maxRelationship uses the same slot order as RELATIONSHIP_ACHIEVEMENTS, and the
                // slot is saved before stats are stored.
                GameDataManager.saveData.playerAchievementData.maxRelationship[index] = true;
                GameDataManager.SaveGame();
                OnAchievementsSet();
            }
        }
        return completedAny;
    }

    public static bool SyncIdiotIsland(bool storeStats)
    {
        bool completedAny = true;
        // Reads the saved idiotIsland flag and forwards the IDIOTISLAND achievement.
        if (GameDataManager.saveData.playerAchievementData.idiotIsland)
        {
            completedAny = SetAchievement(A_IDIOT_ISLAND_ID);
            if (completedAny && storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncBonusEndingAchievement(bool storeStats)
    {
        bool completedAny = true;
        // The good-ending achievement is driven by the saved bonusEndingConversation flag.
        if (GameDataManager.saveData.playerAchievementData.bonusEndingConversation)
        {
            completedAny = SetAchievement(A_GOOD_ENDING_ID);
            if (completedAny && storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool Sync100PercentAchievement(bool storeStats = true)
    {
        bool completedAny = false;
        // Uses the menu's global completion percentage, so anything at or above 100 qualifies.
        if (MenuScreenGlobalNeonScore.GetGlobalCompletionPercentage() >= 100f)
        {
            completedAny = SetAchievement(A_100_PERCENT_ID);
            if (completedAny && storeStats) { OnAchievementsSet(); }
        }

        return completedAny;
    }

    public static bool SyncSidequestAchievement(bool storeStats)
    {
        bool completedAny = true;
        if (Singleton<Game>.Instance.GetGameData().GetCompletionPercentage(-1, true) >= 100f && completedAny && storeStats)
            OnAchievementsSet();
        return completedAny;
    }

    public static bool SyncAceMedalAchievements(bool storeStats)
    {
        bool completedAny = false;
        int[] medalData = Singleton<Game>.Instance.GetGameData().GetMedalData();
        // Any non-zero value in element 4 of the medal data unlocks the first ace achievement.
        if (medalData[4] > 0)
        {
            completedAny = SetAchievement(A_FIRST_ACE_MEDAL_ID);
        }

        // The all-aces unlock compares element 4 with the level count returned by
        // GetNumLevels(true, false).
        if (medalData[4] >= Singleton<Game>.Instance.GetGameData().GetNumLevels(true, false))
        {
            completedAny = SetAchievement(A_ALL_ACE_MEDALS_ID) || completedAny;
        }

        if (completedAny & storeStats)
            OnAchievementsSet();
        return completedAny;
    }

    public static bool SyncHighPerformerAchievements(bool storeStats)
    {
        bool completedAny = false;

        int highPerforrmerCount = GameDataManager.GetNumberOfHighPerformerRewardsObtained();
        // One reward unlocks the first achievement. The all achievement needs at least 10.
        if (highPerforrmerCount > 0)
        {
            completedAny = SetAchievement(A_FIRST_HIGH_PERFORMER_ID);
        }

        if (highPerforrmerCount >= 10)
        {
            completedAny = SetAchievement(A_ALL_HIGH_PERFORMERS_ID) || completedAny;
        }

        if (completedAny & storeStats)
            OnAchievementsSet();

        return completedAny;
    }

    public static bool SyncLevelRushAchievements(bool storeStats)
    {
        bool completedAny = false;

        // RED
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush).bestTime_HeavenMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_RED_HEAVEN); }
        // From here on, each unlock is ORed with completedAny so an earlier success is kept.
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.RedRush).bestTime_HellMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_RED_HELL) || completedAny; }
        // WHITE
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.WhiteRush).bestTime_HeavenMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_WHITE_HEAVEN) || completedAny; }
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.WhiteRush).bestTime_HellMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_WHITE_HELL) || completedAny; }
        // VIOLET
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.VioletRush).bestTime_HeavenMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_VIOLET_HEAVEN) || completedAny; }
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.VioletRush).bestTime_HellMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_VIOLET_HELL) || completedAny; }
        // YELLOW
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.YellowRush).bestTime_HeavenMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_YELLOW_HEAVEN) || completedAny; }
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.YellowRush).bestTime_HellMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_YELLOW_HELL) || completedAny; }
        // MIKEY
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.MikeyRush).bestTime_HeavenMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_MIKEY_HEAVEN) || completedAny; }
        if (LevelRush.GetLevelRushDataByType(LevelRush.LevelRushType.MikeyRush).bestTime_HellMicroseconds > 0)
        { completedAny = SetAchievement(A_LEVEL_RUSH_MIKEY_HELL) || completedAny; }

        if (completedAny & storeStats)
            OnAchievementsSet();
        return completedAny;
    }

    /// <summary>
    /// Returns false only when the local flag is already true. Otherwise it forwards the unlock and
    /// returns true. It does not write achievementProgress, so the same ID can be forwarded again
    /// on later calls.
    /// </summary>
    private static bool SetAchievement(string achievementID)
    {
        if (achievementProgress[achievementID])
            return false;

        // Forwarding sets the achievement on the platform side only. StoreStats has to follow
        // through OnAchievementsSet before the change is stored.
        SteamAchievements.SetAchievement(achievementID);
        return true;
    }

    private static void SetStat(string statID, int statValue)
    {
        // Stats pass straight through with no local cache or comparison, so every call sends the
        // value.
        SteamAchievements.SetStat(statID, statValue);
    }

    private static void OnAchievementsSet()
    {
        // The single point where all forwarded unlocks and stat values are stored. Every
        // storeStats branch and the end of the full sync call it.
        SteamAchievements.StoreStats();
    }
}
