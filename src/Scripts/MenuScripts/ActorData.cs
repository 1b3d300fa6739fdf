/*
 * Defines the Emotion values that portraits are keyed by, and the ActorData asset that bundles a
 * character's display, portrait, card, relationship, gift and effect settings. Its one behaviour,
 * GetSpriteForEmotion, picks the sprite for a requested emotion, falling back first to a NONE
 * entry and then to the base portrait.
 */
using System.Collections.Generic;
using UnityEngine;

// The expressions an actor's portrait can show in a dialogue scene.
public enum Emotion
{
    /// <summary>
    /// GetSpriteForEmotion uses an entry tagged NONE as the fallback expression when no entry
    /// matches the request.
    /// </summary>
    NONE,
    HAPPY,
    SAD,
    ANGRY,
    SURPRISED,
    THINKING
}

// A story character: names, colors, portraits and poses, and their relationship data.
public class ActorData : ScriptableObject
{
    public enum DefaultSide
    {
        Left,
        Right
    }

    [System.Serializable]
    public class EmotionPortrait
    {
        public Emotion emotion;
        public Sprite sprite;
        public Sprite flippedSprite;
    }

    [System.Serializable]
    public class GiftBoxColor
    {
        public Color boxMainColor = Color.white;
        public Color boxEmissionColor = Color.black;
        public Color ribbonMainColor = Color.white;
        public Color ribbonEmissionColor = Color.black;
    }

    public string ID;
    public string displayName;
    public string unidentifiedName;
    public string talkToKey;
    public string characterDescription;
    public Color displayNameColor = Color.white;
    public DefaultSide portraitSide = DefaultSide.Left;

    public Sprite portrait;
    public List<EmotionPortrait> emotionPortraits = new List<EmotionPortrait>();
    public Vector3 actorSpriteHeadPosition;
    public Vector3 emotionalPortraitCutInOffset;
    public MenuScreenDialogueCutInMask cutInMaskGraphics;
    public Sprite fullBodyIdlePose;

    public Sprite actorCardThumbnail;
    public Vector3 actorCardPortraitPosition;
    public float actorCardPortraitScale = 1f;
    public bool overrideCardBGColor;
    public Color actorCardBGColorOverride = Color.white;

    public Vector2 buttonPortraitPivot = new Vector2(0.5f, 0.5f);
    public float buttonPortraitScale = 1f;
    public Vector3 characterIntroPortraitPosition;
    public float characterIntroPortraitScale = 1f;

    public RelationshipData relationshipData;
    public int relationshipMax;
    public string relationshipConversationID = "";
    public Sprite relationshipPortrait;
    public Vector3 relationshipPortraitPosition;
    public float relationshipPortraitScale = 1f;
    public Sprite relationshipGift;
    public string sidequestMissionID;

    public PlayerCardData giftCard;
    /// <summary>
    /// Created inline so a new asset starts with gift box colors: white main colors and black
    /// emission.
    /// </summary>
    public GiftBoxColor giftBoxColor = new GiftBoxColor();

    public Color insightBallColor = Color.white;
    public Sprite insightBallSprite;
    public Sprite insightBallLargeSprite;
    public Color insightCrystalColor = Color.white;
    public Color portalCubemapColor = Color.white;
    public Color portalNoiseColor = Color.white;

    /// <summary>
    /// A single scan: an exact match ends it at once, while the first NONE entry seen is held as a
    /// fallback. Example: entries [NONE, HAPPY] give the NONE entry for SAD but HAPPY for HAPPY,
    /// even though NONE comes first. With neither, the base portrait is returned.
    /// </summary>
    public Sprite GetSpriteForEmotion(Emotion emotion, bool flipped)
    {
        EmotionPortrait match = null;
        for (int i = 0; i < emotionPortraits.Count; i++)
        {
            if (emotionPortraits[i].emotion == emotion)
            {
                match = emotionPortraits[i];
                break;
            }
            if (emotionPortraits[i].emotion == Emotion.NONE && match == null)
            {
                match = emotionPortraits[i];
            }
        }
        if (match == null)
        {
            return portrait;
        }
        // A flipped request falls back to the unflipped sprite when no flipped one is set, and an
        // entry without a sprite falls back to the base portrait.
        if (flipped && match.flippedSprite != null)
        {
            return match.flippedSprite;
        }
        return match.sprite != null ? match.sprite : portrait;
    }
}
