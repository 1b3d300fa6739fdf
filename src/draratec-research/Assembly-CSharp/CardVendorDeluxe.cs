/*
 * A vending machine that the player hits to trade in their cards. A hit from within range, while
 * the machine is idle and has stock, starts vending. The player's current deck and hand are
 * animated flying into the slot, and the deck is then cursed. The machine shakes while a timer
 * fills the reload shader. When the timer runs out, it spawns one pickup per hand card plus a
 * KATANA card. Each collected pickup calls back and lowers the outstanding count. Setup caches
 * materials and must run before OnUpdate or OnHit.
 */
using UnityEngine;
using TMPro;

public class CardVendorDeluxe : BaseDamageable
{
    /// <summary>
    /// Counts up by one per second while vending. It drains again only once every dealt pickup is
    /// collected. Divided by _vendingTime, it gives the reload shader amount.
    /// </summary>
    float _vendingTimer;
    private bool _isVending;
    public PlayerCardData[] hand;
    public int stock;
    public TextMeshPro stockText;
    public GameObject slot;
    public Renderer _bodyRenderer;
    private Material _bodyMat;
    private Material _bodyMat2;
    private Material _neonMat;
    public UICard _uiCard;
    /// <summary>
    /// Number of spawned pickups not yet collected. While it is above zero, hits cannot start a new
    /// vend and the timer does not drain.
    /// </summary>
    private int m_numDelt;
    private Vector3 _startPosition;
    public float _shakeDist;
    public float _shakeOmega;
    public float _vendingTime = 3f;
    public Vector3 _cardSpawnPosition = Vector3.zero;

    public bool vendOnStart;

    private void SetBodyGlowColor(Color c)
    {
        // The two body materials get the colour passed through Saturation(0.25f), while the neon
        // pulse keeps the full colour.
        _bodyMat.SetColor("_Color", c.Saturation(0.25f));
        _bodyMat2.SetColor("_Color", c.Saturation(0.25f));
        _neonMat.SetColor("_PulseColor", c);
    }

    public override void Setup()
    {
        // The vendor cannot be killed: maxHealth is raised before base.Setup runs, and OnHit
        // forwards zero damage.
        maxHealth = int.MaxValue;

        base.Setup();

        // Requires a Renderer on the body's first child and at least three materials on the body
        // renderer.
        _bodyMat2 = _bodyRenderer.transform.GetChild(0).GetComponent<Renderer>().material;

        _bodyMat = _bodyRenderer.materials[1];
        _neonMat = _bodyRenderer.materials[2];

        // Only hand[0] sets the glow colour and the displayed UI card, so a non-null hand needs at
        // least one entry.
        if (hand != null)
        {
            SetBodyGlowColor(hand[0].cardColor);

            PlayerCard playerCard = new PlayerCard();
            playerCard.data = hand[0];
            playerCard.currentAmmo = playerCard.data.clipSize;
            _uiCard.SetCard(playerCard, false);
            _uiCard.SetCardAmmo(playerCard);
        }
        // Clears the shader first; vendOnStart then sets it to 1 through VendCard.
        SetReloadShaderFXAmount(0);
        _startPosition = base.transform.position;
        if (vendOnStart)
            VendCard();

        // The stock label is hidden once stock is zero or below.
        stockText.gameObject.SetActive(stock > 0);
        stockText.text = stock.ToString();
    }

    private float m_cardBackStrength = 1;
    /// <summary>
    /// Used both for the card-backing effect and to reject hits from farther away.
    /// </summary>
    private float m_activationRange = 16f;

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        if (stock != 0)
        {
            float dist = Vector3.Distance(transform.position, RM.playerPosition);
            // Target is 1 while the player is over 16 units away, pickups are outstanding, or
            // vending is running, and 0 otherwise. At 10 per second, a full change takes 0.1 s.
            m_cardBackStrength = Mathf.MoveTowards(m_cardBackStrength, (dist > m_activationRange || m_numDelt > 0 || _isVending) ? 1 : 0, deltaTime * 10);
            _uiCard.UICards[0].SetCardBackingDissolveAmount(m_cardBackStrength);
        }

