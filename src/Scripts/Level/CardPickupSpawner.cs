/*
 * Places one pickup-like object into the level at this transform, choosing among a card, chest,
 * respawner, vendor, several crystal kinds or a collectible by holderType. Start disables the
 * object unless a MainMenu instance exists and no dialogue is playing. Otherwise it preloads the
 * matching prefab and calls SpawnCard, either directly or through the delayed coroutine. SpawnCard
 * hands creation to the CardPickup factory methods, and ProcessObject then records the result and
 * attaches it to a follow transform or an object coaster. Flags set during spawning and collection
 * are exposed read-only, and OnDrawGizmos mirrors each type's placement in the editor.
 */
using UnityEngine;

public class CardPickupSpawner : MonoBehaviour {
    /// <summary>
    /// Kinds of object this spawner can create; SpawnCard, PreloadCardIfNecessary and the gizmo
    /// code each branch on this value.
    /// </summary>
    public enum Type {
        Card,
        Chest,
        Respawner,
        Vendor,
        Crystal,
        Collectible,
        Crystal_Large,
        Crystal_Forcefield,
        Crystal_Explosive,
        Crystal_Explosive_Shell
    }

    /// <summary>
    /// When false, nothing spawns until another script calls one of the SpawnCard overloads.
    /// </summary>
    public bool                 spawnOnStart                    = true;

    /// <summary>
    /// Card asset handed to the spawn factories; for the Card type it must be assigned, because
    /// SpawnCard reads its cardID without a null check.
    /// </summary>
    public PlayerCardData       card                            = null;

    public CardPickupSpawner.Type   holderType                  = CardPickupSpawner.Type.Card;

    /// <summary>
    /// Adds a type-specific lift to the spawn point: 2.2 units for cards, 2 for chests, and 3 for
    /// crystals and collectibles; respawners and vendors ignore it.
    /// </summary>
    public bool                 offsetHeightFromGround          = true;
    private GameObject          _spawnedObject                  = null;

    /// <summary>
    /// Example: a card spawner at y = 0 with offsetHeightFromGround set puts the pickup at y = 2.2;
    /// the gizmo labels are also placed relative to this height.
    /// </summary>
    private const float         GROUND_OFFSET_HEIGHT            = 2.2f;
    private const float         GROUND_OFFSET_HEIGHT_CHEST      = 2f;
    private const float         GROUND_OFFSET_CRYSTAL           = 3f;

    /// <summary>
    /// When set, ProcessObject adds a FollowSpring toward this transform, and followObjectCoaster
    /// is then not used.
    /// </summary>
    public Transform            followTransformOnSpawn          = null;
    public ObjectCoaster        followObjectCoaster             = null;

    /// <summary>
    /// Given in the spawner's local space; SpawnCard and the gizmo arrow rotate it with
    /// TransformDirection before using it.
    /// </summary>
    public Vector3              physicsBasedInitialVelocity     = Vector3.zero;
    public bool                 cardIsPhysicsBased              = false;
    /// <summary>
    /// Forwarded to the vendor factory; it also adds an extra cube in front of the vendor gizmo.
    /// </summary>
    public bool                 vendOnStart                     = false;

    /// <summary>
    /// A value above zero is drawn as a sphere while the spawner is selected, and it is forwarded
    /// to the collectible's AudioObjectAmbience on spawn; the default of -1 draws no sphere.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("crystalSFXRadiusOverride")]
    public float collectibleSFXRadiusOverride = -1.0f;
    /// <summary>
    /// Stock count forwarded to the vendor factory for Vendor spawners.
    /// </summary>
    public int vendingStock = 1;
    /// <summary>
    /// Consulted only after the tutorial card has been showcased; see the primary/alternate choice
    /// in SpawnCard.
    /// </summary>
    [Tooltip("This Tutorial card always spawns even if player has collected it.")]
    public bool alwaysSpawnThisTutorialCard = true;
    /// <summary>
    /// Forwarded to CardPickup.Spawn for Card spawners; values above zero also get an editor label.
    /// </summary>
    public int overrideStartingAmmo = -1;

    /// <summary>
    /// An alternate spawner creates its tutorial card only after that card has been showcased, and
    /// the primary spawner only before then, unless alwaysSpawnThisTutorialCard is set.
    /// </summary>
    [Tooltip("Set this as the alternate position for the card to spawn after you've seen the tutorial already.")]
    public bool isAlternateTutorialCard = false;
    /// <summary>
    /// Set at the start of every SpawnCard call, including calls that return without creating
    /// anything.
    /// </summary>
    private bool _hasSpawnedCard = false;
    /// <summary>
    /// Set by the collect callbacks passed to the card and chest factories.
    /// </summary>
    private bool _cardHasBeenCollected = false;

