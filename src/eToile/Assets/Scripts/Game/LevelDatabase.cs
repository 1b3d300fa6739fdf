/*
 * Defines the LevelData asset describing one level: its kind, scenes, store entry, story
 * conversations, medal times, and prewarm counts for pooled particles and prefabs. Runtime
 * progress lives in a LevelStats instance held on the asset and hidden from the inspector. Getters
 * supply fallbacks: the preview image falls back to the location background, the environment name
 * to a placeholder string, and the dev time is raised to at least 1.5. Discard locks are resolved
 * per card by the first lock entry that lists it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "leveldata.asset", menuName = "Alice/Level Data")]
public class LevelData : ScriptableObject
{
    /// <summary>
    /// Explicit values group the kinds: plain levels start at 10, and the next three take 11, 12
    /// and 13; chase is 15 and hub is 20.
    /// </summary>
    public enum LevelType
    {
        None = 0,
        Level = 10,
        Level_Exploration,
        Level_Punishment,
        Level_Extraction,
        Level_Chase = 15,
        Hub = 20
    }

    public LevelRush.LevelRushType levelRushType;

    public LevelType type = LevelType.Level;
    public MinigamesData common;

    public string levelDisplayName;

    public string levelID;

    public SceneField levelScene;
    public SceneField environmentScene;
    public SceneField environmentSceneAlt;
    public LocationData environmentLocationData;
    public string levelDatabaseDirectory;
    public string ambience;
    public string music = "MUSIC_BEAUTIFULPEOPLE";

    public bool isSidequest;
    public bool preventsPlayerFromQuitting;

    public ActorData sidequestGiver;

    public bool isBossFight;

    [Range(1, 5)]
    public int difficultyRating;

    public Sprite previewImage;

    public int storePrice = 0;
    [TextArea]
    public string storeDescription;

    public int reward_loreMoney;

    public bool isFinalLevel;

    public bool hasCollectible;
    public bool useBookOfLifeLevelGoal;
    public ActorData collectibleGiftForCharacter;
    public EnvironmentPortal.EnvironmentPortalData collectiblePortalData;

    public DiscardLockData[] discardLockData;

    public int levelIntegerID;
    /// <summary>
    /// Starts as an empty array, so a new asset iterates zero entries instead of holding null.
    /// </summary>
    public ParticlePrewarmPair[] particlePrewarmCounts = new ParticlePrewarmPair[0];
    public PrefabPrewarmPair[] prefabPrewarmCounts = new PrefabPrewarmPair[0];

    public const string LEVEL_ENVIRONMENT_PREFIX = "District: ";

    [HideInInspector]
    public LevelStats stats = new LevelStats();

    public float timeSilver;
    public float timeGold;
    public float timeAce;
    public float timeDev;

    public float timeSilver_Switch;
    public float timeGold_Switch;
    public float timeAce_Switch;
    public float timeDev_Switch;

    [Header("Story")]
    public string conversationBeforeLevel;
    public string conversationAfterLevel;

    /// <summary>
    /// Scans discardLockData in order and returns the lock test of the first entry whose cards
    /// contain this card, so later entries listing the same card are never consulted. If no entry
    /// lists the card, it returns false.
    /// </summary>
    public bool GetIsDiscardLocked(PlayerCardData cardData)
    {
        for (int i = 0; i < discardLockData.Length; i++)
        {
            if (discardLockData[i].cards.Contains(cardData))
            {
                return discardLockData[i].TestConditionLocked();
            }
        }
        return false;
    }

    /// <summary>
    /// An assigned previewImage wins. Otherwise the location's background is used, and null is
    /// returned only when both are missing.
    /// </summary>
    public Sprite GetPreviewImage()
    {
        if (previewImage != null)
        {
            return previewImage;
        }

        if (environmentLocationData != null)
        {
            return environmentLocationData.background;
        }
        return null;
    }

    /// <summary>
    /// Builds a key string from levelID rather than returning levelDisplayName; for example,
    /// levelID "A1" gives "Interface/LEVELNAME_A1".
    /// </summary>
    public string GetLevelDisplayName()
    {
        return "Interface/LEVELNAME_" + levelID;
    }

    public string GetLevelEnvironmentDisplayName()
    {
        if (environmentLocationData != null)
        {
            return environmentLocationData.locationName;
        }

        return "TODO- Assign Location Data!";
    }

    public float GetTimeSilver()
    {
        return timeSilver;
    }

    public float GetTimeGold()
    {
        return timeGold;
    }

    public float GetTimeAce()
    {
        return timeAce;
    }

    public float GetTimeDev()
    {
        // Floors the dev time at 1.5: an unset 0 returns 1.5, while 2.0 is returned unchanged.
        return Mathf.Max(timeDev, 1.5f);
    }

    [Serializable]
    public struct ParticlePrewarmPair
    {
        public Exploder.ExploderPooledParticleType particle;
        public int count;
    }

    [Serializable]
    public struct PrefabPrewarmPair
    {
        public GameObject prefab;
        public int count;
    }
}
