/*
 * Renders one card layer, either through a skinned mesh with a body material and a design material
 * or through a UICardBakedGraphic. SetCard writes textures, tint and ammo into the materials and
 * records which textures it overrode, so Reset can restore the defaults read at Start. OnUpdate is
 * registered with UpdateManager while the component is enabled; it moves the layer on its own
 * position spring and decays the flash value. Rip runs a coroutine that bends the mesh, dissolves
 * it and then calls back.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode()]
public class UICardAesthetics : MonoBehaviour, IManagedUpdateBehaviour {
  SpringVector3 _internalPositionSpring = new SpringVector3(26, 1.25f);

  public bool isHeroCard;
  public TextMeshPro textAmmo;
  public TextMeshPro textDiscardAmmo;
  public TextMeshPro textAmmoMax;
  public GameObject ammoHolder;
  public TextMeshPro textDiscardAbility;
  public TorvaBexLocalizedText textDiscardAbility_Localized;

  public Material textAmmoNormalMaterial;
  public Material textAmmoOverstockMaterial;

  public UICardBakedGraphic cardBakedGraphic;
  public SkinnedMeshRenderer cardRenderer;
  Material _cardMat;
  Material _cardDesignMat;

  /// <summary>
  /// Renderer.materials returns instanced copies, so the first result is cached and all later
  /// writes go to that same instance of material 0.
  /// </summary>
  public Material CardMat {
    get {
      if (_cardMat == null) {
        _cardMat = cardRenderer.materials[0];
       }
      return _cardMat;
    }
  }

  public Material CardDesignMat {
    get {
      if (_cardDesignMat == null) {
        _cardDesignMat = cardRenderer.materials[1];
      }
      return _cardDesignMat;
    }
  }

  public Renderer fakeAAFrame;
  public Animation fxShine;

  private const float FLASH_DECAY = 11f;

  Vector3 _startLocalPosition;
  bool _currentlyInHand = false;

  PlayerCard _currentCard;


  /// <summary>
  /// Guards Start, which SetCard also calls directly so a layer can be set before Unity runs Start.
  /// The setup runs only once.
  /// </summary>
  private bool m_init = false;


  void Start() {
    if (m_init) {
      return;
    }
    m_init = true;
    _startLocalPosition = transform.localPosition;
    ResetSpringPosition();
    ResetRip();
    SetVisible(true);
    if (!_defaultTexturesRetrieved) {
      RetrieveDefaultTextures();
    }
  }

  /// <summary>
  /// Reads the textures before SetCard overrides them. The fields are static, so one set of
  /// defaults is shared by all layers.
  /// </summary>
  private void RetrieveDefaultTextures() {
    _defaultCardDesignTexture = CardDesignMat.GetTexture(UICard._IDTexture);
    _defaultCardBGTexture = CardMat.GetTexture(UICard._IDTexture);
    _defaultColorMaskTexture = CardMat.GetTexture(UICard._IDColorMask);
  }

  public void Reset() {
    ResetSpringPosition();
    ResetRip();
    ResetMaterials();
    if (fxShine != null) {
      fxShine.Stop();
    }
  }

  /// <summary>
  /// Only textures that SetCard flagged as overridden are restored; then every flag is cleared.
  /// </summary>
  private void ResetMaterials() {
    if (_cardDesignTextureOverridden) {
      CardDesignMat.SetTexture(UICard._IDTexture, _defaultCardDesignTexture);
    }

    if (_cardBGTextureOverridden) {
      CardMat.SetTexture(UICard._IDTexture, _defaultCardBGTexture);
    }

    if (_cardColorMaskTextureOverridden) {
      CardMat.SetTexture(UICard._IDColorMask, _defaultColorMaskTexture);
    }

    _cardDesignTextureOverridden = _cardBGTextureOverridden = _cardColorMaskTextureOverridden = false;
  }

  #region functions

  // Interface functions
  public void ResetSpringPosition() {
    _internalPositionSpring.ForcePosition(_startLocalPosition);
  }

  private void CheckDiscardAmmoVisibility(bool visible) {
    if (textDiscardAmmo) {
      // The discard ammo text appears only for Miracle cards, and only while the layer is visible.
      if (visible && _currentCard != null && _currentCard.data.discardAbility == PlayerCardData.DiscardAbility.Miracle) {
        textDiscardAmmo.gameObject.SetActive(true);
      }
      else {
        textDiscardAmmo.gameObject.SetActive(false);
      }
    }
  }

  public void SetVisible(bool visible) {
    if (textAmmo) {
      textAmmo.gameObject.SetActive(visible);
    }
    if (textDiscardAbility) {
      textDiscardAbility.gameObject.SetActive(visible);
    }
    CheckDiscardAmmoVisibility(visible);
    // While a rip runs, showing the layer cancels the rip and resets rip and dissolve to 0, and
    // hiding leaves the rip running. With no rip, dissolve is set to 0 when visible and 1 when
    // hidden.
    if (_ripRoutine != null) {
      if (visible) {
        ResetRip();
      }
    }
    else {
      SetDissolveAmount(visible ? 0.0f : 1.0f);
    }

    if (fakeAAFrame != null) {
      fakeAAFrame.enabled = visible;
    }
    if (fxShine != null) {
      fxShine.gameObject.SetActive(visible);
    }
  }

  public void SetCard(PlayerCard card, bool useBakedGraphic) {
    // Start is called first so the start position and default textures exist before any texture is
    // overridden.
    Start();
    // Materials are rewritten only when the card object changes. The ability text and ammo below
    // are refreshed on every call.
    if (card != _currentCard) {
      if (useBakedGraphic && cardBakedGraphic != null) {
        cardBakedGraphic.SetCard(card.data);
        cardRenderer.enabled = false;
      }
      else {
        if (cardBakedGraphic != null) {
          cardBakedGraphic.ClearCards();
        }
        cardRenderer.enabled = true;

        if (card.data.cardDesignTexture != null) {
          CardDesignMat.SetTexture(UICard._IDTexture, card.data.cardDesignTexture);
          _cardDesignTextureOverridden = true;
        }

        if (card.data.cardBGTextureOverride != null) {
          CardMat.SetTexture(UICard._IDTexture, card.data.cardBGTextureOverride);
          _cardBGTextureOverridden = true;
        }

        if (card.data.cardColorMaskTextureOverride != null) {
          CardMat.SetTexture(UICard._IDColorMask, card.data.cardColorMaskTextureOverride);
          _cardColorMaskTextureOverridden = true;
        }

        CardMat.SetColor(UICard._IDTint, card.data.cardColor);
      }
      _currentCard = card;
    }
    UpdateCardAbilityDisplay(card);
    SetCardAmmo(card);
  }

  private void OnEnable() {
    UpdateManager.SubscribeToUpdate(this);
  }

  private void OnDisable() {
    UpdateManager.UnsubscribeFromUpdate(this);
  }

  public void OnUpdate(float deltaTime) {
    _internalPositionSpring.Update();
    transform.localPosition = _internalPositionSpring.CurrentPos;
    // Flash eases toward 0 by FLASH_DECAY times deltaTime on each update. At 60 fps that factor is
    // about 0.18, so a flash of 1 falls to about 0.82 and then 0.67.
    UpdateFlashAmount(Mathf.Lerp(CardMat.GetFloat(UICard._IDFlash), 0.0f, FLASH_DECAY * deltaTime));
    if (_currentCard != null) {
      if ((_currentCard.data.discardAbility == PlayerCardData.DiscardAbility.Telefrag) || (_currentCard.data.discardAbility == PlayerCardData.DiscardAbility.Rapture)) {

        // Telefrag and Rapture layers pulse. The sine term runs from 0 to 1.5 and being in hand
        // adds 1, so _Active stays between 1 and 2.5 in hand and between 0 and 1.5 otherwise.
        CardMat.SetFloat(UICard._IDActive, (_currentlyInHand ? 1: 0) + (Mathf.Sin(Time.time * 3f) + 1) * 0.75f);
      }
    }
  }

  #endregion Interface functions

  private const float BOOK_OF_LIFE_PULSE_AMOUNT = 0.75f;
  private const float BOOK_OF_LIFE_PULSE_SPEED = 3f;


  #region rip

  private const float RIP_TIME = 0.22f;
  private const float RIP_HANGTIME = 0.01f;
  private const float RIP_DISSOLVE_TIME = 0.3f;

  private static bool _defaultTexturesRetrieved;

  private static Texture _defaultCardDesignTexture;
  private static Texture _defaultCardBGTexture;
  private static Texture _defaultColorMaskTexture;

  private bool _cardDesignTextureOverridden;
  private bool _cardBGTextureOverridden;
  private bool _cardColorMaskTextureOverridden;

  /// <summary>
  /// True from Rip until ResetRip clears the handle. The routine does not clear the handle itself
  /// when it ends.
  /// </summary>
  public bool IsRipping() {
    return _ripRoutine != null;
  }

  public void ResetRip() {
    if (_ripRoutine != null) {
      StopCoroutine(_ripRoutine);
      _ripRoutine = null;
    }
    SetRipAmount(0);
    SetDissolveAmount(0);
  }

  Coroutine _ripRoutine;

  public void Rip(System.Action onComplete) {
    Flash();
    ResetRip();
    _ripRoutine = StartCoroutine(RipRoutine(onComplete));
    // The layer's spring target moves by (0.5, 1, 1), so the layer drifts away while it tears.
    _internalPositionSpring.TargetValue = _startLocalPosition + new Vector3(0.5f, 1, 1);
    SetFakeAA(false);
    if (fxShine != null) {
      fxShine.Stop();
    }
  }

  /// <summary>
  /// Hides the texts, eases the rip from 0 to 1 over RIP_TIME, waits RIP_HANGTIME, dissolves over
  /// RIP_DISSOLVE_TIME, then calls onComplete. The final values are set explicitly because the
  /// loops can stop short of 1.
  /// </summary>
  private System.Collections.IEnumerator RipRoutine(System.Action onComplete) {
    if (textAmmo) {
      textAmmo.gameObject.SetActive(false);
    }
    if (textDiscardAbility) {
      textDiscardAbility.gameObject.SetActive(false);
    }
    if (textDiscardAmmo) {
      textDiscardAmmo.gameObject.SetActive(false);
    }
    float timer = 0.0f;
    while (timer <= RIP_TIME) {
      SetRipAmount(TorvaBexEasing.EaseOutExpo(0.0f, 1.0f, timer / RIP_TIME));
      timer += 1.0f * Time.deltaTime;
      yield return null;
    }
    SetRipAmount(1);
    yield return new WaitForSeconds(RIP_HANGTIME);
    timer = 0.0f;

    while (timer <= RIP_DISSOLVE_TIME) {
      SetDissolveAmount(TorvaBexEasing.EaseOutCirc(0.0f, 1.0f, timer / RIP_DISSOLVE_TIME));
      timer += 1.0f * Time.deltaTime;
      yield return null;
    }
    SetDissolveAmount(1);
    onComplete();
  }

  #endregion rip

  #region utility

  public void SetCollectible(bool collectible) {
    // An uncollectible card gets _Collectible 0.5 and a partial design dissolve of 0.4; a
    // collectible card gets 1 and 0.
    CardMat.SetFloat(UICard._IDCollectible, collectible ? 1.0f : 0.5f);
    CardDesignMat.SetFloat(UICard._IDDissolve, collectible ? 0.0f : 0.4f);
    if (cardBakedGraphic != null) {
      cardBakedGraphic.SetCollectible(collectible, false);
    }
  }

  public void Flash() {
    UpdateFlashAmount(1.0f);
  }

  public void FlashAmmo() {
    if (fxShine != null) {
      fxShine.Play();
    }
  }

  public void CollectCard() {
    // Non-hero layers snap to the start position and then jump by (-0.2, 1.5, 0), and the spring
    // pulls them back toward its target.
    if (!isHeroCard) {
      ResetSpringPosition();
      _internalPositionSpring.CurrentPos += new Vector3(-0.2f, 1.5f, 0);
    }
  }

  public void SetCardAmmo(PlayerCard card) {
    // Uses float division, so 6 of 12 gives 0.5. A max of 0 gives Infinity or NaN rather than an
    // exception.
    CardMat.SetFloat(UICard._IDAmmo, (float)card.currentAmmo / (float)card.GetMaxAmmo());
  }

  public void SetInHand(bool inHand) {
    CardMat.SetFloat(UICard._IDActive, inHand ? 1 : 0);
    _currentlyInHand = inHand;
  }

  #endregion utility

  #region forwarders

  private void UpdateCardAbilityDisplay(PlayerCard card) {
    if (textDiscardAbility) {
      textDiscardAbility_Localized.SetKey(UICard.GetAbilityNameFormatted(card.data));
    }
  }

  private void SetRipAmount(float t) {
    // Blend shape 0 carries the tear, scaled to Unity's 0 to 100 weight range. The _Rip flag turns
    // on only above 0.025: t = 0.02 leaves it off and t = 0.03 turns it on.
    cardRenderer.SetBlendShapeWeight(0, t * 100f);
    CardMat.SetFloat(UICard._IDRip, t > 0.025f ? 1.0f : 0.0f);
    
  }

  private void SetDissolveAmount(float t) {
    // The backing dissolves linearly with t, while the design follows EaseOutCirc of t.
    CardMat.SetFloat(UICard._IDDissolve, t);
    CardDesignMat.SetFloat(UICard._IDDissolve, TorvaBexEasing.EaseOutCirc(0.0f, 1.0f, t));
  }

  private void UpdateFlashAmount(float t) {
    CardMat.SetFloat(UICard._IDFlash, t);
  }

  public void FadeOutBackground() {
    StartCoroutine(FadeOutBackgroundRoutine());
  }

  public void SetCardBackingDissolveAmount(float t) {
    CardMat.SetFloat(UICard._IDDissolve, t);
  }

  private System.Collections.IEnumerator FadeOutBackgroundRoutine() {
    float timer = 0.0f;
    while (timer <= 1.5f) {
      CardMat.SetFloat(UICard._IDDissolve, TorvaBexEasing.EaseOutCirc(0f, 1.0f, timer / 1.5f));
      timer += 1.0f * Time.deltaTime;
      yield return null;
    }
  }

  #endregion forwarders

  public void SetFakeAA(bool enabled) {
    fakeAAFrame?.gameObject.SetActive(enabled);
  }
}
