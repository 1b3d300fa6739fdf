/*
 * Raises the Restart alert once the player can no longer finish a section, judged either by
 * whether the cards still obtainable cover neededCards or by whether a protected object or enemy
 * was destroyed, as failState selects. Each frame it tallies cards from the current hand, living
 * card-dropping enemies, vendor stock, intact chests and loose pickups reported through AddCard.
 * Region, enemy and breakable conditions can excuse a frame. A failure must last 2 seconds around
 * grounding before it trips, and a linked detector, marked secondary here, must trip first and
 * never shows the alert itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class FailStateDetector_Deluxe : MonoBehaviour
{
    /// <summary>
    /// Any matches a card of any type during matching in Update, and Invalid is what NameToCardType
    /// returns for an unrecognised card ID.
    /// </summary>
    public enum CardTypes
    {
        Any = 0,
        Elevate,
        Purify,
        Godspeed,
        Invalid = 99,
    }

    public enum FailStateType
    {
        NotEnoughCards = 0,
        DestroyedPath,
    }

    public bool DEBUG = false;
    public FailStateType failState;

    public CardTypes[] neededCards;
    public CardPickupSpawner[] availableResources_Cards;
    public EnemySpawner[] availableResources_Enemies;
    /// <summary>
    /// One flag per availableResources_Enemies entry, so AddCard is attached to each spawned
    /// enemy's SpawnCardAction only once across the frames it takes for all of them to spawn.
    /// </summary>
    private bool[] m_processedEnemy;
    public CardPickupSpawner[] availableResources_Vendors;
    public CardPickupSpawner[] availableResources_Chests;

    public ObjectSpawner[] dontDestroy;
    public Breakable[] dontDestroy_Breakable;

    public EnemySpawner[] dontKill;
    public EnemySpawner[] dontTriggerIfEnemiesDead;
    public Breakable[] dontTriggerIfDestroyed;
    public Collider[] dontTriggerIfPlayerInRegion;
    public Collider[] onlyTriggerIfPlayerInRegion;

    /// <summary>
    /// Enemies that came from dontTriggerIfEnemiesDead; dead ones are pruned each frame, and an
    /// empty list excuses the check once m_wereThereEnemiesToKill is set.
    /// </summary>
    private List<Enemy> m_enemiesToKill = new List<Enemy>();
    /// <summary>
    /// Loose pickups reported through AddCard; destroyed entries compare equal to null under
    /// Unity's object rules and are removed during the tally.
    /// </summary>
    private List<CardPickup> m_cardPickUps = new List<CardPickup>();

    private bool[] m_foundNeededCards;
    private bool m_wereThereEnemiesToKill;
    /// <summary>
    /// Latched true once the failure condition has held for over 0.2 seconds while grounded, after
    /// which leaving the ground no longer resets the trip timers.
    /// </summary>
    private bool m_hasBeenGrounded;
    private float m_triggerDelayTimer;

    public FailStateDetector_Deluxe linkedFailStateDetector;
    /// <summary>
    /// Set by a primary detector through SetAsSecondary; a secondary still trips and reports
    /// HasTriggered but never raises the alert.
    /// </summary>
    private bool m_dontTrigger = false;

    private bool m_triggered = false;
    private bool m_setUpVendorActions = false;
    private bool m_setUpEnemies = false;
    private float m_preTriggerTimer;

    public void SetAsSecondary()
    {
        m_dontTrigger = true;
    }

    public bool HasTriggered()
    {
        return m_triggered;
    }

    /// <summary>
    /// Replaces five of the resource arrays with empty ones when unassigned, so later loops can
    /// read Length; neededCards and dontTriggerIfEnemiesDead are read here without that check and
    /// must be assigned.
    /// </summary>
    private void Awake()
    {
        if (availableResources_Cards == null)
        {
            availableResources_Cards = new CardPickupSpawner[0];
        }
        if (availableResources_Enemies == null)
        {
            availableResources_Enemies = new EnemySpawner[0];
        }
        if (availableResources_Vendors == null)
        {
            availableResources_Vendors = new CardPickupSpawner[0];
        }
        if (availableResources_Chests == null)
        {
            availableResources_Chests = new CardPickupSpawner[0];
        }
        if (dontDestroy_Breakable == null)
        {
            dontDestroy_Breakable = new Breakable[0];
        }
        // The linked detector becomes secondary, so of the pair only this one raises the alert,
        // and only after the linked one has tripped.
        if (linkedFailStateDetector)
        {
            linkedFailStateDetector.SetAsSecondary();
        }

        //SUBSCRIBE TO CARD SPAWNS
        for (int i = 0; i < availableResources_Cards.Length; i++)
        {
            availableResources_Cards[i].OnSpawnCard += AddCard;
        }

        // Sized to the enemy spawner array so its indexes line up with availableResources_Enemies.
        m_processedEnemy = new bool[availableResources_Enemies.Length];
        
        CardTypes[] requiredCards = new CardTypes[neededCards.Length];
        int actualCards = 0;
        for (int i = 0; i < neededCards.Length; i++)
        {
            if (neededCards[i] != CardTypes.Any)
            {
                requiredCards[actualCards] = neededCards[i];
                actualCards++;
            }
        }

        // Same length as neededCards; each slot records whether that requirement was met on the
        // latest check.
        m_foundNeededCards = new bool[neededCards.Length];

        // Remembers that enemy-kill conditions exist, because the array's slots are nulled as
        // enemies spawn and the list of live enemies later empties.
        if (dontTriggerIfEnemiesDead.Length > 0)
        {
            m_wereThereEnemiesToKill = true;
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < availableResources_Cards.Length; i++)
        {
            if (availableResources_Cards[i] != null)
            {
                availableResources_Cards[i].OnSpawnCard -= AddCard;
            }
            
        }
        for (int i = 0; i < availableResources_Vendors.Length; i++)
        {
            availableResources_Vendors[i].OnSpawnCard -= AddCard;
        }
        for (int i = 0; i < availableResources_Chests.Length; i++)
        {
            availableResources_Chests[i].OnSpawnCard -= AddCard;
        }
        for (int i = 0; i < availableResources_Enemies.Length; i++)
        {
            if (availableResources_Enemies[i].GetSpawnedEnemy() != null && availableResources_Enemies[i].GetSpawnedEnemy().dropsCard != null)
            {
                availableResources_Enemies[i].GetSpawnedEnemy().SpawnCardAction -= AddCard;
            }
            
        }
    }

    /// <summary>
    /// Event handler shared by card spawners, vendors, chests and card-dropping enemies; it only
    /// records the pickup, and the tally happens in Update.
    /// </summary>
    void AddCard(CardPickup cardPickup)
    {
        if (DEBUG)
        {
            Debug.LogError(cardPickup);
        }
        
        m_cardPickUps.Add(cardPickup);
    }

    /// <summary>
    /// While the main menu reports dialogue playing, the whole object is deactivated, so Update
    /// never runs for it.
    /// </summary>
    public void Start()
    {
        if (MainMenu.Instance() != null && MainMenu.Instance().GetIsPlayingDialogue())
        {
            gameObject.SetActive(false);
            return;
        }
    }

    void Update()
    {
        // Moves each enemy into m_enemiesToKill once it exists and nulls its slot, so every enemy
        // is added exactly once and a non-null slot means it has not spawned yet.
        for (int i = 0; i < dontTriggerIfEnemiesDead.Length; i++)
        {
            if (dontTriggerIfEnemiesDead[i] != null && dontTriggerIfEnemiesDead[i].GetSpawnedEnemy() != null)
            {
                m_enemiesToKill.Add(dontTriggerIfEnemiesDead[i].GetSpawnedEnemy());
                dontTriggerIfEnemiesDead[i] = null;
            }
        }

        // One-time hookup of vendors and chests; it waits frame by frame until game data, the
        // current level and its stats exist, because those objects are only read once spawned.
        if (!m_setUpVendorActions)
        {
            if (Singleton<Game>.Instance.GetGameData() == null || Singleton<Game>.Instance.GetCurrentLevel() == null)
            {
                return;
            }

            var userLevelData = Singleton<Game>.Instance.GetGameData().GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID);
            if (userLevelData != null)
            {
                // With an insight level above zero for this level the detector switches itself off
                // permanently and never checks anything.
                if (userLevelData.GetInsightLevel() > 0)
                {
                    this.enabled = false;
                    return;
                }

                for (int i = 0; i < availableResources_Vendors.Length; i++)
                {
                    availableResources_Vendors[i].GetSpawnedGameObject().GetComponent<CardVendor>().OnVendAction += AddCard;
                }

                for (int i = 0; i < availableResources_Chests.Length; i++)
                {
                    if (DEBUG)
                    {
                        Debug.Log("CHEST  " + availableResources_Chests[i]);
                    }
                    availableResources_Chests[i].GetSpawnedGameObject().GetComponent<BaseDamageable>().SpawnCardAction += AddCard;
                }

                m_setUpVendorActions = true;
            }
            else
            {
                // No stats for the level yet, so the rest of Update is skipped until a later
                // frame.
                return;
            }
        }

        // Assumes completion, then the check below clears the flag while any enemy spawner has no
        // processed enemy, so this block reruns next frame for the rest.
        if (!m_setUpEnemies)
        {
            m_setUpEnemies = true;

            for (int i = 0; i < availableResources_Enemies.Length; i++)
            {
                if (!m_processedEnemy[i] && availableResources_Enemies[i] != null && availableResources_Enemies[i].GetSpawnedEnemy() != null)
                {
                    if (DEBUG)
                    {
                        Debug.LogError("Setting Spawn Action   " + availableResources_Enemies[i].GetSpawnedEnemy().dropsCard);
                    }
                    availableResources_Enemies[i].GetSpawnedEnemy().SpawnCardAction += AddCard;
                    m_processedEnemy[i] = true;
                }
            }

            for (int i = 0; i < m_processedEnemy.Length; i++)
            {
                if (!m_processedEnemy[i])
                {
                    m_setUpEnemies = false;
                }
            }
        }

        // Nothing is evaluated until the player's hand exists and every card-dropping enemy has
        // been hooked up.
        if (RM.mechController == null || RM.mechController.GetCurrentHand() == null || !m_setUpEnemies)
        {
            return;
        }

        // Collider bounds are axis-aligned boxes, so a rotated collider is tested by its enclosing
        // box rather than its exact shape.
        bool playerInRegion = false;
        for (int i = 0; i < onlyTriggerIfPlayerInRegion.Length; i++)
        {
            if (onlyTriggerIfPlayerInRegion[i].bounds.Contains(RM.drifter.GetFeetPosition()))
            {
                playerInRegion = true;
                break;
            }
        }

        bool dontTrigger = false;
        for (int i = 0; i < dontTriggerIfPlayerInRegion.Length; i++)
        {
            if (dontTriggerIfPlayerInRegion[i].bounds.Contains(RM.drifter.GetFeetPosition()))
            {
                dontTrigger = true;
                break;
            }
        }

        bool anySpawnedEnemyDontKill = false;
        for (int i = 0; i < dontTriggerIfEnemiesDead.Length; i++)
        {
            if (dontTriggerIfEnemiesDead[i] != null)
            {
                anySpawnedEnemyDontKill = true;
                break;
            }
        }

        // Iterates forward and steps i back after each removal so the element that shifts into the
        // freed index is not skipped.
        for (int i = 0; i < m_enemiesToKill.Count; i++)
        {
            if (!m_enemiesToKill[i].GetIsAlive())
            {
                m_enemiesToKill.RemoveAt(i);
                i--;
            }
        }

        // Ends true only when every listed breakable is no longer alive; an empty array leaves it
        // true but is ignored by the Length check below.
        bool anyBreakablesDestroyed = true;
        for (int i = 0; i < dontTriggerIfDestroyed.Length; i++)
        {
            if (dontTriggerIfDestroyed[i].GetIsAlive())
            {
                anyBreakablesDestroyed = false;
            }
        }

        // Any single condition excuses this frame: outside all only-trigger regions, inside any
        // dont-trigger region, an enemy-kill target not yet spawned, all such targets dead, or all
        // listed breakables destroyed.
        bool isGroundCheckExcused = false;
        if (onlyTriggerIfPlayerInRegion.Length > 0 && !playerInRegion)
        {
            isGroundCheckExcused = true;
        }
        if (dontTriggerIfPlayerInRegion.Length > 0 && dontTrigger)
        {
            isGroundCheckExcused = true;
        }
        if (dontTriggerIfEnemiesDead.Length > 0 && anySpawnedEnemyDontKill)
        {
            isGroundCheckExcused = true;
        }
        if (m_wereThereEnemiesToKill && m_enemiesToKill.Count <= 0)
        {
            isGroundCheckExcused = true;
        }
        if (dontTriggerIfDestroyed.Length > 0 && anyBreakablesDestroyed)
        {
            isGroundCheckExcused = true;
        }

        // An excused frame returns before the timer code, so the trip timers keep their values
        // instead of resetting.
        if (isGroundCheckExcused)
        {
            return;
        }

        // Rebuilt from scratch every frame as a multiset of card types that are still obtainable.
        List<CardTypes> totalCards = new List<CardTypes>();

        for (int i = 0; i < RM.mechController.GetCurrentHand().Count; i++)
        {
            // Only hand cards whose discard ability is not None count, each as rank plus one
            // copies; a rank 2 card adds 3 entries.
            if(RM.mechController.GetCurrentHand()[i].data.discardAbility != PlayerCardData.DiscardAbility.None)
            {
                for (int j = 0; j < RM.mechController.GetCurrentHand()[i].GetRank() + 1; j++)
                {
                    totalCards.Add(NameToCardType(RM.mechController.GetCurrentHand()[i].data.cardID));
                }
            }
        }

        for (int i = 0; i < availableResources_Enemies.Length; i++)
        {
            if (DEBUG)
            {
                Debug.LogWarning(availableResources_Enemies[i].GetSpawnedEnemy() == null);
            }
            if (DEBUG && availableResources_Enemies[i].GetSpawnedEnemy())
            {
                Debug.LogWarning(availableResources_Enemies[i].GetSpawnedEnemy().name + "   " + availableResources_Enemies[i].GetSpawnedEnemy().dropsCard + "     " + availableResources_Enemies[i].GetSpawnedEnemy().GetDroppedCard());
            }
            if (DEBUG && availableResources_Enemies[i].GetSpawnedEnemy() != null && availableResources_Enemies[i].GetSpawnedEnemy().dropsCard != null)
            {
                Debug.LogWarning(availableResources_Enemies[i].GetSpawnedEnemy().GetIsAlive());
            }
            // A card-dropping enemy counts only while alive, since its drop is then still to come;
            // once dropped, the card arrives through AddCard as a pickup.
            if (availableResources_Enemies[i].GetSpawnedEnemy() != null && availableResources_Enemies[i].GetSpawnedEnemy().dropsCard != null && availableResources_Enemies[i].GetSpawnedEnemy().GetIsAlive())
            {
                totalCards.Add(NameToCardType(availableResources_Enemies[i].GetSpawnedEnemy().dropsCard.cardID));
            }
        }
        for (int i = 0; i < availableResources_Vendors.Length; i++)
        {
            CardVendor vendor = availableResources_Vendors[i].GetSpawnedGameObject().GetComponent<CardVendor>();
            // A negative stock is counted as a single card, otherwise stock copies are added, so a
            // stock of 0 adds nothing.
            if (vendor.stock < 0)
            {
                totalCards.Add(NameToCardType(vendor._cardData.cardID));
            }
            else
            {
                for (int j = 0; j < vendor.stock; j++)
                {
                    totalCards.Add(NameToCardType(vendor._cardData.cardID));
                }
            }
        }
        for (int i = 0; i < availableResources_Chests.Length; i++)
        {
            // A chest counts its card only while its damageable is alive; once broken, the dropped
            // card is counted through m_cardPickUps.
            if (availableResources_Chests[i].GetSpawnedGameObject() != null && availableResources_Chests[i].GetSpawnedGameObject().GetComponent<BaseDamageable>().GetIsAlive())
            {
                totalCards.Add(NameToCardType(availableResources_Chests[i].card.cardID));
            }
        }
        for (int i = 0; i < m_cardPickUps.Count; i++)
        {
            if (m_cardPickUps[i] == null)
            {
                m_cardPickUps.RemoveAt(i);
                i--;
            }
            else
            {
                totalCards.Add(NameToCardType(m_cardPickUps[i].GetPlayerCardData().cardID));
            }
        }

        if (DEBUG)
        {
            Debug.LogError(totalCards.Count);
        }

        // Cleared before matching so a requirement met on an earlier frame cannot carry over when
        // cards have since been used.
        for (int i = 0; i < m_foundNeededCards.Length; i++)
        {
            m_foundNeededCards[i] = false;
        }

        // Pass 0 matches specific types and pass 1 matches Any, each consuming one card; with
        // needs [Any, Elevate] and cards [Elevate, Purify], Elevate takes Elevate and Any takes
        // Purify, whereas array order would let Any take Elevate and leave Elevate unmet.
        for (int pass = 0; pass < 2; pass++)
        for (int i = 0; i < neededCards.Length; i++)
        {
            if ((neededCards[i] == CardTypes.Any) != (pass == 1)) continue;
            for (int j = 0; j < totalCards.Count; j++)
            {
                // Any also accepts Invalid entries, so cards with unrecognised IDs can still
                // satisfy an Any requirement.
                if (neededCards[i] == totalCards[j] || neededCards[i] == CardTypes.Any)
                {
                    m_foundNeededCards[i] = true;
                    totalCards.RemoveAt(j);
                    break;
                }
            }
        }

        bool anyMissingCard = false;
        for (int i = 0; i < m_foundNeededCards.Length; i++)
        {
            if (!m_foundNeededCards[i])
            {
                anyMissingCard = true;
                break;
            }
        }

        

        // Starts true and is cleared when any protected thing is gone, so it ends false as soon as
        // one is destroyed.
        bool destroyedThing = true;
        for (int i = 0; i < dontDestroy.Length; i++)
        {
            // A dontDestroy spawner that has not spawned its damageable also counts as destroyed.
            if (dontDestroy[i].GetSpawnedDamageable() == null || !dontDestroy[i].GetSpawnedDamageable().GetIsAlive())
            {
                destroyedThing = false;
            }
        }

        for (int i = 0; i < dontKill.Length; i++)
        {
            if (dontKill[i].HasSpawnedEnemy && !dontKill[i].GetSpawnedEnemy().GetIsAlive())
            {
                destroyedThing = false;
            }
        }

        for (int i = 0; i < dontDestroy_Breakable.Length; i++)
        {
            if (!dontDestroy_Breakable[i].GetIsAlive())
            {
                destroyedThing = false;
            }
        }

        if (DEBUG)
        {
            if (linkedFailStateDetector != null)
            {
                Debug.Log(destroyedThing + "   " + RM.drifter.GetIsGrounded() + "     " + linkedFailStateDetector.HasTriggered());
            }
        }

        // Grounding or the latched m_hasBeenGrounded is required, so the timers only run while the
        // failure condition holds; any frame without it resets both to zero.
        if (((anyMissingCard && failState == FailStateType.NotEnoughCards) || (!destroyedThing && failState == FailStateType.DestroyedPath))
            && (RM.drifter.GetIsGrounded() || m_hasBeenGrounded))
        {
            m_triggerDelayTimer += Time.deltaTime;
            m_preTriggerTimer += Time.deltaTime;
            // After 0.2 seconds the grounded requirement latches, so jumping partway through does
            // not restart the 2 second count.
            if (m_preTriggerTimer > 0.2f)
            {
                m_hasBeenGrounded = true;
            }
        }
        else
        {
            m_triggerDelayTimer = 0.0f;
            m_preTriggerTimer = 0.0f;
        }

        // While the linked detector has not tripped this returns every frame, and the timer keeps
        // growing, so this trips on the first frame after the linked one does.
        if (m_triggerDelayTimer >= 2.0f)
        {
            //Wait until the linked fail state detector has triggered
            if (linkedFailStateDetector != null && !linkedFailStateDetector.HasTriggered())
            {
                return;
            }

            Debug.LogWarning("Fail state detector: " + gameObject.name + "   has been tripped");
            // Whether or not it shows the alert, the detector disables itself and marks itself
            // triggered, so it trips at most once and its primary can see it.
            if (!m_dontTrigger)
            {
                RM.alertManager.SetAlert(PlayerUIAlertManager.AlertType.Restart, true);
            }
            this.enabled = false;
            m_triggered = true;
        }
    }

    /// <summary>
    /// Maps the three recognised card IDs to card types by exact string match; any other ID yields
    /// Invalid.
    /// </summary>
    CardTypes NameToCardType(string name)
    {
        if (name == "PISTOL")
        {
            return CardTypes.Elevate;
        }
        else if (name == "MACHINEGUN")
        {
            return CardTypes.Purify;
        }
        else if (name == "RIFLE")
        {
            return CardTypes.Godspeed;
        }

        return CardTypes.Invalid;
    }
}