    /// <summary>
    /// The spring added by ProcessObject; it stays null when no follow transform is set.
    /// </summary>
    private FollowSpring m_spring = null;

    /// <summary>
    /// Raised with the created pickup for Card spawners. For chests and vendors it is added to
    /// their own events at spawn time, and += copies the delegate's current value, so handlers must
    /// subscribe before SpawnCard runs.
    /// </summary>
    public System.Action<CardPickup> OnSpawnCard;

    public GameObject GetSpawnedGameObject() {
        return _spawnedObject;
    }

    public bool HasSpawnedCard {
        get {
            return _hasSpawnedCard;
        }
    }

    public bool CardHasBeenCollected {
        get {
            return _cardHasBeenCollected;
        }
    }

    public bool IsCollectible() {
        return holderType == Type.Collectible;
    }

    private void Start() {
        // Without a menu instance, or while dialogue plays, the spawner deactivates itself, so
        // neither preloading nor spawning happens.
        if (MainMenu.Instance() == null || MainMenu.Instance().GetIsPlayingDialogue()) {
            this.gameObject.SetActive(value: false);
            return;
        }
        PreloadCardIfNecessary();
        if (spawnOnStart) {
            // The movement tutorial card goes through the delayed path with a tiny delay. That
            // path first waits for the menu state to reach 0, and SpawnCard then moves the spawner
            // onto the player.
            if (GetIsTutorialCard() && card.cardID == "TUTORIAL_CONTROLS_MOVEMENT") {
                SpawnCard(0.001f);
            } else {
                SpawnCard();
            }
        }
    }

    private bool GetIsVendor() {
        return holderType == Type.Vendor;
    }

    private bool GetIsTutorialCard() {
        return card != null && card.consumableType == PlayerCardData.ConsumableType.Tutorial;
    }

    private bool GetIsCard() {
        return holderType == Type.Card;
    }

    private bool GetIsNotCard() {
        return holderType != Type.Card;
    }

    /// <summary>
    /// Shows the collectible's audio radius at 0.75 scale, lifted by the same 3 units that
    /// SpawnCard adds; for example, an override of 20 draws a sphere of radius 15.
    /// </summary>
    private void OnDrawGizmosSelected() {
        if (holderType == Type.Collectible && collectibleSFXRadiusOverride > 0f) {
            Vector3 heightOffset = Vector3.zero;
            if (offsetHeightFromGround) {
                heightOffset += Vector3.up * 3f;
            }
            Gizmos.DrawWireSphere(base.transform.position + heightOffset, collectibleSFXRadiusOverride * 0.75f);
        }
    }

