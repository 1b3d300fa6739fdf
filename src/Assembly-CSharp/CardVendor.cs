/*
 * A vending machine that never dies. A hit starts a timed vend, with shaking and a shader progress
 * effect, while stock remains and no card is vending or waiting to be picked up. When the timer
 * passes _vendingTime it spawns the configured card pickup, lowers stock and records the use in
 * save data and achievements. Picking up the card clears the waiting flag so the next hit can vend
 * again. Between vends the progress effect drains eight times faster than it filled.
 */
using System;
using UnityEngine;

public class CardVendor : BaseDamageable
{
    float _vendingTimer;
    bool _isVending;
    public PlayerCardData _cardData;
    public int stock;
    public TMPro.TextMeshPro stockText;

    bool _isCardSpawnedAndNotCollected;
    public Renderer _bodyRenderer;
    Material _bodyMat;
    Material _bodyMat2;
    Material _neonMat;
    public UICard _uiCard;
    public float _vendingTime = 3;
    public Vector3 _cardSpawnPosition = Vector3.zero;
    Vector3 _startPosition;
    public float _shakeDist;
    public float _shakeOmega;
    public bool vendOnStart;
    float m_fadeStrength;
    public Action<CardPickup> OnVendAction;

    public void SetCard(PlayerCardData data) {
        _cardData = data;
        SetBodyGlowColor(data.cardColor);
        PlayerCard card = new PlayerCard();
        card.data = data;
        // The displayed card starts with a full clip.
        card.currentAmmo = card.data.clipSize;

        _uiCard.SetCard(card, false, true);

        _uiCard.SetCardAmmo(card);
    }

    void SetBodyGlowColor(Color c) {
        // Body materials get a desaturated tint, while the neon pulse keeps the full card colour.
        _bodyMat.SetColor("_Color", c.Saturation(0.25f));
        _bodyMat2.SetColor("_Color", c.Saturation(0.25f));
        _neonMat.SetColor("_PulseColor", c);
    }

    public override void Setup() {
        // Effectively unkillable; OnHit also passes 0 damage to the base.
        maxHealth = int.MaxValue;
        base.Setup();

        // Needs a child renderer under the body and at least three materials on the body renderer.
        _bodyMat2 = _bodyRenderer.transform.GetChild(0).GetComponent<Renderer>().material;
        _bodyMat = _bodyRenderer.materials[1];
        _neonMat = _bodyRenderer.materials[2];
        if (_cardData != null) {
            SetCard(_cardData);
        }
        SetReloadShaderFXAmount(0);
        _startPosition = transform.position;
        if (vendOnStart) {
            // Vending on start skips the timer, the sound and the achievement count, but still
            // uses up one stock.
            VendCard();
        }

        // At setup the counter is hidden when stock is zero or less.
        stockText.gameObject.SetActive(stock > 0);
        stockText.text = stock.ToString();
    }

    public override void OnUpdate(float deltaTime) {
        base.OnUpdate(deltaTime);
        if (_isVending) {
            _vendingTimer += 1 * deltaTime;
            SetReloadShaderFXAmount(_vendingTimer / _vendingTime);
            if (_vendingTimer > _vendingTime) {
                OnVendingComplete();
            }
            // Shakes around the position recorded at setup; VendCard puts the machine back there.
            transform.position = Utils.GetShakeOffsetPosition(_startPosition, _shakeDist, _shakeOmega);
        }
       else if(!_isCardSpawnedAndNotCollected) {
            // Draining at 8 per second against a fill of 1 per second empties a 3 s bar in 0.375
            // s.
            _vendingTimer -= 8 * deltaTime;
            _vendingTimer = Mathf.Max(0, _vendingTimer);
            if (_vendingTimer >= 0)
                SetReloadShaderFXAmount(_vendingTimer / _vendingTime);
        }
    }

    void OnVendingComplete() {
        VendCard();
        AudioController.Play("IMPACT_CARDVENDOR_DISPENSE", transform);

        GameDataManager.saveData.playerAchievementData.vendingMachineUses++;
        GameDataManager.SaveGame();
        Achievements.IncrementVendingMachineUses();
    }

    void VendCard() {
        SetReloadShaderFXAmount(1);
        _isVending = false;
        // The pickup callback clears the waiting state and resets the shader once the card is
        // collected.
        bool spawned = CardPickup.Spawn(_cardData, GetCardSpawnPosition(), out CardPickup card, () => { OnCardPickup(); });
        
        _isCardSpawnedAndNotCollected = true;
        transform.position = _startPosition;
        // Stock drops even when the pickup failed to spawn, but OnVendAction fires only for a
        // spawned card.
        stock--;
        stockText.text = stock.ToString();
        if (spawned) {
            OnVendAction?.Invoke(card);
        }
        // The card background fades only when stock reaches exactly zero.
        if(stock == 0) {
            _uiCard.UICards[0].FadeOutBackground();
        }
    }

    void OnVendingStart() {
        _isVending = true;
        _vendingTimer = 0;
        AudioController.Play("IMPACT_CARDVENDOR_HIT_SUCCESS", transform);
        AudioController.Play("ITEM_CARDVENDOR_WINDUP", transform);

    }

    void OnVendingHitInProgress() {

    }

    void OnCardPickup() {
        _isCardSpawnedAndNotCollected = false;
        SetReloadShaderFXAmount(0);
    }

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown) {
        // Base handling runs with 0 damage, so hit reactions occur but health never drops.
        base.OnHit(hitPosition, 0, damageSource);
        
        if(stock == 0) {
            return false;
        }

        // Hits during a vend or while a card waits are routed to a handler with no effect.
        if(_isVending || _isCardSpawnedAndNotCollected) {
            OnVendingHitInProgress();
        }
        else {
            OnVendingStart();
        }
        return false; //Never counts as dead
    }

    Vector3 GetCardSpawnPosition() {
        return transform.TransformPoint(_cardSpawnPosition);
    }

    private void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(GetCardSpawnPosition(), 0.1f);
    }
}
