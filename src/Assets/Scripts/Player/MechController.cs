/*
 * Runs the player's combat state each frame: mech and on-foot human health, boost, invincibility,
 * the card deck used as weapons and abilities, and death or restart. Start registers this
 * component with RM, and ForceSetup runs the Setup coroutine, which builds the deck, switches to
 * mech mode and starts a draw reload; most later methods assume that deck exists. Update handles
 * restart and the kill plane, ticks timers, refreshes the zipline, telefrag and fireball aiming
 * UI, and in mech mode runs UpdateCards, which turns fire, swap and alt-fire input into FireCard
 * and UseDiscardAbility calls. Those calls feed back through SetPlayerCards and ReloadWeapon, and
 * a hand that runs dry ends in Die.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClockStone;

public class MechController : MonoBehaviour {

    public PlayerMode currentMode;
    public PlayerCamera playerCamera;
    /// <summary>
    /// Cached in Start and used for movement type, grounded, stomp, dash and telefrag checks, head
    /// bob and gravity override, so Start must run before anything that touches it.
    /// </summary>
    private FirstPersonDrifter drifter;

    /// <summary>
    /// Kept as a serialized value only; deck selection in this class goes through
    /// PlayerCardDeck.Initialize, which receives no index.
    /// </summary>
    public int deckIndex = 0;
    private PlayerCardDeck deck;
    /// <summary>
    /// Caps the regen countdown in human mode. Update takes regen as Min(regenTimer, regenMax), so
    /// the first delayBeforeRegen worth of countdown is spent above this cap before regen starts to
    /// fall.
    /// </summary>
    public float regenMax = 10;
    public int maxHumanHealth;
    /// <summary>
    /// Only reaches zero in human mode, where it triggers Die; in mech mode Update resets it to
    /// maxHumanHealth every frame.
    /// </summary>
    public int currentHumanHealth;
    public int maxHealth;
    /// <summary>
    /// Clamped to maxHealth by SetHealth, but not to zero, so a large hit can leave it negative
    /// before Die runs.
    /// </summary>
    public int currentHealth;
    public float regenSpeed;
    public float delayBeforeRegen;
    private float regenTimer = 0;
    private float regen;
    public float maxBoost;
    public float currentBoost;
    public float boostConsumptionSpeed;
    public float boostRecoverySpeed;
    /// <summary>
    /// Length of the downward ray Update casts while airborne; a hit on a collider tagged Boost
    /// within this distance counts as touching a booster.
    /// </summary>
    public float bonusBoostCheckDistance = 4f;
    public bool recoverBoostOnEnemyHit = true;
    /// <summary>
    /// Fraction of maxBoost added for each hitscan ray that strikes an Enemy component. With the
    /// default 0.2 and a maxBoost of 10, each such hit adds 2.
    /// </summary>
    public float boostRecoveryOnHitPercent = 0.2f;
    public GameObject mechObject;
    /// <summary>
    /// Kept as a serialized value; no method in this class reads it.
    /// </summary>
    public float mechEnterDistance = 3;

    public bool shuffleWeapons = true;
    /// <summary>
    /// Set the first time SetMode enters mech mode. Human-mode regen only counts down once this is
    /// true, and before that Update keeps refilling the regen timer.
    /// </summary>
    private bool hasBeenInsideMechOnce = false;

    public MuzzleFlashController muzzleFlashController;

    /// <summary>
    /// Creates the boost loop lazily: the first access starts the MECH_BOOST clip with a
    /// half-second fade-in and caches it, and every later access returns the cached object.
    /// SetBoost reaches it for both starting and stopping, so the first SetBoost call in either
    /// direction is the one that creates it.
    /// </summary>
    private AudioObject AudioBoostLoop {
        get {
            if (audioBoostLoop != null) {
                return audioBoostLoop;
            }
            audioBoostLoop = AudioController.Play("MECH_BOOST");
            audioBoostLoop.FadeIn(0.5f);
            return audioBoostLoop;
        }
    }
    /// <summary>
    /// Fetched in Setup; GetTelefragTarget and FireCard read it without a null check, so both
    /// depend on Setup having finished.
    /// </summary>
    private TargetAssist m_targetAssist;
    private AudioObject audioBoostLoop;

    /// <summary>
    /// Card data fired through FireCard when the Freeze discard ability runs; the card never enters
    /// the deck.
    /// </summary>
    public PlayerCardData cardAbilityFreeze;
    /// <summary>
    /// Card data fired through FireCard when the Kickback discard ability runs, before the kickback
    /// launch itself.
    /// </summary>
    public PlayerCardData cardAbilityKickback;

    /// <summary>
    /// Copied from the card in hand slot 0 by SetPlayerCards. OnHit reads it for Shield, and Update
    /// reads it for LowGravity.
    /// </summary>
    private PlayerCardData.PassiveAbility currentPassiveAbility;

    /// <summary>
    /// Passed to the drifter as a gravity override each frame while the LowGravity passive is
    /// active; any other passive passes 0.
    /// </summary>
    public float passiveLowGravityValue = 18;
    public float hoverVelocity = 5;

    /// <summary>
    /// Cleared by Die and never set back to true after Start. Most public entry points return early
    /// once it is false, which makes a dead player ignore hits, pickups and input.
    /// </summary>
    private bool _isAlive = true;
    public bool Alive { get { return _isAlive; } } 

    /// <summary>
    /// Update compares the player's world Y against this every frame; falling below it restarts the
    /// level through Die(true, true).
    /// </summary>
    public const float KILL_PLANE_HEIGHT = -10f;

    public ParticleSystem doubleJumpParticles;
    public ParticleSystem kickbackParticles;
    public ParticleSystem fireballParticles;
    public ParticleSystem fireballTrailParticles;
    public ResurrectionPortal resurrectionPortal;

    private const bool AMMO_RESPECTS_CLIP_SIZE = false;

    /// <summary>
    /// Length passed to RM.time.DoTimeStun when a single hit deals more than 2 damage; hits of 1 or
    /// 2 skip the stun.
    /// </summary>
    public float hitStunTime = 0.1f;

    /// <summary>
    /// Registers this instance as RM.mechController so other systems can reach it, and caches the
    /// drifter. In Hell Rush the starting mech health comes from LevelRush rather than the
    /// serialized value. Deck and UI setup are deferred to Setup.
    /// </summary>
    void Start() {
        RM.mechController = this;
        drifter = GetComponent<FirstPersonDrifter>();
        _isAlive = true;

        if (LevelRush.IsHellRush()) {
            currentHealth = LevelRush.GetHellRushHealth();
        }

        LoadPrefs();
    }

    public void LoadPrefs() {
    }

    /// <summary>
    /// Call this when Game has already been set up.
    /// </summary>
    public Coroutine ForceSetup() {
        // Starts Setup as a coroutine and hands back its Coroutine so a caller can yield until
        // Setup has finished.
        return StartCoroutine(Setup());
    }

    /// <summary>
    /// Runs just after start to allow all other objects to call awake + start
    /// and be in working order.
    /// </summary>
    private IEnumerator Setup() {

        // Fixed table of per-shot aim offsets. FireCard indexes it with _bulletsFiredThisBurst
        // modulo its length and scales each entry by the card's modified overheat amount, so
        // sustained fire walks through the same sequence and wraps after the last entry.
        _bulletSpread = new Vector3[]{
            new Vector3(-0.304434f,-0.294563f, 0),
            new Vector3(-0.401317f,-0.002781f, 0),
            new Vector3(0.422608f, 0.422961f, 0),
            new Vector3(-0.433563f,-0.249224f, 0),
            new Vector3(0.009968f, 0.160442f, 0),
            new Vector3(-0.148072f, 0.02145f, 0),
            new Vector3(-0.588855f, 0.128835f, 0),
            new Vector3(0.2114211f  , -0.483436f, 0),
            new Vector3(-0.01281369f, -0.4364537f, 0),
            new Vector3(0.4953508f  , -0.4210022f, 0),
            new Vector3(-0.2672169f , -0.1797868f, 0),
            new Vector3(-0.1550218f , 0.5476145f, 00),
            new Vector3(0.8531459f  , 0.3308083f, 0),
            new Vector3(0.06787348f , 0.07260609f, 0),
            new Vector3(-0.5259919f , -0.1434461f, 0),
            new Vector3(-0.3471469f , -0.008448839f, 0),
            new Vector3(-0.3100586f , -0.02665901f, 0),
            new Vector3(0.1892334f  , -0.2527866f, 0),
            new Vector3(-0.07845688f, 0.4459038f, 0),
            new Vector3(0.3703317f  , 0.5780687f, 0),
            new Vector3(-0.1041307f , -0.1896362f, 0),
            new Vector3(0.7654629f  , -0.1384017f, 0),
            new Vector3(-0.2649219f , 0.08108997f, 0),
            new Vector3(0.1510801f  , -0.3416672f, 0),
            new Vector3(-0.04781818f, 0.3672632f, 0),
            new Vector3(-0.1303711f , -0.05606604f, 0),
            new Vector3(0.05359125f , -0.0125289f, 0),
            new Vector3(-0.03643680f, 0.2509365f, 0),
            new Vector3(0.2674732f  , 0.09087086f, 0),
            new Vector3(-0.02612877f, 0.04361916f, 0),
            new Vector3(0.224123f   , -0.4640522f, 0),
            new Vector3(-0.1981215f , -0.1024265f, 0),
            new Vector3(-0.2445488f , 0.6887865f, 0),
            new Vector3(0.8348389f  , 0.1957026f, 0),
            new Vector3(0.009946823f, 0.7002854f, 0),
            new Vector3(0.05067825f , -0.1520672f, 0),
            new Vector3(-0.3929529f , 0.1005049f, 0),
            new Vector3(-0.1147041f , -0.5017586f, 0),
            new Vector3(-0.6007004f , -0.01928213f, 0),
            new Vector3(-0.2064037f , -0.01387072f, 0),
            new Vector3(-0.4417934f , -0.4260406f, 0),
            new Vector3(-0.01747894f, -0.064349f, 0),
            new Vector3(0.02250671f,  0.789010f, 0),
            new Vector3(-0.4239025f,  0.0831130f, 0),
            new Vector3(0.03301334f , 0.03234053f, 0),
            new Vector3(-0.7093453f , 0.8829951f, 0),
            new Vector3(0.2610207f  , 0.2187195f, 0),
            new Vector3(-0.01142144f, -0.1956663f, 0),
            new Vector3(-0.6310586f , 0.6351604f, 0),
            new Vector3(-0.001775074f, -0.02699852f, 0)
        };

        // Clears any pending alert before the deck and UI are rebuilt; the null-conditional covers
        // scenes with no alert manager.
        RM.alertManager?.ClearAlert(false);

        deck = new PlayerCardDeck();
        deck.Initialize();
        // Waits one frame after building the deck so other objects can finish their own start-up
        // before SetMode and the card UI calls reach into RM.ui.
        yield return null;

        // Must follow deck creation, because entering mech mode calls RM.ui.UpdateCardUI with the
        // deck.
        SetMode(PlayerMode.Mech);

        //reset everything
        SetPlayerCards(false);
        // Draw reload for the starting card; _waitToStopFiring is set so a fire button held from
        // before must be released before the first shot.
        StartCoroutine(ReloadWeapon(ReloadType.CardDraw));

        //boost
        currentBoost = 0;
        RM.ui.SetNewBoost(0, maxBoost);
        RM.ui.SetUsingBoost(false);

        m_targetAssist = gameObject.GetComponent<TargetAssist>();
        // Mask for the ProjectileFence layer. GetTelefragTarget uses it to reject an
        // assist-highlighted target when a fence lies between the camera and that target.
        forcefieldLayerMask = LayerMask.GetMask(new string[] { "ProjectileFence" });
    }

    /// <summary>
    /// Refills boost to exactly maxBoost. DoConsumable's BoostUp uses double that amount instead.
    /// </summary>
    public void FillBoost() {
        currentBoost = maxBoost;
        RM.ui.SetNewBoost(currentBoost, maxBoost);
    }

    public bool GetIsBoosting() {
        return _isBoosting;
    }

    /// <summary>
    /// Switches between mech and on-foot play. Entering human mode primes the regen countdown and
    /// turns boost off. Entering mech mode marks the mech as used, restores walk movement and full
    /// human health, and redraws the cards. Both modes then push every meter to the UI so it
    /// matches the new mode.
    /// </summary>
    public void SetMode(PlayerMode newMode) {
        currentMode = newMode;
        if (newMode == PlayerMode.Human) {
            //regen
            drifter.SetMovementType(FirstPersonDrifter.MovementType.Human);
            // Starting the countdown at regenMax + delayBeforeRegen makes the regen meter hold
            // full for delayBeforeRegen before it starts to drop.
            regenTimer = regenMax + delayBeforeRegen;
            if (_isBoosting) {
                SetBoost(false);
            }
        }

        if (newMode == PlayerMode.Mech) {
            hasBeenInsideMechOnce = true;
            drifter.SetMovementType(FirstPersonDrifter.MovementType.MechWalk);
            SetHumanHealth(maxHumanHealth);
            RM.ui.UpdateCardUI(deck, false);
        }

        RM.ui.SetMode(newMode);
        RM.ui.SetNewBoost(currentBoost, maxBoost);
        RM.ui.SetNewHealth(currentHealth, maxHealth);
        RM.ui.SetNewHumanHealth(currentHumanHealth, maxHumanHealth);
    }

    public bool GetHasBeenInsideMech() {
        return hasBeenInsideMechOnce;
    }

    /// <summary>
    /// The knockout force argument is ignored; a knockout always costs 1 damage through the normal
    /// hit path, with invincibility rules applied.
    /// </summary>
    public void OnKnockoutHit(Vector3 hitPoint, float force) {
        OnHit(1, hitPoint);
    }

    /// <summary>
    /// Applies damage unless the player is dead. Damage is blocked while invincible, stomping,
    /// dashing, telefragging or in a fireball, and always blocked by the Shield passive, unless
    /// ignoreInvincibility is set (that flag does not get past Shield). Human mode loses human
    /// health and mech mode loses mech health. With Shield active the damage drains the current
    /// card's ammo instead of health.
    /// </summary>
    public void OnHit(int damage, Vector3 damageOrigin, bool ignoreInvincibility = false) {
        if (!_isAlive) return;

        // The camera shake plays on every hit reaching this point, including hits the checks below
        // fully block.
        drifter.headBob.Shake(1f);
        if ((!isInvincible || ignoreInvincibility) && currentPassiveAbility != PlayerCardData.PassiveAbility.Shield && (!drifter.GetIsStomping() || ignoreInvincibility) && 
            (!drifter.GetIsDashing() || ignoreInvincibility) && (!drifter.GetIsTelefragging() || ignoreInvincibility) && (!GetIsInFireball() || ignoreInvincibility)) {
            if (damage > 2) {
                RM.time.DoTimeStun(hitStunTime);
            }
            if (currentMode == PlayerMode.Human) {
                SetHumanHealth(currentHumanHealth - damage);
            }
            else {
                SetHealth(currentHealth - damage);
            }
            RM.ui.RequestDamageIndicator(damageOrigin, 1f);
        }

        // Shield case: the card in slot 0 absorbs the damage as ammo. Once it is empty the card is
        // played out. If no card follows it, FISTS is handed out unless FISTS was already the
        // shield card, in which case the player is out of cards and dies.
        if (currentPassiveAbility == PlayerCardData.PassiveAbility.Shield) {
            RM.ui.ShakeUICard(deck.GetCardInHand(0));
            deck.GetCardInHand(0).currentAmmo -= damage;
            RM.ui.UpdateCardAmmo(deck.GetCardInHand(0), true);
            if (deck.GetCardInHand(0).currentAmmo <= 0) {
                if (!deck.OnPlayedCard(0)) {
                    if (deck.GetCardInHand(0).data.cardID != "FISTS") {
                        OnPickupCard(Singleton<Game>.Instance.GetGameData().GetCard("FISTS"));
                    } else {
                        OnPlayerOutOfCards();
                    }
                }
                // Re-reads slot 0 so the passive, crosshair and muzzle flash follow the new top
                // card, then starts a quick-draw reload.
                SetPlayerCards();
                StartCoroutine(ReloadWeapon(ReloadType.CardQuickDraw));
            }
        }
        else {
            AudioController.Play("MECH_DAMAGE");
        }

        // Self-inflicted hits pass ignoreInvincibility and so do not start the invincibility
        // window; every other hit starts it, even one fully blocked above.
        if (!ignoreInvincibility) {
            TriggerInvincibilityTimer();
        }
    }

    /// <summary>
    /// Seconds of invincibility after each ordinary hit; TriggerInvincibilityTimer resets the timer
    /// to this value.
    /// </summary>
    public float invincibilityTime;
    /// <summary>
    /// Extra seconds MechDie adds to the invincibility timer when the mech is knocked out.
    /// </summary>
    public float knockoutInvincibilityTime;
    private float invincibilityTimer = 0;
    private bool isInvincible = false;

    /// <summary>
    /// Overwrites the timer rather than adding to it, so a second hit during the window restarts it
    /// at invincibilityTime. Update counts it down and clears isInvincible once it reaches zero.
    /// </summary>
    public void TriggerInvincibilityTimer() {
        invincibilityTimer = invincibilityTime;
        isInvincible = true;
    }

    /// <summary>
    /// Public pickup entry; dead players ignore pickups. Internal calls made during death or a
    /// telefrag go straight to DoCardPickup.
    /// </summary>
    public void OnPickupCard(PlayerCardData card, int overrideAmmo = -1) {
        if (!_isAlive) return;

        DoCardPickup(card, overrideAmmo);
    }

    /// <summary>
    /// Adds a picked-up card to play. Sidequest collectibles end the level or return to the hub
    /// through an item showcase. Other cards may show a one-time showcase tracked in
    /// GameDataManager.cardShowcase. Finally, automatic consumables fire at once, and every other
    /// card is added to the deck and drawn with a reload.
    /// </summary>
    private void DoCardPickup(PlayerCardData card, int overrideAmmo = -1) {

        if (card == null) {
            Debug.LogError("Can't pickup card it's null");
            return;
        }

        // The first FISTS pickup records the flag in save data and saves, then syncs the
        // achievement on every FISTS pickup.
        if (card.cardID == "FISTS") {
            if (!GameDataManager.saveData.playerAchievementData.fistsCard) {
                GameDataManager.saveData.playerAchievementData.fistsCard = true;
                GameDataManager.SaveGame();
            }
            Achievements.SyncFistsAchievement();
        }

        //catch sidequest lore card
        if (Singleton<Game>.Instance.GetCurrentLevel().isSidequest && card.consumableType == PlayerCardData.ConsumableType.LoreCollectible) {
            // In a Level Rush the showcase is skipped and the level is won immediately.
            if (LevelRush.IsLevelRush()) {
                Singleton<Game>.Instance.OnLevelWin();
            }
            else {
                MainMenu.Instance().SetItemShowcaseCard(card, Singleton<Game>.Instance.OnLevelWin);
            }
        }
        //catch sidequest archive card
        else if (Singleton<Game>.Instance.GetCurrentLevel().isSidequest && card.consumableType == PlayerCardData.ConsumableType.Memory) {
            if (LevelRush.IsLevelRush()) {
                Singleton<Game>.Instance.OnLevelWin();
            }
            else {
                // After the showcase, the playlist action stored on Game runs once and is then
                // cleared, so it cannot fire a second time.
                MainMenu.Instance().SetItemShowcaseCard(card, () => {
                    Singleton<Game>.Instance.storedPlaylistAction();
                    Singleton<Game>.Instance.storedPlaylistAction = null;
                });
            }
        }
        //catch green memory item
        else if (Singleton<Game>.Instance.GetCurrentLevel().isSidequest && card.consumableType == PlayerCardData.ConsumableType.GreenMemoryItem) {
            MainMenu.Instance().SetItemShowcaseCard(card, () => {
                // Find the level the green memory item is from
                // Assumes only one level is pointing to that green memory item

                LevelData levelOfOrigin = null;
                // Walks every level of every mission of every campaign for a GREEN gift whose
                // collectible portal leads to the current level. That level is treated as the
                // origin of this green memory item.
                for(int campaignIdx = 0; campaignIdx < Singleton<Game>.Instance.GetGameData().campaigns.Count; campaignIdx++)
                {
                    for(int missionIdx = 0; missionIdx < Singleton<Game>.Instance.GetGameData().campaigns[campaignIdx].missionData.Count; missionIdx++)
                    {
                        for(int levelIdx = 0; levelIdx < Singleton<Game>.Instance.GetGameData().campaigns[campaignIdx].missionData[missionIdx].levels.Count; levelIdx++)
                        {
                            LevelData l = Singleton<Game>.Instance.GetGameData().campaigns[campaignIdx].missionData[missionIdx].levels[levelIdx];
                            if(l.collectibleGiftForCharacter != null && l.collectibleGiftForCharacter.ID == "GREEN" 
                                && l.collectiblePortalData.differentLevelData != null
                                && l.collectiblePortalData.differentLevelData.levelID == Singleton<Game>.Instance.GetCurrentLevel().levelID)
                            {
                                levelOfOrigin = l;
                                break;
                            }
                        }
                    }
                }

                if(levelOfOrigin == null)
                {
                    Debug.LogError("Couldn't find a level of origin for this Green Memory Item!");
                    return;
                }

                Debug.Log("Origin Level: " + levelOfOrigin.levelID);

                // Only do the logic if you haven't completed the level of origin
                if(!GameDataManager.levelStats[levelOfOrigin.levelID].HasCollectibleBeenFound())
                {
                    GameDataManager.OnGiftCollect("GREEN");
                    GameDataManager.OnCollectibleCollect(levelOfOrigin);
                    GameDataManager.levelStats[levelOfOrigin.levelID].SetCollectibleFound();
                    GameDataManager.SaveLevelStats();

                    //increment achievements
                    if (!GameDataManager.saveData.playerAchievementData.gotcoin) {
                        GameDataManager.saveData.playerAchievementData.gotcoin = true;
                        GameDataManager.SaveGame();
                    }
                    Achievements.SyncGetCoinAchievement();

                    // save game causes the coin to auto continue for some odd reason so do it once more in this case to prevent that.
                    GameDataManager.SaveGame();
                }
                else
                {
                    Debug.LogError("Collected Green Memory Item even though its origin level says you've already got the collectible!");
                }

                // Runs on every path except the missing-origin early return, including the
                // already-collected case.
                MainMenu.Instance().ReturnToHub();
            });
        }
        //normal cards and collectibles
        else
        {
            // Cards already in the showcase table show again only when not yet seen, when they are
            // Tutorial or GiftCollectible cards, or when GS.replayCardShowcases is on. Level Rush
            // suppresses showcases except for TUTORIAL_MIRACLE.
            if (GameDataManager.cardShowcase.ContainsKey(card.cardID)) {
                if (!LevelRush.IsLevelRush() || card.cardID == "TUTORIAL_MIRACLE") {
                    if (!GameDataManager.cardShowcase[card.cardID] || card.consumableType == PlayerCardData.ConsumableType.Tutorial || card.consumableType == PlayerCardData.ConsumableType.GiftCollectible || GS.replayCardShowcases) {
                        GameDataManager.cardShowcase[card.cardID] = true;
                        GameDataManager.SaveGame();
                        // Collectible types always show their showcase, even inside the editor;
                        // other cards show in the editor only when GS.showCardShowcasesInEditor is
                        // set. Builds outside the editor always show.
                        bool overrideEditor = (card.consumableType == PlayerCardData.ConsumableType.GiftCollectible || card.consumableType == PlayerCardData.ConsumableType.LoreCollectible || card.consumableType == PlayerCardData.ConsumableType.GreenMemoryItem);
                        Debug.Log("override editor: " + overrideEditor);

                        if ((Application.isEditor && (GS.showCardShowcasesInEditor || overrideEditor)) || !Application.isEditor) {
                            MainMenu.Instance().SetItemShowcaseCard(card, GetCardShowcaseCallback(card));
                        }
                    }
                }
            }
            else {
                // A first-time card is added to the showcase table and saved, except lore
                // collectibles, which are never recorded here and so count as first-time on every
                // pickup.
                if (!LevelRush.IsLevelRush() || card.cardID == "TUTORIAL_MIRACLE") {
                    if (card.consumableType != PlayerCardData.ConsumableType.LoreCollectible) {
                        GameDataManager.cardShowcase.Add(card.cardID, true);
                        GameDataManager.SaveGame();
                    }

                    bool overrideEditor = (card.consumableType == PlayerCardData.ConsumableType.GiftCollectible || card.consumableType == PlayerCardData.ConsumableType.LoreCollectible || card.consumableType == PlayerCardData.ConsumableType.GreenMemoryItem);
                    if ((Application.isEditor && (GS.showCardShowcasesInEditor || overrideEditor)) || !Application.isEditor) {
                        MainMenu.Instance().SetItemShowcaseCard(card, GetCardShowcaseCallback(card));
                    }
                }
            }
        }

        // Automatic consumables are wrapped in a throwaway PlayerCard and fired straight away, so
        // they never occupy a hand slot or trigger a reload.
        if (card.cardType == PlayerCardData.Type.SpecialConsumableAutomatic) {
            PlayerCard c = new PlayerCard();
            c.data = card;
            FireCard(c);
        }
        else {
            PlayerCardDeck.AddCardInfo addCardInfo = deck.AddCard(card, overrideAmmo);
            PlayerCard newCard = addCardInfo._playerCard;
            // Don't make player card if should be added as life
            if(newCard != null)
            {
                RM.ui.AddUICard(newCard);
            }
            SetPlayerCards(true, card);

            // A duplicate pickup passes dontWaitToStopFiring, so a held fire button keeps shooting
            // after the draw instead of needing a release.
            StartCoroutine(ReloadWeapon(ReloadType.CardDraw, addCardInfo._isDuplicate));
        }
    }

    /// <summary>
    /// Returns the action to run when the showcase closes: gift collectibles restart the level
    /// through Die(true, false), and every other card gets null.
    /// </summary>
    public System.Action GetCardShowcaseCallback(PlayerCardData data) {
        System.Action foundReturnVal = null;
        if (data.consumableType == PlayerCardData.ConsumableType.GiftCollectible) {
            Debug.Log("Setting callback!");
            foundReturnVal = () => {
                Debug.Log("Doing callback!");
                Die(true, false);
            };
        }

        return foundReturnVal;
    }

    /// <summary>
    /// Set when FISTS is handed out after the katana runs out or is cursed away. FireCard then
    /// treats emptying FISTS as running out of cards.
    /// </summary>
    bool _gotFistsCard = false;
    /// <summary>
    /// Discards the whole hand with a curse sound and UI effect. When the katana is discarded too,
    /// FISTS is given as a fallback and _gotFistsCard is set.
    /// </summary>
    public void OnCurseDeck(bool discardKatana = false) {
        if (!_isAlive) return;
        
        AudioController.Play("PLAYER_CURSE");
        deck.DiscardAllCards(discardKatana);
        if (discardKatana) {
            OnPickupCard(Singleton<Game>.Instance.GetGameData().GetCard("FISTS"));
            _gotFistsCard = true;
        }
        SetPlayerCards();
        RM.ui.OnCurse();
    }

    public bool GetCanPickupHealth() {
        return currentHealth < maxHealth;
    }
    /// <summary>
    /// True when the hand holds at least one card other than KATANA, FISTS or RAPTURE, which are
    /// the cards OnCollectAmmo never refills when GS.ammoCardsPrioritizeGuns is on. A missing or
    /// empty hand gives false.
    /// </summary>
    public bool GetCanPickupAmmo() {
        if (deck == null || deck.GetCurrentHand() == null || deck.GetHandCount() <= 0) return false;

        bool foundReturnVal = false;
        for (int i = 0; i < deck.GetHandCount(); i++) {
            if (deck.GetCurrentHand()[i].data.cardID != "KATANA" && deck.GetCurrentHand()[i].data.cardID != "FISTS" && deck.GetCurrentHand()[i].data.cardID != "RAPTURE") {
                foundReturnVal = true;
                break;
            }
        }

        return foundReturnVal;
    }

    //health stuff
    public void HealToMax() {
        SetHealth(maxHealth);
    }

    /// <summary>
    /// Clamps only at the top: SetHealth(maxHealth + 5) stores maxHealth. Any value of zero or
    /// below kills the player before the UI update.
    /// </summary>
    private void SetHealth(int newHealth) {
        currentHealth = newHealth;
        currentHealth = Mathf.Min(currentHealth, maxHealth);

        if (currentHealth <= 0) {
            Die();
        }

        RM.ui.SetNewHealth(currentHealth, maxHealth);
    }

    /// <summary>
    /// No clamp here. Values of zero or below call Die, which in mech mode never happens because
    /// Update keeps resetting human health to max.
    /// </summary>
    private void SetHumanHealth(int newHealth) {
        currentHumanHealth = newHealth;

        if (currentHumanHealth <= 0) {
            Die();
        }

        RM.ui.SetNewHumanHealth(currentHumanHealth, maxHumanHealth);
    }

    /// <summary>
    /// Ends the current life. Hell Rush marks the player dead and shows death with no restart or
    /// resurrection. In other Level Rushes the level time so far is added to the rush timer first.
    /// restartImmediately reloads the level. Otherwise an active resurrection portal revives the
    /// player, and failing that the player is marked dead with the killscreen mix.
    /// </summary>
    public void Die(bool restartImmediately = false, bool playRestartSound = false) {
        // Boost always stops first, so the loop sound and boost movement do not carry into death,
        // restart or resurrection.
        SetBoost(false);

        if (LevelRush.IsLevelRush()) {
            if (LevelRush.IsHellRush()) {
                _isAlive = false;
                RM.ui.OnPlayerDie();
                RM.drifter.OnPlayerDie();
                return;
            }

            // Only a positive level timer is added, so a death before the timer starts leaves the
            // rush time unchanged.
            if (Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds() > 0) {
                LevelRush.UpdateLevelRushTimerMicroseconds(Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds());
            }
        }

        RM.alertManager?.ClearAlert(false);

        if (restartImmediately) {
            if (playRestartSound) {
                AudioController.Play("UI_LEVEL_RESET", MainMenu.Instance().transform);
            }
            // Replays the current level, keeping whether it was opened from the archive.
            Singleton<Game>.Instance.PlayLevel(Singleton<Game>.Instance.GetCurrentLevel(), Singleton<Game>.Instance.IsLevelPlayedFromArchive(), true);
        }
        else if (_isAlive && resurrectionPortal.GetIsActive()) {
            resurrectionPortal.ResurrectPlayer();
        }
        else {
            // The guard means a second Die after death does not repeat the death UI, drifter call
            // or audio snapshot.
            if (_isAlive) {
                _isAlive = false;
                RM.ui.OnPlayerDie();
                RM.drifter.OnPlayerDie();
                Singleton<AudioMixController>.Instance.TransitionToSnapshot(AudioMixController.Snapshot.Killscreen, 0f);
            }
        }
    }

    public bool GetIsAlive() {
        return _isAlive;
    }

    /// <summary>
    /// Knocks the player out of the mech: invincibility is extended by knockoutInvincibilityTime on
    /// top of whatever remains, then the mode becomes Human.
    /// </summary>
    public void MechDie() {
        invincibilityTimer += knockoutInvincibilityTime;
        SetMode(PlayerMode.Human);
    }

    /// <summary>
    /// Called once per frame while touching a boost source. It adds boostRecoverySpeed scaled by
    /// frame time, capped at maxBoost; with a recovery speed of 30 at 60 fps that is 0.5 per frame.
    /// It also arms the auto-boost timer, which Update counts down.
    /// </summary>
    public void OnHitBooster() {
        if (!_isAlive) return;

        currentBoost += boostRecoverySpeed * Time.deltaTime;
        currentBoost = Mathf.Min(currentBoost, maxBoost);
        RM.ui.SetNewBoost(currentBoost, maxBoost);

        _autoBoost = true;
        _autoBoostTimer = _autoBoostEndTime;
    }

    #region mech abilities
    public float abilityJumpVelocity = 10f;

    public float abilityFlapVelocity = 6f;

    public float abilityKickbackVelocity = 10f;

    public float abilityDashTime = 1f;
    public float abilityDashSpeed = 10f;
    public float abilityDashEndVelocity = 5f;

    public float abilityFireballTime = 1f;
    public float abilityFireballSpeed = 10f;
    public float fireballTime = 4f;
    /// <summary>
    /// Declared but not read anywhere in this class.
    /// </summary>
    public Vector2 abilityFireballVelocityYMultiplier = new Vector2(2f,5f);
    public float abilityFireballEndVelocity = 5f;

    public float abilityShieldBashSpeed = 5f;
    public float abilityShieldBashTime = 0.35f;
    public float abilityShieldBashEndVelocity = 2f;

    public PlayerCardData.PassiveAbility GetPassiveAbility() {
        return currentPassiveAbility;
    }

    private bool _autoBoost = false;
    /// <summary>
    /// Auto-boost lasts this many seconds after the last booster contact; OnHitBooster resets the
    /// timer to it each time.
    /// </summary>
    private float _autoBoostEndTime = 0.1f;
    private float _autoBoostTimer = 0.1f;

    private float _fireballT = 0;
    public bool GetIsInFireball() {
        return _fireballMode;
    }
    /// <summary>
    /// Maps elapsed fireball time onto 0..1 between abilityFireballTime and fireballTime. With
    /// defaults 1 and 4, a timer of 2.5 gives 0.5 and anything up to 1 gives 0. The value 1 stored
    /// when the routine ends also maps to 0.
    /// </summary>
    public float GetFireballT() {
        return Mathf.InverseLerp(abilityFireballTime, fireballTime, _fireballT);
    }

    private bool _fireballMode = false;
    private Coroutine _fireballRoutine = null;
    /// <summary>
    /// Keeps the fireball state, sound and particles active for fireballTime seconds. Each grounded
    /// frame counts as a booster hit, so boost refills while sliding along the ground. While
    /// _fireballMode is true OnHit ignores damage.
    /// </summary>
    private IEnumerator FireballRoutine() {
        _fireballMode = true;
        AudioController.Play("ABILITY_FIREBALL");
        fireballParticles.Play();
        fireballTrailParticles.Play();
        float timer = 0;
        while (timer <= fireballTime) {
            timer += 1 * Time.deltaTime;

            _fireballT = timer;
            
            if (drifter.GetIsGrounded()) {
                OnHitBooster();
            }
            yield return null;
        }
        _fireballT = 1;

        fireballParticles.Stop();
        fireballTrailParticles.Stop();
        _fireballMode = false;
    }

    /// <summary>
    /// Restarting interrupts any earlier routine, stopping its sound and particles before a new one
    /// begins, so two fireball loops never overlap.
    /// </summary>
    private void StartFireball() {
        if (_fireballRoutine != null) {
            AudioController.Stop("ABILITY_FIREBALL");
            fireballParticles.Stop();
            fireballTrailParticles.Stop();
            StopCoroutine(_fireballRoutine);
        }
        _fireballRoutine = StartCoroutine(FireballRoutine());
    }
    #endregion

    //Timers
    private bool _isBoosting;

    /// <summary>
    /// Shared by every ReloadWeapon coroutine. Each start overwrites it, so a newer reload resets
    /// the countdown that any reload still looping also reads.
    /// </summary>
    private float weaponReloadTimer;
    /// <summary>
    /// Counts down in UpdateCards. Held fire shoots only once it is below zero, and FireCard resets
    /// it to the card's fireRate.
    /// </summary>
    private float shotTimer;

    private bool _bufferShot = false;
    /// <summary>
    /// Declared but not read anywhere in this class.
    /// </summary>
    private const float BUFFER_SHOT_THRESHOLD = 0.25f;

    /// <summary>
    /// Set by ReloadWeapon so a fire button held through a draw does not fire again until released.
    /// A card swap clears it, and it is also cleared once the reload ends with fire released or
    /// when fire is released.
    /// </summary>
    private bool _waitToStopFiring = false;

    /// <summary>
    /// Blocks firing at level start until a fresh press of the fire button is seen; exposed through
    /// LevelStartWaitToStopFiring.
    /// </summary>
    private bool _levelStartLevelStartWaitToStopFiring = false;

    /// <summary>
    /// Marks that the current press fired at least one shot, so only that release applies
    /// manualFireRate to shotTimer.
    /// </summary>
    private bool _shotOnDown = false;

    /// <summary>
    /// Edge latch for the swap axis: set after a swap and cleared once the axis returns to its dead
    /// zone, so holding the input swaps only once.
    /// </summary>
    private bool _swappedCard = false;

    private PlayerCardData.DiscardAbility m_lastDiscardAbility;
    public System.Action discardAction;
    private bool isDoingRaptureRoutine = false;
    /// <summary>
    /// Distance from the scan source used by RaptureRoutine to choose between killing through OnHit
    /// (nearer) and ForceDie (farther).
    /// </summary>
    private const float RAPTURE_LOD_DIST = 50f; // at max LOD the rapture will just snap enemies instead of running grow anim
    private Coroutine _raptureRoutine = null;
    /// <summary>
    /// Damageable categories RaptureRoutine collects when it starts.
    /// </summary>
    private BaseDamageable.DamageableType[] _rapturableDamageableTypes = new BaseDamageable.DamageableType[] {
        BaseDamageable.DamageableType.Enemy,
        BaseDamageable.DamageableType.Chest,
        BaseDamageable.DamageableType.Barrel,
        BaseDamageable.DamageableType.Decoration,
        BaseDamageable.DamageableType.Projectile
    };

    /// <summary>
    /// Per-frame driver. The restart check runs before the alive check so a dead player can still
    /// restart. Afterwards it handles the kill plane, invincibility, aiming UI for the card in slot
    /// 0, passive gravity, booster zones and the telefrag buffer. Then it runs either the mech
    /// branch (cards and boost) or the human branch (regen).
    /// </summary>
    void Update() {
        #region reset level action
        // Restart fires on button release, only while input is accepted, outside Hell Rush and
        // while the results screen is hidden.
        if (Singleton<GameInput>.Instance.GetButtonUp(GameInput.GameActions.Restart, GameInput.InputType.Game) && RM.GetAcceptInput() && !LevelRush.IsHellRush() && !MainMenu.Instance()._screenResults.GetIsVisible()) {
            Die(true, true);
        }
        #endregion

        if (!_isAlive) return;

        #region kill plane
        // Falling off the map while stomping first records the off-map stomp achievement, then
        // restarts like any other fall.
        if (transform.position.y < KILL_PLANE_HEIGHT) {
            if (drifter.GetIsStomping()) {
                if (!GameDataManager.saveData.playerAchievementData.offMapStomp) {
                    GameDataManager.saveData.playerAchievementData.offMapStomp = true;
                    GameDataManager.SaveGame();
                }
                Achievements.SyncOffMapStompAchievement();
            }

            Debug.Log("Fell below killplane");
            Die(true, true);
        }
        #endregion

        #region invincibility
        if (invincibilityTimer > 0) {
            isInvincible = true;
            invincibilityTimer -= 1 * Time.deltaTime;
            if (invincibilityTimer <= 0) {
                isInvincible = false;
            }
        }
        #endregion

        #region ziplining
        // Slot 0 is read once here and reused by the zipline and telefrag blocks; the fireball
        // block reads it again.
        PlayerCard card = deck?.GetCardInHand(0);
        if (deck != null && card != null && card.data.discardAbility == PlayerCardData.DiscardAbility.Zipline) {
            float ui_a = 1;
            ZiplinePoint zipPoint = GetZiplinePoint();
            // The UI stays fully visible up to ZIPLINE_MAX_DIST and fades out by 1.3 times that.
            // At 60 it is 1 and at 78 it is 0. A miss reports distance -1, which also gives 1.
            ui_a = TorvaBexEasing.Ease(1, 0, Mathf.InverseLerp(ZIPLINE_MAX_DIST, 60 * 1.3f, zipPoint.distance), TorvaBexEasing.EaseType.EaseOutQuint);
            RM.ui.SetZiplineUI(true, zipPoint.hasValidPoint, ui_a, Mathf.InverseLerp(0, ZIPLINE_MAX_DIST, zipPoint.distance), zipPoint.distance, zipPoint.point);

            // isNewPoint is true only on the frame a valid point first appears, so the target
            // sound plays once per acquisition.
            if (zipPoint.isNewPoint) {
                AudioController.Play("WEAPON_ROCKETLAUNCHER_TARGET");
            }
        }
        else {
            // Reset while no zipline card is held, so picking one up while already aiming at a
            // valid point still counts as a new point.
            _lastZiplinePointWasValid = false;
            RM.ui.SetZiplineUI(false, false, 0);
        }
        #endregion

        #region telefragging
        if (deck != null && card != null && (card.data.discardAbility == PlayerCardData.DiscardAbility.Telefrag || card.data.discardAbility == PlayerCardData.DiscardAbility.Rapture)) {
            TelefragTarget target = GetTelefragTarget();
            float ui_a = 1;
            // With no target the distance is measured from the world origin instead.
            float dist = Vector3.Distance(target != null ? target.damageable.transform.position : Vector3.zero, playerCamera.PlayerCam.transform.position);
            // Fades the telefrag UI with distance: 1 at 150 or closer, 0 at 500, and 0.5 at 325.
            ui_a = Mathf.InverseLerp(TELEFRAG_MAX_DIST, 150, dist);
            RM.ui.SetTelefragUI(true, target != null, ui_a);

            if (target != null && target.newTarget) {
                AudioController.Play("WEAPON_BOOKOFLIFE_TARGET");
            }
        }
        else {
            RM.ui.SetTelefragUI(false, false, 0);
        }
        #endregion

        #region fireballing
        if (deck != null && deck.GetCardInHand(0) != null && deck.GetCardInHand(0).data.discardAbility == PlayerCardData.DiscardAbility.Fireball) {
            RM.ui.SetFireballUI(true);
        }
        else {
            RM.ui.SetFireballUI(false);
        }
        #endregion

        #region stomp stuff
        // Left running below zero; GetIsInStompAfterglow only checks that it is positive.
        _stompAfterglowTimer -= 1 * Time.deltaTime;
        #endregion

        #region passive abilities
        if (currentPassiveAbility == PlayerCardData.PassiveAbility.LowGravity) {
            drifter.SetGravityOverride(passiveLowGravityValue);
        } else {
            drifter.SetGravityOverride(0);
        }
        #endregion

        #region bonus boost zones
        RaycastHit hit;
        // Only while airborne: a downward ray within bonusBoostCheckDistance that hits a
        // Boost-tagged collider counts as touching a booster.
        if (!drifter.GetIsGrounded() && Physics.Raycast(transform.position, -Vector3.up, out hit, bonusBoostCheckDistance) && hit.collider.gameObject != null && hit.collider.CompareTag("Boost")) {
            OnHitBooster();
        }
        #endregion

        #region telefragging + stomping

        // Ages the remembered telefrag target every frame so the buffer in GetTelefragTarget
        // expires after TELEFRAG_TARGET_BUFFER.
        UpdateTelefragTarget();

        #endregion

        // The player camera is reset to the full viewport every frame.
        Rect screenRect = new Rect(0, 0, 1, 1);
        if (currentMode == PlayerMode.Mech) {
            UpdateCards();
            //update boost
            if (currentBoost > 0) {
                SetBoost(true);

                if (_autoBoost) {
                    _autoBoostTimer -= 1 * Time.deltaTime;
                    if (_autoBoostTimer <= 0) {
                        _autoBoost = false;
                    }
                }
            }
            else {
                if (_isBoosting) {
                    SetBoost(false);
                    _isBoosting = false;
                    drifter.SetMovementType(FirstPersonDrifter.MovementType.MechWalk);
                    RM.ui.SetUsingBoost(false);
                    RM.ui.SetNewBoost(currentBoost, maxBoost);
                }
            }

            if (_isBoosting) {
                // Consumption is not clamped at zero, so boost can go slightly negative on the
                // last frame; the check above then turns boost off next frame.
                currentBoost -= boostConsumptionSpeed * Time.deltaTime;
                RM.ui.SetNewBoost(currentBoost, maxBoost);
            }

            // Human health is pinned to full in the mech, so damage to it only ever matters on
            // foot.
            SetHumanHealth(maxHumanHealth);
            RM.ui.SetNewHumanHealth(currentHumanHealth, maxHumanHealth);
        }
        else if (currentMode == PlayerMode.Human) {
            // Human-mode regen: regen holds at regenMax until regenTimer falls below it, then
            // drops with the timer, and mech health refills once it reaches zero. With regenMax
            // 10, a delay of 2 and regenSpeed 1, health refills 12 seconds after leaving the mech.
            // The refill repeats every frame after that.
            if (hasBeenInsideMechOnce) {
                regen = Mathf.Min(regenTimer, regenMax);
                regenTimer -= regenSpeed * Time.deltaTime;
                if (regen <= 0) {
                    Debug.Log("REGEN READY");
                    SetHealth(maxHealth);
                    RM.ui.SetNewHealth(currentHealth, maxHealth);
                }
            }
            else {
                regenTimer = regenMax + delayBeforeRegen;
            }
        }

        playerCamera.PlayerCam.rect = screenRect;
    }

    /// <summary>
    /// Switches the boost state, the loop audio, the UI flag and, in mech mode only, the drifter
    /// movement type and boost flag. In human mode only the audio and UI change.
    /// </summary>
    private void SetBoost(bool on) {
        if (on) {
            // Starting fresh always plays the loop. While already boosting it only replays if the
            // loop stopped, so calling this every frame does not restart the sound.
            if (!_isBoosting) {
                AudioBoostLoop.Play(0);
            }
            else {
                if (!AudioBoostLoop.IsPlaying()) {
                    AudioBoostLoop.Play(0);
                }
            }
            _isBoosting = true;
            RM.ui.SetUsingBoost(_isBoosting);

            if (currentMode == PlayerMode.Mech) {
                drifter.SetMovementType(FirstPersonDrifter.MovementType.MechBoost);
                drifter.SetBoost(true);
            }
        } else {
            AudioBoostLoop.Stop();
            _isBoosting = false;
            RM.ui.SetUsingBoost(_isBoosting);

            if (currentMode == PlayerMode.Mech) {
                drifter.SetMovementType(FirstPersonDrifter.MovementType.MechWalk);
                drifter.SetBoost(false);
            }
            RM.ui.SetNewBoost(currentBoost, maxBoost);
        }
    }

    /// <summary>
    /// Selects which time ReloadWeapon waits: swaps and quick draws use the card's cardSwapTime,
    /// draws use cardDrawTime, and a shuffle uses the deck rules' shuffleTime.
    /// </summary>
    private enum ReloadType {
        CardSwap,
        CardDraw,
        Shuffle,
        CardQuickDraw
    };

    /// <summary>
    /// Syncs everything that depends on the card in slot 0: the ammo display, card UI, muzzle
    /// flash, crosshair and the passive ability. It assumes the hand has a card in slot 0.
    /// </summary>
    public void SetPlayerCards(bool onPickup = false, PlayerCardData cardData = null) {
        RM.ui.UpdateCardAmmo(deck.GetCardInHand(0), true);
        RM.ui.UpdateCardUI(deck, onPickup, cardData);
        muzzleFlashController.SetNewCard(deck.GetCardInHand(0).data);
        RM.ui.SetNewCardForCrosshair(deck.GetCardInHand(0).data);
        //set passive
        currentPassiveAbility = deck.GetCardInHand(0).data.passiveAbility;
    }

    public bool LevelStartWaitToStopFiring {
        get { return _levelStartLevelStartWaitToStopFiring; }
        set { _levelStartLevelStartWaitToStopFiring = value; }
    }

    /// <summary>
    /// Mech-mode card input, run from Update. It ticks every card in hand and shows overheat, then
    /// handles held fire, fire release, swap and alt-fire discard. The shotTimer countdown comes
    /// last. Nothing past the overheat display runs while telefragging.
    /// </summary>
    void UpdateCards() {

        for (int i = 0; i < deck.GetHandCount(); i++) {
            deck.GetCardInHand(i).Update();
        }

        if (deck.GetCardInHand(0) != null) {
            RM.ui.SetNewOverheatAmount(deck.GetCardInHand(0).GetOverheatAmount(), deck.GetCardInHand(0).data);
        }
        else {
            RM.ui.SetNewOverheatAmount(0, null);
        }

        if (RM.drifter.GetIsTelefragging()) return;

        bool canSwap = true;

        var m_gameInput = Singleton<GameInput>.Instance;

        // A fresh press clears the level-start block, and the fire check below can then shoot on
        // the same frame.
        if (_levelStartLevelStartWaitToStopFiring && Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Game)) {
            _levelStartLevelStartWaitToStopFiring = false;
        }

        // Releasing fire resets the spread index, so the next burst starts again at the beginning
        // of _bulletSpread.
        if (!Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.FireCard, GameInput.InputType.Game)) {
            _bulletsFiredThisBurst = 0;
        }
        if (!_levelStartLevelStartWaitToStopFiring) {
            if (Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.FireCard, GameInput.InputType.Game) && RM.GetAcceptInput() && !_waitToStopFiring) {
                // Passive cards never fire; the return also skips swap, discard and the shot timer
                // for this frame.
                if (deck.GetCardInHand(0).data.cardType == PlayerCardData.Type.SpecialPassive) return;

                if (!_isWeaponReloading && shotTimer < 0) {
                    if (deck.GetCardInHand(0).currentAmmo > 0) {
                        // FireCard returns false when the card was used up or its ability failed;
                        // that blocks the alt-fire discard for the rest of this frame.
                        canSwap = FireCard(0);
                        _shotOnDown = true;
                    }
                    _bufferShot = false;
                }
            } else if (m_gameInput.GetButtonUp(GameInput.GameActions.FireCard, GameInput.InputType.Game) && RM.GetAcceptInput()) {
                if (deck.GetCardInHand(0).data.cardType == PlayerCardData.Type.SpecialPassive) return;

                if (!_isWeaponReloading && _shotOnDown) {
                    // On release after a shot, the delay before the next shot becomes
                    // manualFireRate, replacing the fireRate delay FireCard set.
                    shotTimer = deck.GetCardInHand(0).data.manualFireRate;
                }
                _shotOnDown = false;
                _waitToStopFiring = false;
            }
        }
        if (!_swappedCard && Mathf.Abs(m_gameInput.GetAxis(GameInput.GameActions.SwapCard, GameInput.InputType.Game)) > 0.01f && RM.GetAcceptInput()) {
            if (!_isWeaponReloading) {
                // Swaps only when not reloading and when the deck accepts the cycle. A swap resets
                // the spread index and starts a swap reload, which does not wait for fire to be
                // released.
                if (deck.CycleHand(1)) {
                    _bulletsFiredThisBurst = 0;
                    _swappedCard = true;
                    SetPlayerCards();
                    StartCoroutine(ReloadWeapon(ReloadType.CardSwap));
                }
            }
        }
        else if (Mathf.Abs(m_gameInput.GetAxis(GameInput.GameActions.SwapCard, GameInput.InputType.Game)) <= 0.01f) {
            _swappedCard = false;
        }

        if (canSwap && m_gameInput.GetButtonDown(GameInput.GameActions.FireCardAlt, GameInput.InputType.Game) && RM.GetAcceptInput()) {

            // Consumable cards apply their effect first; UseDiscardAbility then decides whether
            // the card is spent.
            if (deck.GetCardInHand(0).data.discardAbility == PlayerCardData.DiscardAbility.Consumable) {
                DoConsumable(deck.GetCardInHand(0).data.consumableType);
            }

            UseDiscardAbility(0);
        }

        //shot timer
        shotTimer -= 1 * Time.deltaTime;

        if (_bufferShot) {
            Debug.Log("using a buffered shot");
            if (deck.GetCardInHand(0).currentAmmo > 0) {
                FireCard(0);
            }
            _bufferShot = false;
        }
    }

    /// <summary>
    /// Convenience overload that discards the card at the given hand index using its normal discard
    /// ability.
    /// </summary>
    private bool UseDiscardAbility(int cardInhHandIndex) {
        PlayerCardData data = deck.GetCardInHand(cardInhHandIndex).data;
        return UseDiscardAbility(data, cardInhHandIndex);
    }

    /// <summary>
    /// Decides whether an ability can be used now, then uses it. Telefrag needs a target, Zipline a
    /// valid point, Stomp no stomp in progress and Miracle LevelRush permission, and None always
    /// fails. A level that locks this card's discard also blocks it. On success the card is
    /// discarded if discardOnSuccess is set and the ability runs; on failure the card shakes and a
    /// fail sound plays.
    /// </summary>
    private bool UseDiscardAbility(PlayerCardData data, int cardInHandIndex, bool discardOnSuccess = true, bool useSpecialAbility = false) {
        bool playAbility = false;
        PlayerCardData.DiscardAbility useAbility = data.discardAbility;
        // FireCard uses this path for SpecialAbility cards, passing useSpecialAbility and no
        // discard, so firing runs specialAbility while the card stays in hand.
        if (useSpecialAbility) {
            useAbility = data.specialAbility;
        }
        if (useAbility == PlayerCardData.DiscardAbility.Telefrag) {
            playAbility = GetTelefragTarget() != null;
        }
        else if (useAbility == PlayerCardData.DiscardAbility.Zipline) {
            playAbility = GetZiplinePoint().hasValidPoint;
        }
        else if (useAbility == PlayerCardData.DiscardAbility.Stomp) {
            playAbility = !drifter.GetIsStomping();
        }
        else if (useAbility == PlayerCardData.DiscardAbility.Miracle) {
            playAbility = LevelRush.CanUseMiracle();
        }
        else if (useAbility != PlayerCardData.DiscardAbility.None) {
            playAbility = true;
        }

        if (playAbility) {
            LevelData ld = Singleton<Game>.Instance.GetCurrentLevel();
            if (ld != null) {
                // Check if the card is locked
                if(ld.GetIsDiscardLocked(data)) {
                    playAbility = false;
                    RM.ui.cardHUDUI.TryDiscard();
                }
            }
        }

        if (playAbility) {
            if (discardOnSuccess) {
                // The UI discard effect reads slot 0 while the deck removes cardInHandIndex; both
                // are 0 from the shown callers.
                RM.ui.OnDiscardAbility(deck.GetCardInHand(0));
                deck.OnPlayedCard(cardInHandIndex, 0, true);
                // A miracle leaves FISTS in hand, added before the UI resync.
                if (useAbility == PlayerCardData.DiscardAbility.Miracle) {
                    OnPickupCard(Singleton<Game>.Instance.GetGameData().GetCard("FISTS"));
                }
                SetPlayerCards();
                StartCoroutine(ReloadWeapon(ReloadType.CardQuickDraw));
            }
            DoDiscardAbility(useAbility);
        }
        else {
            RM.ui.ShakeUICard(deck.GetCardInHand(cardInHandIndex));
            AudioController.Play("CARD_DISCARD_FAIL");
        }

        return playAbility;
    }

    /// <summary>
    /// Stores the new sidearm in save data, then rebuilds the deck from scratch. Old UI cards are
    /// deleted first so the new deck's cards do not stack on top of them. Saving is optional for
    /// callers that batch saves.
    /// </summary>
    public void ChangeSidearm(string newSidearm, bool saveGame = true) {
        GameDataManager.saveData.currentSidearm = newSidearm;

        RM.ui.DeleteUICards();
        deck = new PlayerCardDeck();
        deck.Initialize();
        SetPlayerCards();
        StartCoroutine(ReloadWeapon(ReloadType.CardDraw));

        if (saveGame) GameDataManager.SaveGame();
    }

    public PlayerCardData.DiscardAbility GetLastDiscardAbility() {
        return m_lastDiscardAbility;
    }

    /// <summary>
    /// Performs an ability's effect. It records the ability and calls any subscribed discardAction
    /// before dispatching on type. It does not check whether the ability can be used, which is left
    /// to UseDiscardAbility.
    /// </summary>
    public void DoDiscardAbility(PlayerCardData.DiscardAbility ability) {
        m_lastDiscardAbility = ability;
        if (discardAction != null) discardAction.Invoke();

        if (ability == PlayerCardData.DiscardAbility.Jump) {
            RM.drifter.ForceJump(abilityJumpVelocity);
            AudioController.Play("ABILITY_DOUBLEJUMP");
            doubleJumpParticles.Play();
        }
        else if (ability == PlayerCardData.DiscardAbility.Flap) {
            RM.drifter.ForceFlap(abilityFlapVelocity);
        }
        else if (ability == PlayerCardData.DiscardAbility.Freeze) {
            PlayerCard c = new PlayerCard();
            c.data = cardAbilityFreeze;
            FireCard(c);
        }
        else if (ability == PlayerCardData.DiscardAbility.Bomb) {
            ProjectileBase p = ProjectileBase.CreateProjectile("Projectiles/ProjectileBomb", playerCamera.PlayerCam.transform.position, playerCamera.PlayerCam.transform.forward, null);
            // Bomb, Mine and Rocket each tag their projectile with _bulletId and record it to the
            // ghost recorder as the Mine bullet type before advancing the id.
            RM.ghostRecorder.RecordFireAbility(GhostBullet.GhostBulletType.Mine, _bulletId);
            p.SetId(_bulletId);
            _bulletId++;

            AudioController.Play("WEAPON_BOMB_FIRE");
        }
        else if (ability == PlayerCardData.DiscardAbility.Mine) {
            ProjectileBase p = ProjectileBase.CreateProjectile("Projectiles/ProjectileMine", playerCamera.PlayerCam.transform.position, playerCamera.PlayerCam.transform.forward, null);
            RM.ghostRecorder.RecordFireAbility(GhostBullet.GhostBulletType.Mine, _bulletId);
            p.SetId(_bulletId);
            _bulletId++;
            AudioController.Play("WEAPON_BOMB_FIRE");
        }
        else if (ability == PlayerCardData.DiscardAbility.Rocket) {
            ProjectileBase p = ProjectileBase.CreateProjectile("Projectiles/ProjectileRocketFast", playerCamera.PlayerCam.transform.position, playerCamera.PlayerCam.transform.forward, null);
            RM.ghostRecorder.RecordFireAbility(GhostBullet.GhostBulletType.Mine, _bulletId);
            p.SetId(_bulletId);
            _bulletId++;
            AudioController.Play("WEAPON_BOMB_FIRE");
        }
        else if (ability == PlayerCardData.DiscardAbility.Dash) {
            // Dash uses the camera parent's forward, while Fireball uses the camera's own forward.
            Vector3 player_forward = playerCamera.PlayerCam.transform.parent.forward;
            RM.drifter.ForceDash(abilityDashSpeed, abilityDashTime, player_forward, player_forward * abilityDashEndVelocity);
        }
        else if (ability == PlayerCardData.DiscardAbility.ShieldBash) {
            Vector3 player_forward = playerCamera.PlayerCam.transform.parent.forward;
            RM.drifter.ForceDash(abilityShieldBashSpeed, abilityShieldBashTime, player_forward, player_forward * abilityShieldBashEndVelocity);
        }
        else if (ability == PlayerCardData.DiscardAbility.Stomp) {
            RM.drifter.ForceStomp();
        }
        else if (ability == PlayerCardData.DiscardAbility.Kickback) {
            PlayerCard c = new PlayerCard();
            c.data = cardAbilityKickback;
            FireCard(c);
            DoKickbackAbility();
        }
        else if (ability == PlayerCardData.DiscardAbility.Backfire) {
            DoBackfireAbility();
        }
        else if (ability == PlayerCardData.DiscardAbility.Fireball) {
            DoFireballAbility();
        }
        else if (ability == PlayerCardData.DiscardAbility.Stun) {
            // Stuns every Enemy in the scene that can be stunned, regardless of distance, then
            // flashes the screen white.
            Enemy[] enemies = FindObjectsOfType<Enemy>();
            for (int i = 0; i < enemies.Length; i++) {
                if (enemies[i].canBeStunned) {
                    enemies[i].SetState(Enemy.State.Stunned);
                }
            }
            RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.white, 0.6f);
            AudioController.Play("MECH_STUN");
        }
        else if(ability == PlayerCardData.DiscardAbility.Resurrect)
        {
            resurrectionPortal.SpawnPortal(transform.position, playerCamera.PlayerCam.transform.eulerAngles);
        }
        else if (ability == PlayerCardData.DiscardAbility.PoisonBoost) {
            // PoisonBoost starts only the fireball state and effects, without the dash that
            // DoFireballAbility adds.
            StartFireball();
        }
        else if (ability == PlayerCardData.DiscardAbility.Zipline) {
            RM.drifter.DoZipline(transform.position, GetZiplinePoint());
        }
        else if (ability == PlayerCardData.DiscardAbility.Telefrag) {
            // UseDiscardAbility has just confirmed a target exists. When it came from the short
            // buffer, the remembered camera Y angle is passed to the look controller before the
            // telefrag.
            TelefragTarget target = GetTelefragTarget();

            if(target.wasPreviousTarget) {
                RM.drifter.mouseLookX.SetRotationX(_lastTelefragTargetCameraDirection.y);
            }

            RM.drifter.Telefrag(target.damageable);

            // Every telefrag then hands over a RAPTURE card, bypassing the alive check in
            // OnPickupCard.
            DoCardPickup(Singleton<Game>.Instance.GetGameData().GetCard("RAPTURE"));
        }
        else if (ability == PlayerCardData.DiscardAbility.Rapture) {
            AudioController.Play("RAPTURE");
            RM.scannerEffect.OnRapture();
            // A new rapture replaces any routine still running.
            if(_raptureRoutine != null) {
                StopCoroutine(_raptureRoutine);
            }
            _raptureRoutine = StartCoroutine(RaptureRoutine());
        }
        else if(ability == PlayerCardData.DiscardAbility.Miracle) {
            LevelRush.UseMiracle();
            MainMenu.Instance().SetState(MainMenu.State.Miracle, true, true, false, false);
            AudioController.Play("MIRACLE_START");
        }
    }

    public bool GetIsDoingRaptureRoutine() {
        return isDoingRaptureRoutine;
    }

    /// <summary>
    /// Kills rapturable objects as the scanner effect's area reaches them. It snapshots the
    /// candidates, waits a frame, removes every CardPickup component, and waits again. Each frame
    /// after that it kills live candidates inside the scan area. It repeats until a pass finds no
    /// live candidate left outside the area. Bosses of type bossBasic and inactive objects are
    /// skipped.
    /// </summary>
    private IEnumerator RaptureRoutine() {
        isDoingRaptureRoutine = true;
        //same as scannerEffect
        var damageableList = ObjectManager.Instance.GetDamageablesOfType(_rapturableDamageableTypes);

        yield return null;

        //delete all cards and ammo, because the player might be able to collect cards through the shockwave
        CardPickup[] cards = FindObjectsOfType<CardPickup>();
        foreach (var card in cards) {
            Destroy(card);
        }

        yield return null;

        //Rapture everything in range
        bool hasDamageablesToDestroy = true;
        while (hasDamageablesToDestroy) {
            hasDamageablesToDestroy = false;
            for (int i = 0; i < damageableList.Count; i++) {
                if (damageableList[i] != null && damageableList[i].gameObject.activeInHierarchy && damageableList[i].GetIsAlive() &&
                    damageableList[i].GetEnemyType() != Enemy.Type.bossBasic) {
                    //within the radius so rapture
                    if (RM.scannerEffect.GetIsWithinScanArea(damageableList[i].transform.position)) {
                        //rapture override behaviour
                        damageableList[i].dropsCard = null;

                        if (damageableList[i].GetDamageableType() == BaseDamageable.DamageableType.Enemy) {
                            RM.exploder.EnemyDieIcon(damageableList[i].transform.position);
                        }
                        RM.exploder.Rapture(damageableList[i].transform.position);

                        //if close enough to the player the rapture is only an instant kill: this saves performance otherwise its a crazy amount of shader props
                        if(RM.scannerEffect.GetDistanceFromSource(damageableList[i].transform.position) < RAPTURE_LOD_DIST) {
                            // Nearer than RAPTURE_LOD_DIST it deals exactly the object's remaining
                            // health; farther away ForceDie is used.
                            damageableList[i].OnHit(transform.position, damageableList[i].CurrentHealth);
                        }
                        else {
                            damageableList[i].ForceDie();
                        }
                    }
                    //not in the range
                    else {
                        hasDamageablesToDestroy = true;
                    }
                }
            }
            yield return null;
        }

        isDoingRaptureRoutine = false;
    }

    private bool _lastZiplinePointWasValid = false;
    private const float ZIPLINE_MAX_DIST = 60f;
    public LayerMask ziplineLayerMask;
    /// <summary>
    /// Result of the zipline aim ray. distance is -1 on a miss, hasValidPoint needs a hit within
    /// ZIPLINE_MAX_DIST, and isNewPoint marks the first valid frame.
    /// </summary>
    public struct ZiplinePoint {
        public bool hasValidPoint;
        public Vector3 point;
        public BaseDamageable damageable;
        public float distance;

        public bool isNewPoint;
    }
    /// <summary>
    /// Casts from the viewport centre against ziplineLayerMask, ignoring triggers, out to four
    /// times ZIPLINE_MAX_DIST. A hit at 100 is reported with its distance for the UI but is not
    /// valid. The edge-detect state persists between calls, so polling every frame from Update is
    /// what makes isNewPoint meaningful.
    /// </summary>
    private ZiplinePoint GetZiplinePoint() {
        ZiplinePoint point = new ZiplinePoint();

        Vector3 screenPoint = new Vector3(0.5f, 0.5f, 0.5f);
        Ray ray = playerCamera.cam.ViewportPointToRay(screenPoint);
        Debug.DrawRay(ray.origin, ray.direction * (ZIPLINE_MAX_DIST * 12), Color.red, 0.2f);

        RaycastHit raycastHit;
        if (Physics.Raycast(ray, out raycastHit, ZIPLINE_MAX_DIST * 4, ziplineLayerMask, QueryTriggerInteraction.Ignore)) {
            point.damageable = raycastHit.collider.gameObject.GetComponent<BaseDamageable>();
            point.point = raycastHit.point;
            point.hasValidPoint = (raycastHit.distance <= ZIPLINE_MAX_DIST);
            point.distance = raycastHit.distance;
        }
        else {
            point.point = Vector3.zero;
            point.hasValidPoint = false;
            point.distance = -1;
        }

        if (point.hasValidPoint && !_lastZiplinePointWasValid) {
            point.isNewPoint = true;
        }

        _lastZiplinePointWasValid = point.hasValidPoint;

        return point;
    }

    private const float TELEFRAG_MAX_DIST = 500f;
    public LayerMask telefragLayerMask;
    /// <summary>
    /// Telefrag lock result. wasPreviousTarget marks a target served from the short buffer or
    /// matching the last target, and newTarget marks a change of target that should play the lock
    /// sound.
    /// </summary>
    private class TelefragTarget {
        public BaseDamageable damageable;
        public bool wasPreviousTarget;
        public bool newTarget;
        public TelefragTarget(BaseDamageable newDamageable, bool previousTarget, bool isNewTarget) {
            damageable = newDamageable;
            wasPreviousTarget = previousTarget;
            newTarget = isNewTarget;
        }
        public TelefragTarget() {
            damageable = null;
            wasPreviousTarget = false;
            newTarget = false;
        }
    }

    private BaseDamageable _lastTelefragTarget = null;
    private Vector3 _lastTelefragTargetCameraDirection = Vector3.zero;
    /// <summary>
    /// Seconds a telefrag target survives after the aim leaves it; UpdateTelefragTarget drops it
    /// once the timer reaches this.
    /// </summary>
    private const float TELEFRAG_TARGET_BUFFER = 0.25f;
    private float _telefragBufferTimer = 0;

    /// <summary>
    /// Ages the buffer timer until it reaches the limit, then clears the remembered target on each
    /// frame until GetTelefragTarget resets the timer.
    /// </summary>
    private void UpdateTelefragTarget() {
        if (_telefragBufferTimer >= TELEFRAG_TARGET_BUFFER) {
            _lastTelefragTarget = null;
        }
        else {
            _telefragBufferTimer += 1 * Time.deltaTime;
        }
    }

    /// <summary>
    /// Fixed buffer for the fence check; only the count of hits is used, so five slots are enough
    /// to detect any fence.
    /// </summary>
    private RaycastHit[] telefragHits = new RaycastHit[5];
    /// <summary>
    /// Chooses a telefrag target. A dead remembered target is dropped first, as is a shielded
    /// bossBasic. With an assist-highlighted target, only that target is considered, and it is
    /// rejected if a fence blocks the line. Otherwise a centre ray up to TELEFRAG_MAX_DIST is
    /// tested. A miss, or a hit with no damageable, falls back to the remembered target while the
    /// buffer lasts. Allowed types are enemies, barrels, chests, crystals and environment portals,
    /// excluding any that drops a lore card.
    /// </summary>
    private TelefragTarget GetTelefragTarget() {
        if (_lastTelefragTarget != null && !_lastTelefragTarget.GetIsAlive()) {
            _lastTelefragTarget = null;
        }
        if (_lastTelefragTarget != null && _lastTelefragTarget.GetEnemyType() == Enemy.Type.bossBasic) {
            if (_lastTelefragTarget.GetComponent<EnemyBoss>().GetShield()) {
                _lastTelefragTarget = null;
            }
        }

        Vector3 lockOnRay = new Vector3(0.5f, 0.5f, 0.5f);
        Ray ray = playerCamera.PlayerCam.ViewportPointToRay(lockOnRay);
        Debug.DrawRay(ray.origin, ray.direction * 60, Color.red, 0.2f);

        RaycastHit raycastHit;

        if (m_targetAssist.GetHighlightedTarget() != null) {
            if (Physics.RaycastNonAlloc(new Ray(playerCamera.transform.position, m_targetAssist.GetHighlightedTarget().Center - playerCamera.transform.position)
                , telefragHits, Vector3.Distance(m_targetAssist.GetHighlightedTarget().Center, playerCamera.transform.position), forcefieldLayerMask) <= 0) {
                BaseDamageable highlightedDamageable = m_targetAssist.GetHighlightedTarget().GetBaseDamageable();
                if (highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.Enemy || highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.Barrel || highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.Chest
                    || highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.Crystal || highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.CrystalExplosive || highlightedDamageable.GetDamageableType() == BaseDamageable.DamageableType.EnvironmentPortal) {
                    if (highlightedDamageable.dropsCard == null || highlightedDamageable.dropsCard.consumableType != PlayerCardData.ConsumableType.LoreCollectible) {
                        bool newTarget = (_lastTelefragTarget != highlightedDamageable);
                        _lastTelefragTarget = highlightedDamageable;
                        _telefragBufferTimer = 0;
                        // Stores the camera angles at lock time so a buffered telefrag can restore
                        // them.
                        _lastTelefragTargetCameraDirection = playerCamera.PlayerCam.transform.rotation.eulerAngles;
                        return new TelefragTarget(highlightedDamageable, !newTarget, newTarget);
                    }
                }
            }
            // With a highlight present the centre ray is never tried, so a blocked or disallowed
            // highlight yields no target at all.
            return null;
        }
        if (Physics.Raycast(ray, out raycastHit, TELEFRAG_MAX_DIST, telefragLayerMask, QueryTriggerInteraction.Ignore)) {
            BaseDamageable damageable = raycastHit.collider.GetComponent<BaseDamageable>();
            if (damageable) {
                if (damageable.GetDamageableType() == BaseDamageable.DamageableType.Enemy || damageable.GetDamageableType() == BaseDamageable.DamageableType.Barrel || damageable.GetDamageableType() == BaseDamageable.DamageableType.Chest
                    || damageable.GetDamageableType() == BaseDamageable.DamageableType.Crystal || damageable.GetDamageableType() == BaseDamageable.DamageableType.CrystalExplosive || damageable.GetDamageableType() == BaseDamageable.DamageableType.EnvironmentPortal) {
                    if (damageable.dropsCard == null || damageable.dropsCard.consumableType != PlayerCardData.ConsumableType.LoreCollectible) {
                        bool newTarget = _lastTelefragTarget == null || _lastTelefragTarget != damageable;
                        _lastTelefragTarget = damageable;
                        _telefragBufferTimer = 0;
                        _lastTelefragTargetCameraDirection = playerCamera.PlayerCam.transform.rotation.eulerAngles;
                        return new TelefragTarget(damageable, false, newTarget);
                    }
                }
                return null;
            }
            else if(_lastTelefragTarget != null && _telefragBufferTimer < TELEFRAG_TARGET_BUFFER) {
                return new TelefragTarget(_lastTelefragTarget, true, false);
            }
            else {
                return null;
            }
        }
        else if (_lastTelefragTarget != null && _telefragBufferTimer < TELEFRAG_TARGET_BUFFER) {
            return new TelefragTarget(_lastTelefragTarget, true, false);
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Applies a consumable effect. BoostUp sets boost to twice maxBoost, which Update then drains.
    /// Health refills mech health. Lore and Gift collectibles update money, gifts and save data,
    /// and outside sidequests they also mark the level's collectible and count achievements.
    /// Suicide zeroes health, stomps and dies. Ammo refills a card, and ExtractionItem notifies the
    /// scene's encounter.
    /// </summary>
    public void DoConsumable(PlayerCardData.ConsumableType consumableType, int optionalInt = -1, string optionalString = "") {
        if (!_isAlive) return;

        Debug.Log("Used consumable");
        if (consumableType == PlayerCardData.ConsumableType.BoostUp) {
            currentBoost = maxBoost * 2f;
            RM.ui.SetNewBoost(currentBoost, maxBoost);
        }
        else if (consumableType == PlayerCardData.ConsumableType.Health) {
            currentHealth = maxHealth;
            RM.ui.SetNewHealth(currentHealth, maxHealth);
            AudioController.Play("WEAPON_HEALTHUP_FIRE");
            RM.ui.OnHealthUp();
        }
        else if (consumableType == PlayerCardData.ConsumableType.LoreCollectible) {
            GameDataManager.saveData.ModifyMoneyLore(optionalInt, true);
            if (!Singleton<Game>.Instance.GetCurrentLevel().isSidequest) {
                GameDataManager.levelStats[Singleton<Game>.Instance.GetCurrentLevel().levelID].SetCollectibleFound();
                GameDataManager.SaveLevelStats();

                Achievements.IncrementCollectibles(true);
                Achievements.Sync100PercentAchievement();
            }
		}
        else if (consumableType == PlayerCardData.ConsumableType.GiftCollectible) {
            GameDataManager.OnGiftCollect(optionalString);
            GameDataManager.OnCollectibleCollect(Singleton<Game>.Instance.GetCurrentLevel());
            if (!Singleton<Game>.Instance.GetCurrentLevel().isSidequest) {
                GameDataManager.levelStats[Singleton<Game>.Instance.GetCurrentLevel().levelID].SetCollectibleFound();
                GameDataManager.SaveLevelStats();

                Achievements.IncrementCollectibles(true);
                Achievements.Sync100PercentAchievement();
            }
            GameDataManager.SaveGame();
        }
        else if (consumableType == PlayerCardData.ConsumableType.Suicide) {
            currentHealth = 0;
            RM.ui.SetNewHealth(currentHealth, maxHealth);
            // The stomp runs before Die, while the player is still alive, since DoStompAbility
            // returns early once the player is dead.
            DoStompAbility();
            Die();
        } else if (consumableType == PlayerCardData.ConsumableType.Ammo) {
            OnCollectAmmo();
        } else if(consumableType == PlayerCardData.ConsumableType.ExtractionItem) {
            FindObjectOfType<EnemyEncounter>().OnCollectExtractionItem();
        }
    }

    /// <summary>
    /// Adds one clipSize of ammo. With GS.ammoCardsPrioritizeGuns it goes to the first hand card
    /// that is not KATANA, FISTS or RAPTURE, with an error and no refill if none exists. Otherwise
    /// it goes to the card in slot 0, whatever it is.
    /// </summary>
    public void OnCollectAmmo() {
        if (GS.ammoCardsPrioritizeGuns) {
            PlayerCard c = null;
            bool isCurrentCard = false;
            for (int i = 0; i < deck.GetCurrentHand().Count; i++) {
                if (deck.GetCurrentHand()[i].data.cardID != "KATANA" && deck.GetCurrentHand()[i].data.cardID != "FISTS" && deck.GetCurrentHand()[i].data.cardID != "RAPTURE") {
                    c = deck.GetCurrentHand()[i];
                    isCurrentCard = (i == 0);
                    break;
                }
            }
            if (c == null) {
                Debug.LogError("Couldn't find a card to fill with ammo.");
                return;
            }

            c.currentAmmo += c.data.clipSize;
            RM.ui.OnCollectAmmo(c);
            RM.ui.UpdateCardAmmo(c, isCurrentCard);
        }
        else {
            deck.GetCardInHand(0).currentAmmo += deck.GetCardInHand(0).data.clipSize;
            RM.ui.OnFireCard(deck.GetCardInHand(0));
            RM.ui.UpdateCardAmmo(deck.GetCardInHand(0), true);
        }
    }

    public int _stompDamage = 6;
    public float _stompRadius = 7f;
    private RaycastHit[] _sphereCastHits = new RaycastHit[100];
    public LayerMask _stompLayerMask;

    public void DoStompAbility() {
        if (!_isAlive) return;
        //kaboom
        RM.exploder.ExplodeBomb(transform.position - Vector3.up * (RM.drifter.GetCurrentMovementMode().height * 0.5f), _stompRadius * 0.175f);
        AudioController.Play("MECH_STOMP", transform.position, null);
        _stompAfterglowTimer = STOMP_AFTERGLOW_TIME;
        drifter.headBob.ShakeDirection(Vector3.down, 7.5f, true);

        //rumble
        RM.scannerEffect.OnStomp();
        // Damage uses the full _stompRadius, much larger than the visual blast.
        DoAreaDamage(_stompRadius);
    }

    /// <summary>
    /// Damages every BaseDamageable collider the sphere cast finds, unless a ray on the single
    /// layer in the mask stops short of the collider's centre; isPathClear is set true in that case
    /// and the target is skipped. The blocking ray reaches _stompRadius * 2 whatever radius is
    /// passed. Returns how many Enemy-type damageables were hit.
    /// </summary>
    private int DoAreaDamage(float radius) {
        int numHits = 0;
        // A 0.1-unit sweep, so this acts as an overlap test of the given radius around the player.
        int e = Physics.SphereCastNonAlloc(transform.position, radius, transform.forward * 1, _sphereCastHits, 0.1f, _stompLayerMask);
        if (e > 0) {
            for (int j = 0; j < e; j++) {
                if (_sphereCastHits[j].collider != null) {
                    //get if path is clear or not
                    RaycastHit w;
                    bool isPathClear = false;
                    if (Physics.Raycast(transform.position,
                            (_sphereCastHits[j].collider.transform.position - transform.position).normalized,
                            out w,
                            _stompRadius * 2, 
                            1 << 15, 
                            QueryTriggerInteraction.Ignore)) {
                        if (Vector3.Distance(transform.position, w.point) < Vector3.Distance(transform.position, _sphereCastHits[j].collider.transform.position)) {
                            isPathClear = true; //the raycast hits closer than the target so theres something in the way
                        }
                    }
                    if (!isPathClear) {
                        Vector3 vector = (_sphereCastHits[j].collider.transform.position - transform.position).normalized;

                        BaseDamageable d = _sphereCastHits[j].collider.GetComponent<BaseDamageable>();
                        if (d != null) {
                            d.OnHitBomb(vector, _stompDamage);

                            if (d.GetDamageableType() == BaseDamageable.DamageableType.Enemy) {
                                numHits++;
                            }
                        }
                    }
                }
            }
        }
        return numHits;
    }

    /// <summary>
    /// Launches the player opposite to where the camera faces. The vertical part becomes a forced
    /// jump and the horizontal part is added as external velocity. Looking straight down at
    /// velocity 10 gives a jump of 10 with no horizontal push; looking level gives no jump and a
    /// push of 10 backward.
    /// </summary>
    public void DoKickbackAbility() {

        //get direction to launch player
        Vector3 direction = playerCamera.PlayerCam.transform.forward * -abilityKickbackVelocity;
        RM.drifter.ForceJump(direction.y, false, true, 0.5f);
        direction.y = 0;
        RM.drifter.AddExternalVelocity(direction);
        
        kickbackParticles.Play();
    }

    /// <summary>
    /// Same split as kickback, but along the camera's forward direction, plus stomp-radius area
    /// damage, the stomp afterglow, a shake and the stomp sound.
    /// </summary>
    public void DoBackfireAbility() {

        //get direction to launch player
        Vector3 direction = playerCamera.PlayerCam.transform.forward * abilityKickbackVelocity;
        RM.drifter.ForceJump(direction.y, false, true, 0.5f);
        direction.y = 0;
        RM.drifter.AddExternalVelocity(direction);

        DoAreaDamage(_stompRadius);

        _stompAfterglowTimer = STOMP_AFTERGLOW_TIME;
        drifter.headBob.ShakeDirection(-drifter.m_cameraHolder.transform.forward, 22.5f, true);
        AudioController.Play("MECH_STOMP", transform.position, null);
    }

    /// <summary>
    /// Dashes along the camera's forward for abilityFireballTime, then starts the longer fireball
    /// state, which keeps damage immunity for fireballTime.
    /// </summary>
    public void DoFireballAbility() {
        Vector3 player_forward = playerCamera.PlayerCam.transform.forward;
        RM.drifter.ForceDash(abilityFireballSpeed, abilityFireballTime, player_forward, player_forward * abilityFireballEndVelocity, false);
        StartFireball();
    }

    private float _stompAfterglowTimer = 0;
    private const float STOMP_AFTERGLOW_TIME = 0.4f;

    public void ForceStompAfterglow() {
        _stompAfterglowTimer = STOMP_AFTERGLOW_TIME;
    }

    /// <summary>
    /// True for STOMP_AFTERGLOW_TIME seconds after a stomp, backfire or ForceStompAfterglow.
    /// </summary>
    public bool GetIsInStompAfterglow() {
        return _stompAfterglowTimer > 0;
    }

    private bool _isWeaponReloading;
    private Coroutine reloadRoutine = null;

    /// <summary>
    /// Blocks firing and swapping while the newly drawn card readies. It plays the card's equip
    /// sound, waits the time for the reload type while reporting progress to the UI, then clears
    /// the reload flag. One extra frame passes before the card UI is refreshed.
    /// </summary>
    private IEnumerator ReloadWeapon(ReloadType type, bool dontWaitToStopFiring = false) {

        // Unless the pickup was a duplicate, a held fire button must be released before firing
        // resumes.
        _waitToStopFiring = !dontWaitToStopFiring;
        _isWeaponReloading = true;

        //play equip sound
        string equipSound = deck.GetCardInHand(0).data.GetAudioEquipClipName();
        if (equipSound != null) {
            AudioController.Play(equipSound);
        }

        if (type == ReloadType.CardSwap) {
            weaponReloadTimer = deck.GetCardInHand(0).data.cardSwapTime;
            _waitToStopFiring = false;
        }
        else if (type == ReloadType.CardQuickDraw) {
            weaponReloadTimer = deck.GetCardInHand(0).data.cardSwapTime;
        }
        else if (type == ReloadType.CardDraw) {
            weaponReloadTimer = deck.GetCardInHand(0).data.cardDrawTime;
        }
        else if (type == ReloadType.Shuffle) {
            weaponReloadTimer = Singleton<CardDeckRules>.Instance.shuffleTime;
        }
        float reloadTimerMax = weaponReloadTimer;
        while (weaponReloadTimer > 0) {
            RM.ui.SetNewReloadAmount(weaponReloadTimer, reloadTimerMax);
            weaponReloadTimer -= 1 * Time.deltaTime;
            yield return null;
        }
        RM.ui.SetNewReloadAmount(0, 1);
        RM.ui.UpdateCardAmmo(deck.GetCardInHand(0), true);
        _isWeaponReloading = false;

        // Releasing fire during the reload lifts the release requirement as soon as the reload
        // ends.
        if (!Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.FireCard, GameInput.InputType.Game)) {
            _waitToStopFiring = false;
        }
        yield return null;
        RM.ui.UpdateCardUI(deck);
    }

    /// <summary>
    /// Fires the card at handIndex, then handles its ammo. A non-ability card that fired loses one
    /// ammo and records a ghost shot while ammo remains. An empty card is played out, and the next
    /// card, FISTS or death follows. Returns false when the card was used up or its fire failed,
    /// which UpdateCards uses to block alt-fire that frame.
    /// </summary>
    private bool FireCard(int handIndex) {
        ReloadType reloadType = ReloadType.CardDraw;

        PlayerCard c = deck.GetCardInHand(handIndex);
        //fire normally
        if (FireCard(deck.GetCardInHand(handIndex))) {
            if (!c.data.isAbilityCard) {
                RM.ui.ShakeUICard(c);
                // Ghost recording and the decrement read slot 0, while c comes from handIndex;
                // UpdateCards only passes 0.
                if (deck.GetCardInHand(0).currentAmmo > 0) {
                    RM.ghostRecorder.RecordFireAbility(GhostBullet.GetBulletTypeFromDiscardAbility(c.data.discardAbility), _bulletId, true);
                    _bulletId++;
                }
                deck.GetCardInHand(0).currentAmmo--;
            }
        }

        //auto recycle
        if (!c.data.isAbilityCard) {
            RM.ui.OnFireCard(deck.GetCardInHand(0));
            RM.ui.UpdateCardAmmo(deck.GetCardInHand(0), true);
            deck.GetCardInHand(0).OnFire();
            _bulletsFiredThisBurst++;
            if (c.currentAmmo <= 0) {
                // After the last round, the card is played out. Empty FISTS obtained through
                // _gotFistsCard means death. The katana running out the first time grants FISTS.
                // Any other card dies only if the deck had nothing left.
                bool outOfCards = !deck.OnPlayedCard(0);
                if (c.data.cardID == "FISTS" && _gotFistsCard) {
                    OnPlayerOutOfCards();
                    return false;
                }
                else if (c.data.cardID == "KATANA" && !_gotFistsCard) {
                    OnPickupCard(Singleton<Game>.Instance.GetGameData().GetCard("FISTS"));
                    _gotFistsCard = true;
                }
                else if (outOfCards) {
                    OnPlayerOutOfCards();
                    return false;
                }
                SetPlayerCards();

                StartCoroutine(ReloadWeapon(reloadType));
                return false;
            }
        }

        return true;
    }

    private void OnPlayerOutOfCards() {
        if (!GameDataManager.saveData.playerAchievementData.deathByNoAmmo) {
            GameDataManager.saveData.playerAchievementData.deathByNoAmmo = true;
            GameDataManager.SaveGame();
        }
        Achievements.SyncAmmoDeathAchievement();
        Die();
    }

    /// <summary>
    /// Declared but not read anywhere in this class.
    /// </summary>
    const float BULLET_OFFSET = 0.4f;
    public int _bulletsFiredThisBurst = 0;
    private int _bulletId = 1;
    private RaycastHit[] _raycastHits = new RaycastHit[16];
    /// <summary>
    /// Room for two entries per raycast slot; melee swipes use it to skip damageables already
    /// struck in the same swing.
    /// </summary>
    private BaseDamageable[] _damageableHits = new BaseDamageable[2*16];
    bool allowSwipeToHitMultipleDamageables = true;

    private List<RaycastHit> _defaultHits = new List<RaycastHit>();
    /// <summary>
    /// Performs one firing of a card without touching its ammo. Hitscan and projectile cards cast
    /// one ray or projectile per burst entry with spread and zoom correction. Consumables apply
    /// their effect, and ability cards run their special ability. Every card then shakes the camera
    /// and crosshair and may push the player. Returns false only when a special ability could not
    /// be used.
    /// </summary>
    private bool FireCard(PlayerCard card) {
        _defaultHits.Clear();
        bool didCardHaveProperFire = true;

        //reset firerate
        if (card.data.cardType != PlayerCardData.Type.SpecialConsumableAutomatic) {
            // Automatic consumables leave the shot timer alone, so picking one up does not delay
            // the held weapon.
            shotTimer = card.data.fireRate;
        }

        string fireSFX = card.data.GetAudioFireClipName();
        if (fireSFX != null) {
            AudioController.Play(fireSFX);
        }

        if (card.data.hitscanEffect == PlayerCardData.HitscanEffect.Hover) {
            RM.drifter.AddVelocity(Vector3.up * hoverVelocity);
        }

        //if it fires a hitscan
        if (card.data.cardType == PlayerCardData.Type.WeaponHitscan || card.data.cardType == PlayerCardData.Type.WeaponProjectile) {
            //reset fired damageables
            if (card.data.burstIsMeleeSwipe) {
                for (int i = 0; i < _damageableHits.Length; i++) {
                    _damageableHits[i] = null;
                }
            }

            bool foundMultiBurstHit = false;
            for (int i = 0; i < card.data.burstData.GetBurstCount(); i++) {
                // Converting the value of Field of View to a unit length using tangent 
                float unitlength = 2 * Mathf.Tan(playerCamera.cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                // here 80 is the default value of field of view 
                float zoomScale = 2 * Mathf.Tan(80 * 0.5f * Mathf.Deg2Rad) / unitlength;

                Vector3 screenPoint = new Vector3(0.5f, 0.5f, 0.5f);

                // Height over width, e.g. 1080 / 1920 = 0.5625. Horizontal offsets are multiplied
                // by it so a given offset covers the same screen distance on both axes.
                float aspect = (float)Screen.height / (float)Screen.width;
                Vector3 burstOffset = card.data.burstData.GetBurstLocation(i);
                burstOffset.x *= aspect;

                screenPoint += burstOffset;

                // Spread for this shot is the table entry for the current burst count, scaled by
                // overheat. A cool card fires near the centre, and heat widens the pattern.
                Vector3 localOffset = new Vector3(_bulletSpread[_bulletsFiredThisBurst % _bulletSpread.Length].x, _bulletSpread[_bulletsFiredThisBurst % _bulletSpread.Length].y, 0) * card.GetOverheatAmountModified();
                localOffset.x *= aspect;
                screenPoint.x += localOffset.x;
                screenPoint.y += localOffset.y;
                // The offset is moved to be centre-relative, scaled by zoomScale, then moved back,
                // so zoom stretches it around the screen centre.
                screenPoint.x -= 0.5f;
                screenPoint.y -= 0.5f;

                screenPoint *= zoomScale;

                screenPoint.x += 0.5f;
                screenPoint.y += 0.5f;

                Ray ray = playerCamera.PlayerCam.ViewportPointToRay(screenPoint);

                //if looking at autotarget enemy, always point the raycast at the center of the targeted enemy
                if (m_targetAssist.GetLockedOnTarget() != null) {
                    Vector3 diff = ray.direction - playerCamera.transform.forward;
                    Vector3 origin = playerCamera.transform.position;
                    Vector3 direction = (m_targetAssist.GetLockedOnTarget().Center - origin).normalized;
                    ray = new Ray(origin, direction);
                    ray.direction += diff;
                }
                Debug.DrawRay(ray.origin, ray.direction * 60, Color.red, 3f);

                int hits = 0;
                bool foundHit = false;
                if (card.data.cardType == PlayerCardData.Type.WeaponHitscan) {
                    hits = Physics.RaycastNonAlloc(ray, _raycastHits, card.data.hitScanDist, weaponLayerMask, QueryTriggerInteraction.Ignore);

                    //Sort by distance
                    for (int j = hits; j < _raycastHits.Length; j++) {
                        _raycastHits[j].distance = Mathf.Infinity;
                    }
                    System.Array.Sort(_raycastHits, delegate (RaycastHit x, RaycastHit y) {
                        return x.distance.CompareTo(y.distance);
                    });
                    foundHit = false;

                    if (hits > 0) {
                        bool foundSkipHit = false;

                        for (int j = 0; j < hits; j++) {
                            //damage
                            if (foundSkipHit) break;

                            Rigidbody r = _raycastHits[j].collider.GetComponent<Rigidbody>();
                            if (r != null) {
                                // Physics objects are pushed along the ray at the hit point, even
                                // when they also take damage.
                                r.AddForceAtPosition(ray.direction.normalized * card.data.rigidbodyKnockback, _raycastHits[j].point, ForceMode.Impulse);
                            }
                            BaseDamageable enemy = _raycastHits[j].collider.GetComponent<BaseDamageable>();
                            Enemy normalEnemy = _raycastHits[j].collider.GetComponent<Enemy>();
                            if (enemy) {
                                //if we already hit this, skip
                                if (card.data.burstIsMeleeSwipe) {
                                    bool foundDamageable = false;
                                    for (int k = 0; k < _damageableHits.Length; k++) {
                                        if (_damageableHits[k] != null) {
                                            if (_damageableHits[k].Equals(enemy)) {
                                                foundDamageable = true;
                                                break;
                                            }
                                        }
                                    }

                                    // A melee swipe that reaches a damageable this swing already
                                    // struck stops checking this ray.
                                    if (foundDamageable) {
                                        break;
                                    }
                                }

                                foundHit = true;
                                //badass hit detector or not
                                if (normalEnemy == null || !card.data.isAbilityCard) {
                                    RM.exploder.BulletImpact(_raycastHits[j].normal, _raycastHits[j].point);
                                    RM.exploder.Spark(_raycastHits[j].point);
                                    ProjectileBase p = enemy.GetComponent<ProjectileBase>();
                                    Vector3 point = _raycastHits[j].point;

                                    //if we hit within the critical area
                                    if (GS.critsEnabled && Physics.Raycast(ray, out _raycastHits[j], card.data.hitScanDist, criticalHitLayerMask, QueryTriggerInteraction.Ignore)) {
                                        if (_raycastHits[j].collider.gameObject.GetComponent<EnemyCriticalArea>() && normalEnemy != null && _raycastHits[j].collider.transform.IsChildOf(normalEnemy.transform)) {
                                            enemy.OnHit(point, card.data.hitScanDamage + 1);
                                            AudioController.Play("ENEMY_HIT_MELEE");
                                            AudioController.Play("ENEMY_HIT_CRITICAL");
                                            Debug.Log("Critical Hit!");
                                        }
                                        else {
                                            enemy.OnHit(point, card.data.hitScanDamage);

                                            if (enemy.HitSFX != "") {
                                                AudioController.Play(enemy.HitSFX);
                                            }
                                            else {
                                                if (enemy.GetDamageableType() == BaseDamageable.DamageableType.Enemy) {
                                                    AudioController.Play("ENEMY_HIT_MELEE");
                                                }
                                            }
                                        }
                                        foundSkipHit = true;
                                    }
                                    else if (p != null) {
                                        // Parrying cards send an unparried projectile back with
                                        // parrySpeedMultiplier and parryDamageMultiplier, and
                                        // grant invincibility. A projectile already parried is
                                        // left alone, and other cards simply damage the
                                        // projectile.
                                        if (card.data.canParryProjectiles) {
                                            if (!p.GetWasParryed()) {
                                                if (GS.katanaParrySpeedBoost) {
                                                    RM.drifter.OnParry();
                                                }
                                                p.OnParry(ray.direction, parrySpeedMultiplier, parryDamageMultiplier);
                                                TriggerInvincibilityTimer();
                                                AudioController.Play("IMPACT_BULLET_METAL");
                                            }
                                        }
                                        else {
                                            enemy.OnHit(point, card.data.hitScanDamage);
                                            AudioController.Play("IMPACT_BULLET_METAL");
                                        }
                                    }
                                    else {
                                        _damageableHits[i] = enemy;
                                        foundSkipHit = true;
                                        enemy.OnHit(point, card.data.hitScanDamage);
                                        if (enemy.HitSFX != "") {
                                            AudioController.Play(enemy.HitSFX);
                                        }
                                        else {
                                            if (enemy.GetDamageableType() == BaseDamageable.DamageableType.Enemy) {
                                                AudioController.Play("ENEMY_HIT_MELEE");
                                            }
                                        }
                                    }
                                }

                                // Boost gained here is not capped at maxBoost.
                                if (normalEnemy != null && recoverBoostOnEnemyHit) {
                                    currentBoost += maxBoost * boostRecoveryOnHitPercent;
                                    RM.ui.SetNewBoost(currentBoost, maxBoost);
                                }
                            }
                            else {
                                // A non-damageable surface stops the ray. Non-swipe shots show an
                                // impact at once, and the hit is kept for the swipe fallback after
                                // the burst.
                                foundHit = false;
                                if (!card.data.burstIsMeleeSwipe) {
                                    RM.exploder.BulletImpact(_raycastHits[j].normal, _raycastHits[j].point);
                                    RM.exploder.SparkSmall(_raycastHits[j].point);
                                    AudioController.Play("IMPACT_BULLET_GENERIC", _raycastHits[j].point, null);
                                }
                                _defaultHits.Add(_raycastHits[j]);
                                foundSkipHit = true;
                            }
                        }
                    }
                } else if (card.data.cardType == PlayerCardData.Type.WeaponProjectile) {
                    // Projectile cards spawn one projectile per burst entry along the corrected
                    // ray.
                    ProjectileBase p = ProjectileBase.CreateProjectile(card.data.projectileID, ray.origin, ray.direction, null);
                    p.SetId(_bulletId);
                }

                //if first bullet of burst or not melee swipe, shoot muzzle flash
                if (card.data.burstIsMeleeSwipe && i <= 0 || !card.data.burstIsMeleeSwipe) {
                    muzzleFlashController.Fire(card.data.muzzleFlashType);
                }

                if (hits > 0 && card.data.burstIsMeleeSwipe && foundHit) {
                    foundMultiBurstHit = true;
                    if (!allowSwipeToHitMultipleDamageables) break;
                }
            }

            // A swipe that struck no damageable plays one generic impact at the first surface hit,
            // instead of one per ray.
            if (card.data.burstIsMeleeSwipe && !foundMultiBurstHit) {
                if (_defaultHits.Count > 0) {
                    RM.exploder.BulletImpact(_defaultHits[0].normal, _defaultHits[0].point);
                    RM.exploder.SparkSmall(_defaultHits[0].point);
                    AudioController.Play("IMPACT_BULLET_GENERIC", _defaultHits[0].point, null);
                }
            }

            // Self-damage costs 1 health, bypassing invincibility and without starting a new
            // invincibility window.
            if (card.data.hitscanEffect == PlayerCardData.HitscanEffect.HurtSelf) {
                OnHit(1, transform.position + Vector3.down, true);
            }
        }
        else if (card.data.cardType == PlayerCardData.Type.SpecialConsumable || card.data.cardType == PlayerCardData.Type.SpecialConsumableAutomatic) {
            DoConsumable(card.data.consumableType, card.data.optionalInt, card.data.GetOptionalString());
        }
        else if (card.data.cardType == PlayerCardData.Type.SpecialAbility) {
            if (card.data.hitscanEffect == PlayerCardData.HitscanEffect.HurtSelf) {
                OnHit(1, transform.position + Vector3.down, true);
            }

            didCardHaveProperFire = UseDiscardAbility(card.data, 0, false, true);
        }

        //shake the cam
        drifter.headBob.ShakeDirection(-drifter.headBob.transform.forward, card.data.GetScreenshake(), false);

        RM.ui.ShakeCrosshair(card.data.GetScreenshake());

        // AddForce cards replace the player's velocity with the card's force, turned from
        // camera-local into world space.
        if (card.data.passiveAbility == PlayerCardData.PassiveAbility.AddForce) {
            Vector3 dir = playerCamera.PlayerCam.transform.TransformVector(card.data.addForce);
            RM.drifter.ForceZeroVelocity();
            RM.drifter.AddExternalVelocity(dir);
        }

        return didCardHaveProperFire;
    }

    /// <summary>
    /// Builds a point in the XY plane. Each axis takes an independent normally distributed value in
    /// [-radius, radius] at 95% confidence, multiplied by the cosine or sine of its own random
    /// angle.
    /// </summary>
    public static Vector3 RandomCircle(float radius) {
        RandomFromDistribution.ConfidenceLevel_e CONFIDENCE_LEVEL = RandomFromDistribution.ConfidenceLevel_e._95pcts;
        return new Vector3(RandomFromDistribution.RandomRangeNormalDistribution(-radius, radius, CONFIDENCE_LEVEL) * Mathf.Cos(Random.Range(0, Mathf.PI * 2)), RandomFromDistribution.RandomRangeNormalDistribution(-radius, radius, CONFIDENCE_LEVEL) * Mathf.Sin(Random.Range(0, Mathf.PI * 2)), 0);
    }

    /// <summary>
    /// True when any card in hand has a discard ability other than None; false for a missing deck
    /// or hand.
    /// </summary>
    public bool PlayerHasAbilityCard() {
        if (deck != null && deck.GetCurrentHand() != null) {
            bool foundReturnVal = false;
            for (int i = 0; i < deck.GetCurrentHand().Count; i++) {
                if (deck.GetCurrentHand()[i].data.discardAbility != PlayerCardData.DiscardAbility.None) {
                    foundReturnVal = true;
                    break;
                }
            }

            return foundReturnVal;
        }
        else {
            return false;
        }
    }

    private Vector3[] _bulletSpread;

    /// <summary>
    /// Both accessors return null before Setup has created the deck.
    /// </summary>
    public List<PlayerCard> GetCurrentDeck() {
        return deck == null ? null : deck.GetCurrentDeck();
    }

    public List<PlayerCard> GetCurrentHand() {
        return deck == null ? null : deck.GetCurrentHand();
    }
    #region mechBullets
    /// <summary>
    /// Layers the hitscan rays in FireCard can hit; the crit check uses criticalHitLayerMask
    /// instead.
    /// </summary>
    public LayerMask weaponLayerMask;
    public LayerMask criticalHitLayerMask;

    /// <summary>
    /// Set in Setup from the ProjectileFence layer.
    /// </summary>
    private int forcefieldLayerMask;

    /// <summary>
    /// Declared but not read anywhere in this class; hitscan range comes from each card's
    /// hitScanDist.
    /// </summary>
    private const float HITSCAN_MAX_DIST = 60f;

    /// <summary>
    /// Passed to a projectile's OnParry when a parrying card deflects it, with
    /// parryDamageMultiplier.
    /// </summary>
    public float parrySpeedMultiplier = 4f;
    public int parryDamageMultiplier = 3;
    #endregion
}