    /// <summary>
    /// Each branch labels the spawner by type and outlines where the object will appear; the card
    /// colour, when a card is set, tints every shape.
    /// </summary>
    private void OnDrawGizmos() {
        if (card != null) {
            Gizmos.color = card.cardColor;
        }
        if (followTransformOnSpawn) {
            Gizmos.DrawLine(base.transform.position, followTransformOnSpawn.position);
        }
        if (holderType == Type.Chest) {
            Utils.DrawText(GUI.skin, "Chest: " + ((card != null) ? card.cardName : "No Card Selected"), base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT + Vector3.up * 1.5f, Color.white);
            Color gizmoColor = Gizmos.color;
            gizmoColor.a = 0.5f;
            Gizmos.color = gizmoColor;
            // Switching to the local matrix lets the cubes below use local offsets and follow the
            // spawner's rotation.
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.up * 1.25f, new Vector3(3.5f, 2.5f, 2.5f));
            Gizmos.DrawCube(new Vector3(0f, 1.25f, 1f), new Vector3(0.5f, 0.5f, 0.5f));
        } else if (holderType == Type.Respawner) {
            Utils.DrawText(GUI.skin, "Respawner: " + ((card != null) ? card.cardName : "No Card Selected"), base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT, Color.white);
            Gizmos.DrawCube(base.transform.position, new Vector3(0.5f, 1f, 0.5f));
            Utils.DrawCircle(base.transform.position + Vector3.up * 0.1f, 2f);
        } else if (holderType == Type.Vendor) {
            Utils.DrawText(GUI.skin, "CardVendor: " + ((card != null) ? card.cardName : "No Card Selected"), base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT + Vector3.up * 3f, Color.white);
            Color gizmoColor = Gizmos.color;
            gizmoColor.a = 0.5f;
            Gizmos.color = gizmoColor;
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.up * 2f, new Vector3(2.5f, 4f, 2.5f));
            Gizmos.DrawCube(new Vector3(0f, 2f, 1.25f), new Vector3(2f, 3f, 0.25f));
            if (vendOnStart) {
                Gizmos.DrawCube(Vector3.forward * 2f, new Vector3(0.5f, 1f, 0.5f));
            }
        } else if (holderType == Type.Crystal || holderType == Type.Crystal_Large || holderType == Type.Crystal_Forcefield || holderType == Type.Crystal_Explosive) {
            string label = "Crystal: ";
            if (holderType == Type.Crystal_Large) {
                label = "Crystal Large: ";
            }
            else if (holderType == Type.Crystal_Forcefield) {
                label = "Crystal Forcefield: ";
            } else if (holderType == Type.Crystal_Explosive) {
                label = "Crystal Explosive: ";
            }
            Utils.DrawText(GUI.skin, label + ((card != null) ? card.cardName : "No Card Selected"), base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT + Vector3.up * 3f, Color.white);
            Color gizmoColor = Gizmos.color;
            gizmoColor.a = 0.5f;
            Gizmos.color = gizmoColor;
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.up * 3f, new Vector3(2.5f, 4f, 2.5f));
        } else if (holderType == Type.Collectible) {
            // Matches the 3-unit lift that SpawnCard applies to collectibles.
            Vector3 heightOffset = Vector3.zero;
            if (offsetHeightFromGround) {
                heightOffset += Vector3.up * 3f;
            }
            Utils.DrawText(GUI.skin, "Lore Collectible: ", base.transform.position + (heightOffset + Vector3.up * 3f), Color.white);
            Color gizmoColor = Gizmos.color;
            gizmoColor.a = 0.5f;
            Gizmos.color = gizmoColor;
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.DrawCube(heightOffset, new Vector3(2.5f, 4f, 2.5f));
        } else {
            string label = ((card != null) ? card.cardName : "No Card Selected");
            if (GetIsTutorialCard()) {
                if (isAlternateTutorialCard) {
                    // Halves the alpha so the alternate tutorial spawn reads as secondary next to
                    // the primary one.
                    Gizmos.color *= new Color(1f, 1f, 1f, 0.5f);
                    Utils.DrawText(GUI.skin, "ALT TUTORIAL SPAWN", base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT * 0.7f, Color.red);
                } else {
                    Utils.DrawText(GUI.skin, "TUTORIAL", base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT * 0.7f, Color.green);
                }
            }
            Utils.DrawText(GUI.skin, label, base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT, Color.white);
            Gizmos.DrawCube(base.transform.position, new Vector3(0.5f, 1f, 0.5f));
            if (cardIsPhysicsBased) {
                Vector3 direction = base.transform.TransformDirection(physicsBasedInitialVelocity);
                Utils.DrawArrowRay(base.transform.position, direction, 0.25f, 20f);
                Utils.DrawText(GUI.skin, "Physics Based", base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT * 0.3f, Color.yellow);
            }
            if (overrideStartingAmmo > 0)
            {
                Utils.DrawText(GUI.skin, $"Override Ammo: {overrideStartingAmmo}", base.transform.position + Vector3.up * GROUND_OFFSET_HEIGHT * 0.5f, Color.red);
            }
        }
    }

    /// <summary>
    /// Warms up the prefab for cards, chests and three of the crystal types; every other type loads
    /// nothing here.
    /// </summary>
    private void PreloadCardIfNecessary() {
        switch (holderType) {
        case Type.Card:
            CardPickup.PreloadIfPossible(card);
            break;
        case Type.Chest:
            CardPickup.PreloadPickupChest();
            break;
        case Type.Crystal:
            CardPickup.PreloadPickupCrystal();
            break;
        case Type.Crystal_Large:
            CardPickup.PreloadPickupCrystalLarge();
            break;
        case Type.Crystal_Forcefield:
            CardPickup.PreloadPickupCrystalForcefield();
            break;
        }
    }
    
    /// <summary>
    /// Creates the object for holderType at the offset position, wires the collect and spawn
    /// callbacks, and passes the result to ProcessObject; several cases return early without
    /// creating anything.
    /// </summary>
    public void SpawnCard()
    {
        _hasSpawnedCard = true;
        if (holderType == Type.Card) {
            if (GetIsTutorialCard()) {
                // Tutorial cards are skipped once the level's medal count is 3 or more, or during
                // level rush.
                if (Singleton<Game>.Instance.GetGameData().GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID)._medalAchieved >= 3 || LevelRush.IsLevelRush()) {
                    return;
                }
            }
            // Once the tutorial card is marked true in cardShowcase, an alternate spawner
            // proceeds, and a primary spawner proceeds only with alwaysSpawnThisTutorialCard.
            // Before that, and for non-tutorial cards, alternate spawners return. Example:
            // showcased, primary, flag false gives no spawn; the alternate one spawns.
            if (GetIsTutorialCard() && GameDataManager.cardShowcase.ContainsKey(card.cardID) && GameDataManager.cardShowcase[card.cardID]) {
                if (!isAlternateTutorialCard && !alwaysSpawnThisTutorialCard) {
                    return;
                }
            } else if (isAlternateTutorialCard) {
                return;
            }
            if (card.cardID == "TUTORIAL_CONTROLS_MOVEMENT") {
                // Moves the spawner itself onto the player before the spawn point is computed, so
                // the movement tutorial card appears at the player.
                base.transform.position = RM.playerPosition;
            }
            Vector3 spawnPosition = base.transform.position;
            if (offsetHeightFromGround) {
                spawnPosition += Vector3.up * GROUND_OFFSET_HEIGHT;
            }
            // Spawn reports success through its return value, and only then is OnSpawnCard raised
            // and the pickup recorded; the callback marks the card as collected.
            if (CardPickup.Spawn(card, spawnPosition, out CardPickup spawnedCard, () => {
                _cardHasBeenCollected = true;
            }, false, overrideStartingAmmo)) {
                OnSpawnCard?.Invoke(spawnedCard);
                ProcessObject(spawnedCard.gameObject);
            }
            if (cardIsPhysicsBased) {
                // Rotates the local velocity by the spawner's orientation; for example, (0, 0, 5)
                // on a spawner turned 90° about Y becomes roughly (5, 0, 0).
                Vector3 direction = base.transform.TransformDirection(physicsBasedInitialVelocity);
                spawnedCard.SetPhysical(direction);
            }
        } else {
            if (holderType == Type.Chest) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_HEIGHT_CHEST;
                }
                BaseDamageable chest = CardPickup.SpawnPickupChest(card, spawnPosition, base.transform.rotation, delegate {
                    _cardHasBeenCollected = true;
                });
                // Forwards the chest's card spawns to this spawner's listeners.
                chest.SpawnCardAction += OnSpawnCard;
                ProcessObject(chest.gameObject);
            } else if (holderType == Type.Respawner) {
                Vector3 spawnPosition = base.transform.position;
                CardPickupRespawner cardPickupRespawner = CardPickup.SpawnPickupRespawner(card, spawnPosition, base.transform.rotation);
                ProcessObject(cardPickupRespawner.gameObject);
            } else if (holderType == Type.Vendor) {
                Vector3 spawnPosition = base.transform.position;
                CardVendor cardVendor = CardPickup.SpawnPickupVendor(card, spawnPosition, base.transform.rotation, vendOnStart, vendingStock);
                cardVendor.OnVendAction += OnSpawnCard;
                ProcessObject(cardVendor.gameObject);
            } else if (holderType == Type.Crystal) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_CRYSTAL;
                }
                BreakableCrystal breakableCrystal = CardPickup.SpawnPickupCrystal(card, spawnPosition, base.transform.rotation);
                ProcessObject(breakableCrystal.gameObject);
                // Each crystal kind is also reported to the active boss encounter when one exists.
                if (RM.bossEncounter) {
                    RM.bossEncounter.OnSpawnCrystal(breakableCrystal);
                }
            } else if (holderType == Type.Crystal_Large) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_CRYSTAL;
                }
                BreakableCrystal breakableCrystal = CardPickup.SpawnPickupCrystalLarge(card, spawnPosition, base.transform.rotation);
                ProcessObject(breakableCrystal.gameObject);
                if (RM.bossEncounter) {
                    RM.bossEncounter.OnSpawnCrystal(breakableCrystal);
                }
            } else if (holderType == Type.Crystal_Forcefield) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_CRYSTAL;
                }
                BreakableCrystal breakableCrystal = CardPickup.SpawnPickupCrystalForcefield(card, spawnPosition, base.transform.rotation);
                ProcessObject(breakableCrystal.gameObject);
                if (RM.bossEncounter) {
                    RM.bossEncounter.OnSpawnCrystal(breakableCrystal);
                }
            } else if (holderType == Type.Crystal_Explosive) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_CRYSTAL;
                }
                BreakableCrystal breakableCrystal = CardPickup.SpawnPickupCrystalExplosive(card, spawnPosition, base.transform.rotation);
                ProcessObject(breakableCrystal.gameObject);
                if (RM.bossEncounter) {
                    RM.bossEncounter.OnSpawnCrystal(breakableCrystal);
                }
            } else if (holderType == Type.Crystal_Explosive_Shell) {
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * GROUND_OFFSET_CRYSTAL;
                }
                BreakableCrystal breakableCrystal = CardPickup.SpawnPickupCrystalExplosiveShell(card, spawnPosition, base.transform.rotation);
                ProcessObject(breakableCrystal.gameObject);
                if (RM.bossEncounter) {
                    RM.bossEncounter.OnSpawnCrystal(breakableCrystal);
                }
            } else if (holderType == Type.Collectible) {
                // Collectibles never appear in level rush. When a current level exists, they also
                // don't appear once its collectible is found or while its insight level is below
                // 1.
                if (LevelRush.IsLevelRush()) {
                    return;
                }
                LevelData currentLevel = Singleton<Game>.Instance.GetCurrentLevel();
                if (currentLevel != null) {
                    if (GameDataManager.levelStats[currentLevel.levelID].HasCollectibleBeenFound() || Singleton<Game>.Instance.GetGameData().GetLevelStats(currentLevel.levelID).GetInsightLevel() < 1) {
                        return;
                    }
                }
                Vector3 spawnPosition = base.transform.position;
                if (offsetHeightFromGround) {
                    spawnPosition += Vector3.up * 3f;
                }
                if (currentLevel != null && currentLevel.collectibleGiftForCharacter != null) {
                    // A gift owner with ID "GREEN" gets an environment portal instead of a pickup.
                    // The portal isn't passed to ProcessObject, so _spawnedObject stays unset and
                    // no follow is attached.
                    if (currentLevel.collectibleGiftForCharacter.ID == "GREEN") {
                        ObjectSpawner.SpawnObject(ObjectSpawner.Type.EnvironmentPortal, spawnPosition, base.transform.rotation, currentLevel.collectiblePortalData, null, BreakableBarrel.BarrelType.Standard);
                    }
                    else {
                        CardPickup cardPickup = CardPickup.SpawnPickupCollectible(currentLevel.collectibleGiftForCharacter, spawnPosition, base.transform.rotation);
                        cardPickup.GetComponent<AudioObjectAmbience>().UpdateSFXRadiusOverride(collectibleSFXRadiusOverride);
                        ProcessObject(cardPickup.gameObject);
                    }
                } else {
                    // Without a current level or a gift owner, the spawner falls back to a lore
                    // collectible built from card.
                    BreakableLoreCollectible breakableLoreCollectible = CardPickup.SpawnPickupLoreCollectible(card, spawnPosition, base.transform.rotation);
                    breakableLoreCollectible.GetComponent<AudioObjectAmbience>().UpdateSFXRadiusOverride(collectibleSFXRadiusOverride);
                    ProcessObject(breakableLoreCollectible.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Records the object as the spawned one; a follow transform takes priority over the coaster,
    /// so at most one of them is applied.
    /// </summary>
    private void ProcessObject(GameObject obj) {
        _spawnedObject = obj;
        if (followTransformOnSpawn) {
            m_spring = obj.AddComponent<FollowSpring>();
            m_spring.transformToFollow = followTransformOnSpawn;
            TargetPoint targetPoint = obj.GetComponent<TargetPoint>();
            if (targetPoint != null) {
                // Marks the target point as non-static, because the object will now move with the
                // spring.
                targetPoint.isStatic = false;
            }
            return;
        }
        if (followObjectCoaster) {
            followObjectCoaster.AddFollower(obj);
        }
    }

    public FollowSpring GetFollowSpring() {
        return m_spring;
    }

    /// <summary>
    /// A delay of zero or less spawns within this call; a positive delay goes through the
    /// coroutine.
    /// </summary>
    public void SpawnCard(float delay) {
        StopCoroutine("SpawnCardDelay");
        if (delay > 0f) {
            StartCoroutine(SpawnCardDelay(delay));
        } else {
            SpawnCard();
        }
    }

    /// <summary>
    /// Polls every frame until the menu state is 0 and only then waits delay seconds, so the delay
    /// counts from the moment that state is reached.
    /// </summary>
    private System.Collections.IEnumerator SpawnCardDelay(float delay) {
        while (MainMenu.Instance().GetCurrentState() != 0) {
            yield return null;
        }
        yield return new WaitForSeconds(delay);
        SpawnCard();
    }

    /// <summary>
    /// Renames the GameObject in the editor to "Spawn_", the holder type, "_" and the card asset's
    /// name, so a chest becomes Spawn_Chest_ followed by that name.
    /// </summary>
    private void OnValidate() {
        if (card != null) {
            base.gameObject.name = "Spawn_" + holderType.ToString() + "_" + card.name;
        }
    }
}