        if (_isVending)
        {
            _vendingTimer += 1f * deltaTime;
            SetReloadShaderFXAmount(_vendingTimer / _vendingTime);

            // VendCard clears _isVending, so completion fires once per vend. With _vendingTime 3,
            // that is the first frame after 3 seconds.
            if (_vendingTimer > _vendingTime)
                OnVendingComplete();

            // Shakes around the stored start position so the body never drifts; VendCard puts it
            // back.
            transform.position = Utils.GetShakeOffsetPosition(_startPosition, _shakeDist, _shakeOmega);
        }
        else
        {
            if (m_numDelt <= 0)
            {
                // Drains at 8 per second against filling at 1, so a full 3-second timer empties in
                // 0.375 s.
                _vendingTimer -= 8f * deltaTime;
                _vendingTimer = Mathf.Max(0, _vendingTimer);
                if (_vendingTimer >= 0f)
                    SetReloadShaderFXAmount(_vendingTimer / _vendingTime);
            }
        }
    }

    private void OnVendingComplete()
    {
        VendCard();
        AudioController.Play("IMPACT_CARDVENDOR_DISPENSE", this.transform);
        GameDataManager.saveData.playerAchievementData.vendingMachineUses++;
        GameDataManager.SaveGame();
        Achievements.IncrementVendingMachineUses();
    }

    void VendCard()
    {
        SetReloadShaderFXAmount(1);
        _isVending = false;

        // One slot per hand card plus one extra for the KATANA card.
        m_numDelt = hand.Length + 1;

        Vector3 pos;

        for (int i = 0; i < m_numDelt; i++)
        {
            // Spreads cards along the vendor's right axis. With two hand cards, m_numDelt is 3,
            // giving offsets -1.5, -0.5 and 0.5.
            pos = transform.right * (i - (m_numDelt * 0.5f));
            // Every index except the last takes its hand card; the last takes KATANA.
            if (i < m_numDelt-1)
                CardPickup.Spawn(hand[i], GetCardSpawnPosition() + pos, out var pickup, () => { OnCardPickup(); });
            else
            {
                CardPickup.Spawn(Singleton<Game>.Instance.GetGameData().GetCard("KATANA"), GetCardSpawnPosition() + pos, out var pickup, () => { OnCardPickup(); });
            }
        }

        transform.position = _startPosition;

        // Each vend uses one stock. At zero, OnHit ignores hits and the UI background fades.
        stock--;
        stockText.text = stock.ToString();

        if (stock == 0)
            _uiCard.UICards[0].FadeOutBackground();
    }

    void OnVendingStart()
    {
        _isVending = true;
        // Restarts the fill from empty even if the drain had not finished.
        _vendingTimer = 0;

        //HIT
        AudioController.Play("IMPACT_CARDVENDOR_HIT_SUCCESS", this.transform);
        AudioController.Play("ITEM_CARDVENDOR_WINDUP", this.transform);

        //EFFECT
        int cardIndex = 0;
        // Deck and hand together set the spacing of the flying card visuals.
        int numCards = RM.mechController.GetCurrentDeck().Count + RM.mechController.GetCurrentHand().Count;
        for (int i = 0; i < RM.mechController.GetCurrentDeck().Count; i++)
        {
            SpawnCard(RM.mechController.GetCurrentDeck()[i], cardIndex++, numCards);
        }
        for (int i = 0; i < RM.mechController.GetCurrentHand().Count; i++)
        {
            SpawnCard(RM.mechController.GetCurrentHand()[i], cardIndex++, numCards);
        }

        // Called only after the visuals are built from the current deck and hand.
        RM.mechController.OnCurseDeck();
    }

    void SpawnCard(PlayerCard card, int cardIndex, int numCards)
    {
        var newCardPickup = Utils.CreateObjectFromResources("UICard", "VendorPay_" + card.data.cardName);
        newCardPickup.SetLayer(LayerMask.NameToLayer("Default"));
        // Starts 80% of the way from a point 3 units in front of the slot toward a point just
        // below the camera. Each card is spread by its index on both ends.
        newCardPickup.transform.position = Vector3.Lerp(slot.transform.position + slot.transform.forward * 3 + Vector3.up + slot.transform.right * (cardIndex - (numCards * 0.5f)),
                RM.mechController.playerCamera.cam.transform.position + Vector3.down * 0.7f + RM.mechController.playerCamera.cam.transform.right * (cardIndex - (numCards * 0.5f)) * 0.2f, 0.8f);
        newCardPickup.transform.localScale = Vector3.one * 0.25f;
        Vector3 camForwardFlat = RM.mechController.playerCamera.cam.transform.forward;
        // Flattening the camera forward keeps the card upright, then tilts it 45 degrees.
        camForwardFlat[1] = 0; camForwardFlat = camForwardFlat.normalized;
        newCardPickup.transform.rotation = Quaternion.LookRotation(camForwardFlat, Vector3.up) * Quaternion.Euler(45, 0, 0);
        // Eases over 0.5 s to one unit in front of the slot, then over 0.1 s to one unit behind
        // it, then destroys the object. With 5 cards, FloorToInt(2.5) is 2, so offsets run -1 to
        // 1.
        TorvaBexEasing.EasePositionTo(newCardPickup.transform, slot.transform.position + slot.transform.forward + slot.transform.right * (cardIndex - Mathf.FloorToInt(numCards * 0.5f)) * 0.5f, 0.5f, TorvaBexEasing.EaseType.EaseInQuad,
            () =>
            {
                TorvaBexEasing.EasePositionTo(newCardPickup.transform, slot.transform.position + -slot.transform.forward + slot.transform.right * (cardIndex - Mathf.FloorToInt(numCards * 0.5f)) * 0.5f, 0.1f, TorvaBexEasing.EaseType.Linear,
                    () =>
                    {
                        Destroy(newCardPickup);
                    }
                );
            }
        );

        TorvaBexEasing.EaseLocalRotationTo(newCardPickup.transform, Quaternion.LookRotation(Vector3.up, -slot.transform.forward), 0.3f, TorvaBexEasing.EaseType.Linear);

        // Builds a separate PlayerCard at rank 0 for display, leaving the passed card's fields
        // unchanged.
        PlayerCard pc = new PlayerCard();
        pc.data = card.data;
        pc.currentAmmo = card.currentAmmo;
        pc.rank = 0;
        UICard cardUI = newCardPickup.GetComponent<UICard>();
        cardUI.hideBG = true;
        cardUI.isWorldSpaceCard = true;
        cardUI.SetCard(pc, false);
        cardUI.SetCardAmmo(pc);
    }

    void OnVendingHitInProgress()
    {

    }

    void OnCardPickup()
    {
        // When the last pickup is collected, the shader clears and hits can start vending again.
        m_numDelt--;
        if (m_numDelt <= 0)
            SetReloadShaderFXAmount(0);
    }

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        // Zero damage to the base, so the hit reaction runs without any health loss.
        base.OnHit(hitPosition, 0, damageSource);

        // Returns false in every case.
        if (stock == 0 || Vector3.Distance(transform.position, RM.playerPosition) > m_activationRange)
        {
            return false;
        }

        // Hits during vending, or while pickups are still uncollected, do not restart it.
        if(_isVending || m_numDelt > 0)
            OnVendingHitInProgress();
        else
            OnVendingStart();

        return false;
    }

    Vector3 GetCardSpawnPosition()
    {
        // _cardSpawnPosition is a local offset, converted to world space.
        return transform.TransformPoint(_cardSpawnPosition);
    }

    private void OnDrawGizmosSelected()
    {
        UnityEngine.Gizmos.DrawWireSphere(GetCardSpawnPosition(), 0.1f);
    }
}
