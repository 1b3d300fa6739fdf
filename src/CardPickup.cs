/*
 * Spawns and runs floating card pickups. Static helpers build pickups, chests, crystals, vendors
 * and respawners from resource prefabs or from a card's own prefab. The component on a pickup
 * shows its card, turns toward the player camera and hands the card to RM.mechController when a
 * collider stays in its trigger. Setup is lazy because Spawn calls SetCard on a new object before
 * Unity runs Start, so each entry point calls Init first. In a MikeyRush level rush,
 * non-consumable cards other than RAPTURE are swapped for a random card from the game data before
 * they are shown or stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardPickup : MonoBehaviour
{
    public PlayerCardData defaultCard;
    public UICard uiCard;
    /// <summary>
    /// The card actually shown and handed over. After the MikeyRush swap it can differ from the
    /// card passed to SetCard.
    /// </summary>
    private PlayerCardData _currentCard;
    private float _seed;
    /// <summary>
    /// Multiplier on the trigger radius during stomp afterglow. With a start radius of 0.5 the
    /// trigger grows to 1.5.
    /// </summary>
    private float _stompRadius = 3f;
    /// <summary>
    /// Optional callback run just before the card goes to the player. Spawn sets it, and
    /// CardPickupRespawner uses it to learn that the pickup was taken.
    /// </summary>
    private Action _onPickupCollected;
    private bool _pickupAble = true;

    /// <summary>
    /// Trigger radius read from the prefab in Init, before any afterglow scaling, so Update and
    /// SetCard can restore it.
    /// </summary>
    private float _startRadius;

    private CapsuleCollider _collider;

    public bool lookAtPlayer = true;

    public CollectibleGiftBox giftBox;
    public InsightBallFX insightBallFX;
    /// <summary>
    /// SetCard clears this for tutorial, gift, lore, green memory and memory consumables so their
    /// trigger keeps its start radius.
    /// </summary>
    private bool _cardRespondsToAfterglow = true;

    private bool _isPhysical = false;

    // Physics components
    private Rigidbody _rigidbody;

    public PlayerCardData GetPlayerCardData()
    {
        return _currentCard;
    }

    /// <summary>
    /// Guards Init so that Start, SetCard and SetPhysical set the object up only once, in whatever
    /// order they run.
    /// </summary>
    private bool _initialized;

    private void Start()
    {
        if (_initialized == false)
        {
            Init();
        }
    }

    /// <summary>
    /// The flag is set before SetCard is called because SetCard calls Init while the flag is false,
    /// so setting it later would recurse. A CapsuleCollider must exist on this object or a child,
    /// or reading its radius throws.
    /// </summary>
    void Init()
    {
        _initialized = true;

        _seed = UnityEngine.Random.Range(0.0f, 1.0f);

        _collider = GetComponentInChildren<CapsuleCollider>();

        // The Rigidbody is added here and left kinematic so the pickup stays in place until
        // SetPhysical releases it.
        _rigidbody = gameObject.AddComponent<Rigidbody>();
        _rigidbody.isKinematic = true;

        _startRadius = _collider.radius;
        if (defaultCard != null)
        {
            SetCard(defaultCard);
        }
    }

    /// <summary>
    /// Turns the pickup into a falling object. A small solid sphere collider is added two units
    /// below the origin to land on, rotation is frozen so physics does not spin the card, and
    /// initialVelocity is applied as a velocity change so the result does not depend on mass.
    /// </summary>
    public void SetPhysical(Vector3 initialVelocity)
    {
        if (_initialized == false)
        {
            Init();
        }

        if (!_isPhysical)
        {
            SphereCollider newCollider = gameObject.AddComponent<SphereCollider>();
            newCollider.center = Vector3.down * 2;
            newCollider.radius = 0.05f;

            _rigidbody.isKinematic = false;
            _rigidbody.freezeRotation = true;
            _rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _rigidbody.AddForce(initialVelocity, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Stores the card, builds a PlayerCard with ammo for the UI, and decides whether the trigger
    /// grows during stomp afterglow. overrideAmmo only counts when it is above zero: the default -1
    /// and 0 both give card.clipSize, while overrideAmmo 3 on a card with clipSize 8 shows 3.
    /// </summary>
    public void SetCard(PlayerCardData card, int overrideAmmo = -1)
    {
        if (_initialized == false)
        {
            Init();
        }

        // This runs on every SetCard call, including the one from Spawn, so a card that Spawn
        // already swapped can be replaced again by another random card.
        if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush &&
            card.cardID != "RAPTURE" &&
            card.consumableType != PlayerCardData.ConsumableType.Tutorial &&
            card.consumableType != PlayerCardData.ConsumableType.GiftCollectible &&
            card.consumableType != PlayerCardData.ConsumableType.LoreCollectible &&
            card.cardType != PlayerCardData.Type.SpecialConsumableAutomatic) // Never swap consumables
        {
            card = GetRandomCard();
        }

        _currentCard = card;
        PlayerCard playerCard = new PlayerCard();
        playerCard.data = card;
        if (overrideAmmo > 0)
        {
            Debug.Log(String.Format("Spawned card with overridden ammo: {0}", card.cardName));
            playerCard.currentAmmo = overrideAmmo;
        }
        else
        {
            playerCard.currentAmmo = card.clipSize;
        }

        uiCard.SetCard(playerCard);
        uiCard.SetCardAmmo(playerCard);

        // Only automatic special consumables of these five kinds stop reacting to afterglow. Their
        // radius is reset at once in case Update had already enlarged it.
        if ((_currentCard.cardType == PlayerCardData.Type.SpecialConsumableAutomatic && _currentCard.consumableType == PlayerCardData.ConsumableType.Tutorial) ||
            (_currentCard.cardType == PlayerCardData.Type.SpecialConsumableAutomatic && _currentCard.consumableType == PlayerCardData.ConsumableType.GiftCollectible) ||
            (_currentCard.cardType == PlayerCardData.Type.SpecialConsumableAutomatic && _currentCard.consumableType == PlayerCardData.ConsumableType.LoreCollectible) ||
            (_currentCard.cardType == PlayerCardData.Type.SpecialConsumableAutomatic && _currentCard.consumableType == PlayerCardData.ConsumableType.GreenMemoryItem) ||
            (_currentCard.cardType == PlayerCardData.Type.SpecialConsumableAutomatic && _currentCard.consumableType == PlayerCardData.ConsumableType.Memory))
        {
            _cardRespondsToAfterglow = false;
            _collider.radius = _startRadius;
        }
        else
        {
            _cardRespondsToAfterglow = true;
        }
    }

    /// <summary>
    /// Picks uniformly from randomCards with the int overload of Random.Range, whose upper bound is
    /// exclusive: with 4 cards the index is 0 to 3.
    /// </summary>
    static PlayerCardData GetRandomCard()
    {
        int index = UnityEngine.Random.Range(0, Game.Instance.GetGameData().randomCards.Count);
        return Game.Instance.GetGameData().randomCards[index];
    }

    /// <summary>
    /// Each frame this turns the pickup toward the player camera, bobs the UI card and sizes the
    /// trigger. The UI card is hidden whenever there is no mech controller.
    /// </summary>
    void Update()
    {
        if (RM.mechController != null && RM.mechController.playerCamera != null && lookAtPlayer)
        {
            transform.LookAt(RM.mechController.playerCamera.transform.position, Vector3.up);
        }

        // The result is assigned, so any local offset the UI card has in the prefab is overwritten
        // each frame. _seed, chosen once in Init, is the per-instance input.
        uiCard.transform.localPosition = Utils.GetSineOffsetPosition(Vector3.zero, Vector3.up, 0.1f, 8f, 1f, _seed);
        if (RM.mechController != null)
        {
            if (_cardRespondsToAfterglow)
            {
                // During stomp afterglow the trigger is _stompRadius times wider, so a start
                // radius of 0.4 becomes 1.2. It returns to the start radius as soon as afterglow
                // ends.
                if (RM.mechController.GetIsInStompAfterglow())
                {
                    _collider.radius = _startRadius * _stompRadius;
                }
                else
                {
                    _collider.radius = _startRadius;
                }
            }
            
            uiCard.gameObject.SetActive(true);
        }
        else
        {
            uiCard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs for each frame that any collider stays in this object's triggers, without checking
    /// which collider it is. On the first such frame where CanPickup and _pickupAble both hold, the
    /// card is given away and the pickup is destroyed.
    /// </summary>
    private void OnTriggerStay(Collider c)
    {
        if (CanPickup(_currentCard) && _pickupAble)
        {
            if (_onPickupCollected != null)
            {
                _onPickupCollected.Invoke();
            }

            // Ammo comes from the UI card's current PlayerCard rather than from the card data. The
            // callback has already run by this point.
            RM.mechController.OnPickupCard(_currentCard, uiCard.GetCurrentPlayerCard().currentAmmo);
            Destroy(gameObject);
        }
        
    }

    /// <summary>
    /// Only health and ammo consumables can be refused, depending on whether the mech controller
    /// accepts them right now; every other card returns true. Those two cases read
    /// RM.mechController without a null check, so a controller must exist.
    /// </summary>
    static bool CanPickup(PlayerCardData data)
    {
        if (data.cardType == PlayerCardData.Type.SpecialConsumableAutomatic)
        {
            if (data.consumableType == PlayerCardData.ConsumableType.Health)
            {
                return RM.mechController.GetCanPickupHealth();
            }
            else if (data.consumableType == PlayerCardData.ConsumableType.Ammo)
            {
                return RM.mechController.GetCanPickupAmmo();
            }
            else if (data.consumableType == PlayerCardData.ConsumableType.Tutorial)
            {
                return true;
            }
            else if (data.consumableType == PlayerCardData.ConsumableType.GiftCollectible)
            {
                return true;
            }
            else if (data.consumableType == PlayerCardData.ConsumableType.LoreCollectible)
            {
                return true;
            }

        }

        return true;
    }

    /// <summary>
    /// A delay of exactly 0 applies the flag now. Any other value waits that many seconds in a
    /// coroutine, which Unity stops if this object is destroyed or deactivated first. Overlapping
    /// delayed calls each apply when they finish, so the last one to finish wins.
    /// </summary>
    public void SetPickupAble(bool pickupAble, float delay = 0f)
    {
        if (delay == 0.0f)
        {
            _pickupAble = pickupAble;
        }
        else
        {
            StartCoroutine(DelayPickupAble(pickupAble, delay));
        }
        
    }

    IEnumerator DelayPickupAble(bool pickupAble, float delay)
    {
        yield return new WaitForSeconds(delay);

        _pickupAble = pickupAble;
    }

    public void SetPickupAction(Action a)
    {
        _onPickupCollected = a;
    }

    /// <summary>
    /// Unity's null test also reports true for an object that has already been destroyed, so this
    /// covers a UI card torn down together with the pickup.
    /// </summary>
    void OnDestroy()
    {
        if (uiCard != null && uiCard.gameObject != null)
        {
            uiCard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Preloads the shared resource prefab only for cards without their own overrideGameObject,
    /// matching the prefab Spawn will create later.
    /// </summary>
    public static void PreloadIfPossible(PlayerCardData card, int count = 1)
    {
        if (card.overrideGameObject == null)
        {
            Utils.PreloadFromResources("Pickups/CardPickup", count);
        }
    }

    /// <summary>
    /// Returns false with pickup null when autoPickup hands the card straight to the player.
    /// Otherwise it creates a pickup object at position and returns true with it. If auto pickup is
    /// refused or there is no mech controller, it falls through to spawning a normal pickup.
    /// </summary>
    public static bool Spawn(PlayerCardData card, Vector3 position, out CardPickup pickup, Action pickupAction = null, bool autoPickup = false, int overrideAmmo = -1)
    {
        pickup = null;
        
        if (autoPickup)
        {
            if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush &&
                card.cardID != "RAPTURE" &&
                card.consumableType != PlayerCardData.ConsumableType.Tutorial &&
                card.cardType != PlayerCardData.Type.SpecialConsumableAutomatic &&
                card.consumableType != PlayerCardData.ConsumableType.GiftCollectible &&
                card.consumableType != PlayerCardData.ConsumableType.LoreCollectible) // Never swap consumables
            {
                card = GetRandomCard();
            }

            if (CanPickup(card) && RM.mechController != null)
            {
                if (pickupAction != null)
                {
                    pickupAction.Invoke();
                }

                // Here overrideAmmo reaches OnPickupCard unchanged, so the default -1 is passed as
                // is, unlike SetCard, which turns it into the clip size.
                RM.mechController.OnPickupCard(card, overrideAmmo);
                return false;
            }
        }

        GameObject cardGameObject;

        // A card's own prefab takes priority over the shared resource prefab. Either one must
        // carry a CardPickup, or the SetCard call below throws.
        if (card.overrideGameObject != null)
        {
            cardGameObject = Instantiate(card.overrideGameObject);
            cardGameObject.name = "CardPickup_" + card.cardName;
        }
        else
        {
            cardGameObject = Utils.CreateObjectFromResources("Pickups/CardPickup", "CardPickup_" + card.cardName);
        }
        
        cardGameObject.transform.position = position;

        pickup = cardGameObject.GetComponent<CardPickup>();
        pickup.SetCard(card, overrideAmmo);
        pickup.SetPickupAction(pickupAction);

        return true;
    }

    public static void PreloadPickupChest(int count = 1)
    {
        Utils.PreloadFromResources("Pickups/Chest", count);
    }

    /// <summary>
    /// The chest's BaseDamageable only stores the card and collect action; no pickup is created
    /// here.
    /// </summary>
    public static BaseDamageable SpawnPickupChest(PlayerCardData card, Vector3 position, Quaternion rotation, Action pickupAction = null)
    {
        GameObject chest = Utils.CreateObjectFromResources("Pickups/Chest", "Chest_" + card.cardName);
        chest.transform.position = position;
        chest.transform.rotation = rotation;

        BaseDamageable chestDamageable = chest.GetComponent<BaseDamageable>();

        chestDamageable.dropsCard = card;
        chestDamageable.dropsCardCollectAction = pickupAction;
        return chestDamageable;
    }

    /// <summary>
    /// card must be set before Initialize, which starts the spawn loop and reads card at once.
    /// </summary>
    public static CardPickupRespawner SpawnPickupRespawner(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject respawnerGameobject = Utils.CreateObjectFromResources("Pickups/CardRespawner", "Respawner_" + card.cardName);
        respawnerGameobject.transform.position = position;
        respawnerGameobject.transform.rotation = rotation;

        CardPickupRespawner respawner = respawnerGameobject.GetComponent<CardPickupRespawner>();
        respawner.card = card;
        respawner.Initialize();

        return respawner;
    }

    /// <summary>
    /// The object is named after the requested card, but in a MikeyRush level rush _cardData may
    /// receive a random card instead.
    /// </summary>
    public static CardVendor SpawnPickupVendor(PlayerCardData card, Vector3 position, Quaternion rotation, bool vendOnStart, int stock)
    {
        GameObject vendorGameobject = Utils.CreateObjectFromResources("Pickups/CardVendor", "CardVendor_" + card.cardName);
        vendorGameobject.transform.position = position;
        vendorGameobject.transform.rotation = rotation;

        CardVendor vendor = vendorGameobject.GetComponent<CardVendor>();
        vendor.stock = stock;
        vendor.vendOnStart = vendOnStart;

        if (LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush &&
                card.cardID != "RAPTURE" &&
                card.consumableType != PlayerCardData.ConsumableType.Tutorial &&
                card.consumableType != PlayerCardData.ConsumableType.GiftCollectible &&
                card.consumableType != PlayerCardData.ConsumableType.LoreCollectible &&
                card.cardType != PlayerCardData.Type.SpecialConsumableAutomatic) // Never swap consumables
        {
            card = GetRandomCard();
        }

        vendor._cardData = card;

        return vendor;
    }

    /// <summary>
    /// Unlike SpawnPickupVendor, this applies no MikeyRush swap and stores the hand array as given.
    /// </summary>
    public static CardVendorDeluxe SpawnPickupVendorDeluxe(PlayerCardData card, Vector3 position, Quaternion rotation, bool vendOnStart, int stock, PlayerCardData[] hand)
    {
        GameObject vendorGameobject = Utils.CreateObjectFromResources("Pickups/CardVendorDeluxe", "CardVendorDeluxe_" + card.cardName);
        vendorGameobject.transform.position = position;
        vendorGameobject.transform.rotation = rotation;

        CardVendorDeluxe vendor = vendorGameobject.GetComponent<CardVendorDeluxe>();
        vendor.stock = stock;
        vendor.vendOnStart = vendOnStart;
        vendor.hand = hand;

        return vendor;
    }

    public static void PreloadPickupCrystal(int count = 1)
    {
        Utils.PreloadFromResources("Pickups/OBJ_Crystal", count);
    }

    public static void PreloadPickupCrystalLarge(int count = 1)
    {
        Utils.PreloadFromResources("Pickups/OBJ_Crystal_Large", count);
    }

    public static void PreloadPickupCrystalForcefield(int count = 1)
    {
        Utils.PreloadFromResources("Pickups/OBJ_Crystal_Forcefield", count);
    }

    /// <summary>
    /// card may be null here. That gives an object name with an empty suffix and a crystal whose
    /// dropsCard is null.
    /// </summary>
    public static BreakableCrystal SpawnPickupCrystal(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_Crystal", "Crystal_" + (card != null ? card.cardName : ""));
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        BreakableCrystal breakableCrystal = crystal.GetComponent<BreakableCrystal>();
        breakableCrystal.dropsCard = card;
        return breakableCrystal;
    }

    public static BreakableCrystal SpawnPickupCrystalLarge(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_Crystal_Large", "Crystal_Large_" + (card != null ? card.cardName : ""));
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        BreakableCrystal breakableCrystal = crystal.GetComponent<BreakableCrystal>();
        breakableCrystal.dropsCard = card;
        return breakableCrystal;
    }

    public static BreakableCrystal SpawnPickupCrystalForcefield(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_Crystal_Forcefield", "Crystal_Forcefield_" + (card != null ? card.cardName : ""));
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        BreakableCrystal breakableCrystal = crystal.GetComponent<BreakableCrystal>();
        breakableCrystal.dropsCard = card;
        return breakableCrystal;
    }

    public static BreakableCrystal SpawnPickupCrystalExplosive(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_Crystal_Explosive", "Crystal_Explosive_" + (card != null ? card.cardName : ""));
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        BreakableCrystal breakableCrystal = crystal.GetComponent<BreakableCrystal>();
        breakableCrystal.dropsCard = card;
        return breakableCrystal;
    }

    public static BreakableCrystal SpawnPickupCrystalExplosiveShell(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_Crystal_Explosive_Shell", "Crystal_Explosive_Shell" + (card != null ? card.cardName : ""));
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        BreakableCrystal breakableCrystal = crystal.GetComponent<BreakableCrystal>();
        breakableCrystal.dropsCard = card;
        return breakableCrystal;
    }

    /// <summary>
    /// Unlike the crystal helpers, card must not be null because its name is read. The prefab's
    /// InsightCrystalFX is tied to the current level's sidequest giver.
    /// </summary>
    public static BreakableLoreCollectible SpawnPickupLoreCollectible(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_LoreCollectible", "LoreCollectible: " + card.cardName);
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        crystal.GetComponent<InsightCrystalFX>().SetActor(Game.Instance.GetCurrentLevel().sidequestGiver);

        BreakableLoreCollectible breakableCollectible = crystal.GetComponent<BreakableLoreCollectible>();
        breakableCollectible.dropsCard = card;
        return breakableCollectible;
    }

    public static BreakableLoreCollectible SpawnPickupLoreCollectibleLarge(PlayerCardData card, Vector3 position, Quaternion rotation)
    {
        GameObject crystal = Utils.CreateObjectFromResources("Pickups/OBJ_LoreCollectible_Large", "LoreCollectible Large: " + card.cardName);
        crystal.transform.position = position;
        crystal.transform.rotation = rotation;

        crystal.GetComponent<InsightCrystalFX>().SetActor(Game.Instance.GetCurrentLevel().sidequestGiver);

        BreakableLoreCollectible breakableCollectible = crystal.GetComponent<BreakableLoreCollectible>();
        breakableCollectible.dropsCard = card;
        return breakableCollectible;
    }

    /// <summary>
    /// The card comes from actor.giftCard. If the prefab has a gift box, it is told which actor it
    /// belongs to.
    /// </summary>
    public static CardPickup SpawnPickupCollectible(ActorData actor, Vector3 position, Quaternion rotation)
    {
        GameObject cardGameObject = Utils.CreateObjectFromResources("Pickups/CardGiftPickup", "Collectible Gift: " + actor.giftCard.cardName);
        cardGameObject.transform.position = position;
        cardGameObject.transform.rotation = rotation;

        CardPickup cardPickup = cardGameObject.GetComponent<CardPickup>();
        cardPickup.SetCard(actor.giftCard);

        if (cardPickup.giftBox != null)
        {
            cardPickup.giftBox.SetActor(actor);
        }

        return cardPickup;
    }

    /// <summary>
    /// No SetCard call is made, so the pickup's card comes only from the prefab's defaultCard when
    /// Init runs. Without one, _currentCard stays null.
    /// </summary>
    public static CardPickup SpawnGreenMemoryItem(Vector3 position, Quaternion rotation)
    {
        GameObject cardGameObject = Utils.CreateObjectFromResources("Pickups/CardGreenMemoryItem", "Green Memory Item: ");
        cardGameObject.transform.position = position;
        cardGameObject.transform.rotation = rotation;

        CardPickup cardPickup = cardGameObject.GetComponent<CardPickup>();
        return cardPickup;
    }
}
