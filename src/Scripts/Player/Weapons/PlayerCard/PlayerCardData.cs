/*
 * Asset that describes a card's identity, type, abilities, visuals, ammo, overheat, hitscan and
 * store settings, created from the asset menu and read by the runtime card code. Small helpers
 * derive audio clip names, a random screenshake amount and an optional owner ID. HitscanBurstData
 * holds the scaled per-ray offsets for burst shots.
 */
using UnityEngine;

[CreateAssetMenu]
public class PlayerCardData : ScriptableObject {
    public int optionalInt = -1;
    public string cardID;
    public string cardName;
    public ReplacementType whatToReplaceTextWith = ReplacementType.None;

    public Type cardType = Type.WeaponHitscan;
    public ConsumableType consumableType = ConsumableType.HealthUp;
    public DiscardAbility discardAbility = DiscardAbility.None;

    [Tooltip("This has no use unless the card is a Special Ability card. Instead of normal ammo, use this ability")]
    public DiscardAbility specialAbility = DiscardAbility.None;

    public HitscanEffect hitscanEffect = HitscanEffect.None;
    public PassiveAbility passiveAbility = PassiveAbility.None;
    public bool cannotDropCard;
    [Tooltip("This card is the actual card played when you use the assigned ability")]
    public bool isAbilityCard;

    [Header("Feedback")]
    public Vector2 screenshake = Vector2.zero;
    public MuzzleFlashController.FlashType muzzleFlashType = MuzzleFlashController.FlashType.Generic;
    public Vector2 crosshairOverheatScaleRange = new Vector2(1f, 2f);

    public Texture2D cardDesignTexture;
    public Texture2D cardBGTextureOverride;
    public Texture2D cardColorMaskTextureOverride;
    public Color cardColor;

    [Header("HUD Icons")]
    public Texture2D weaponIconTexture;
    public Texture2D abilityIconTextureActive;
    public Texture2D abilityIconTextureDisabled;
    public Texture2D crystalTexture;

    [Header("Ammo")]
    public int clipSize = 10;
    public float cardSwapTime = 0.15f;
    public float cardDrawTime = 1f;

    [Header("Overheat")]
    public float overheatDecaySpeed = 1f;
    public float overheatPerShot = 0.1f;

    [Header("Audio")]
    public string weaponAudioName;

    [Header("Hitscan")]
    public float hitScanSpread;
    public float hitScanSpreadMin;
    public int hitScanDamage;
    public float hitScanDist;

    [Header("Projectile")]
    public string projectileID;

    [Header("Tuning")]
    public float fireRate;
    public float manualFireRate;
    public HitscanBurstData burstData;
    public bool burstIsMeleeSwipe;
    [Tooltip("If this is zero, use a raycast. If this is over 0, use a spherecast of x width")]
    public float hitscanSpherecastWidth;
    public float rigidbodyKnockback;
    [Tooltip("This is only relevant if the card has the passive ability AddForce")]
    public Vector3 addForce;
    public bool canParryProjectiles;

    [Header("Store")]
    public bool soldInStore;
    public int storePrice = 1;
    public int unlockedOnMission;
    public MenuScreenItemShowcase.ItemType showcaseItemType = MenuScreenItemShowcase.ItemType.Card;

    [Header("Extra")]
    public Sprite tutorialSprite;
    public ActorData giftCollectibleOwner;
    public GameObject overrideGameObject;

    public float GetScreenshake() {
        // Returns a random float between screenshake.x and screenshake.y; for example, (1, 3)
        // might give 2.4.
        return UnityEngine.Random.Range(screenshake.x, screenshake.y);
    }

    public string GetAudioFireClipName() {
        // An empty weaponAudioName yields null; otherwise the name is wrapped as
        // WEAPON_<name>_FIRE, and the equip helper below uses _EQUIP.
        if (weaponAudioName != "") {
            return "WEAPON_" + weaponAudioName + "_FIRE";
        }
        return null;
    }

    public string GetAudioEquipClipName() {
        if (weaponAudioName != "") {
            return "WEAPON_" + weaponAudioName + "_EQUIP";
        }
        return null;
    }

    public string GetOptionalString() {
        // Only automatic gift-collectible consumables return their owner's ID, so
        // giftCollectibleOwner must be set for them; every other card returns an empty string.
        if (cardType == Type.SpecialConsumableAutomatic && consumableType == ConsumableType.GiftCollectible) {
            return giftCollectibleOwner.ID;
        }
        return "";
    }

    [TextArea]
    public string cardDescription = "";
    public string textToReplace = "";
    public string textToReplaceWithKey = "";
    public int numberToReplaceTextWith = -1;

    /// <summary>
    /// Members have implicit values that follow declaration order, so reordering them changes which
    /// type a stored number means.
    /// </summary>
    public enum Type {
        WeaponHitscan,
        WeaponProjectile,
        SpecialConsumable,
        SpecialPassive,
        SpecialConsumableAutomatic,
        SpecialAbility
    }

    public enum HitscanEffect {
        None = 0,
        Stun = 10,
        StealHealth = 20,
        Explosive = 30,
        HurtSelf = 40,
        Hover = 50
    }

    public enum PassiveAbility {
        None = 0,
        LowGravity = 10,
        Stealth = 20,
        Shield = 30,
        AddForce = 40
    }

    /// <summary>
    /// NoDiscard is an alias of None with value 0, so the two names compare equal and store the
    /// same value.
    /// </summary>
    public enum DiscardAbility {
        None = 0,
        NoDiscard = None,
        Jump = 10,
        Flap = 15,
        Bomb = 20,
        Freeze = 30,
        Dash = 40,
        Stomp = 50,
        Telefrag = 60,
        Kickback = 70,
        Stun = 80,
        Consumable = 90,
        ShieldBash = 100,
        Rocket = 110,
        Resurrect = 120,
        PoisonBoost = 130,
        Zipline = 140,
        Mine = 150,
        Rapture = 160,
        Miracle = 170,
        Backfire = 180,
        Fireball = 190
    }

    /// <summary>
    /// Health aliases HealthUp at value 0, and the members after it count upward, so inserting a
    /// member shifts the numbers of every member that follows.
    /// </summary>
    public enum ConsumableType {
        HealthUp,
        Health = HealthUp,
        BoostUp,
        Suicide,
        Ammo,
        ExtractionItem,
        Tutorial,
        LoreCollectible,
        GiftCollectible,
        Memory,
        GreenMemoryItem
    }

    public enum ReplacementType {
        None,
        String,
        Number,
        DiscardButton,
        Jump,
        Restart,
        ShootTut,
        Movement
    }
}

/// <summary>
/// Local offsets, one per ray in a burst shot; the default single zero offset gives a burst count
/// of 1.
/// </summary>
[System.Serializable]
public class HitscanBurstData {
    public Vector3[] burstLocalPositions = new Vector3[] {
        new Vector3(0f, 0f, 0f),
    };
    public float burstPatternScale = 1f;

    public int GetBurstCount() {
        return burstLocalPositions.Length;
    }
    /// <summary>
    /// Scales one offset by burstPatternScale; for example, (1, 0, 0) at scale 2 gives (2, 0, 0).
    /// The index must be below GetBurstCount.
    /// </summary>
    public Vector3 GetBurstLocation(int index) {
        return burstLocalPositions[index] * burstPatternScale;
    }
}
