/*
 * Drives a card built from stacked UICardAesthetics layers, one per rank. SetCard binds a
 * PlayerCard to every layer, and SetCardRank shows the layers up to the rank. Screen cards follow
 * three springs toward targets set by SetTargetTransform. World-space cards are not moved; in the
 * deploy state they refresh whether an automatic consumable can be collected. OnDiscardAbility
 * rips the top layer and calls back when the rip ends. ResetAesthetics returns the springs to the
 * pose captured in Start and hides every layer so the pool can reuse the card.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class UICard : MonoBehaviour {
  /// <summary>
  /// Shader property IDs are computed once and shared with UICardAesthetics, which sets all of its
  /// material values through them.
  /// </summary>
  public static int _IDTexture = Shader.PropertyToID("_MainTex");
  public static int _IDTint = Shader.PropertyToID("_Tint");
  public static int _IDAmmo = Shader.PropertyToID("_Ammo");
  public static int _IDActive = Shader.PropertyToID("_Active");
  public static int _IDFlash = Shader.PropertyToID("_Flash");
  public static int _IDRip = Shader.PropertyToID("_Rip");
  public static int _IDDissolve = Shader.PropertyToID("_Dissolve");
  public static int _IDCollectible = Shader.PropertyToID("_Collectible");

  public static int _IDColorMask = Shader.PropertyToID("_ColorMask");

  /// <summary>
  /// Layers are indexed by rank. Index 0 alone also takes ammo flashes and the collectible state.
  /// </summary>
  public UICardAesthetics[] UICards;

  public SpringVector3 positionSpring;
  public SpringVector3 rotationSpring;
  public SpringVector3 scaleSpring;

  public bool isWorldSpaceCard;

  bool _inHand = false;
  private bool _heroDidDiscardAbility;

  public bool HeroDidDiscardAbility
  {
    get { return _heroDidDiscardAbility; }
  }

  public GameObject cardBG;

  public GameObject cardShadowcaster;

  public bool hideBG;

  public bool forceHideShadowcaster = false;

  PlayerCardData _cardData;
  PlayerCard _playerCard;


  /// <summary>
  /// The start pose captured here is what ResetAesthetics, and so pooled reuse, snaps back to.
  /// </summary>
  void Start () {
    cardBG.SetActive(!hideBG);
    _startLocalPosition = transform.localPosition;
    positionSpring.TargetValue = _startLocalPosition;
    positionSpring.CurrentPos = _startLocalPosition;

    _startRotation = transform.rotation.eulerAngles;
    rotationSpring.TargetValue = _startRotation;
    rotationSpring.CurrentPos = _startRotation;
  }

  public bool IsRipping() {
    for (int i = 0; i < UICards.Length; i++) {
      if (UICards[i].IsRipping()) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Maps the discard ability to a localisation key and falls back to the enum name for unlisted
  /// values. For example, Consumable with Ammo gives "Interface/DISCARD_AMMO", and a consumable of
  /// another type gives that type's name. Rapture and Telefrag share one key. None, or any card
  /// with cannotDropCard set, gives an empty string.
  /// </summary>
  public static string GetAbilityNameFormatted(PlayerCardData data) {
    PlayerCardData.DiscardAbility ability = data.discardAbility;

    string formatted = ability.ToString();
    if (ability == PlayerCardData.DiscardAbility.Jump) {
      formatted = "Interface/DISCARD_ELEVATE";
    }
    else if (ability == PlayerCardData.DiscardAbility.Dash) {
      formatted = "Interface/DISCARD_GODSPEED";
    }
    else if (ability == PlayerCardData.DiscardAbility.Stomp) {
      formatted = "Interface/DISCARD_STOMP";
    }
    else if (ability == PlayerCardData.DiscardAbility.Mine) {
      formatted = "Interface/DISCARD_PURIFY";
    }
    else if (ability == PlayerCardData.DiscardAbility.Kickback) {
      formatted = "Interface/DISCARD_EXPEL";
    }
    else if (ability == PlayerCardData.DiscardAbility.Zipline) {
      formatted = "Interface/DISCARD_DOMINION";
    }
    else if (ability == PlayerCardData.DiscardAbility.Rapture || ability == PlayerCardData.DiscardAbility.Telefrag) {
      formatted = "Interface/DISCARD_BOOKOFLIFE";
    }
    else if (ability == PlayerCardData.DiscardAbility.Fireball) {
      formatted = "Interface/DISCARD_FIREBALL";
    }
    else if (ability == PlayerCardData.DiscardAbility.Consumable) {
      if (data.consumableType == PlayerCardData.ConsumableType.Health) {
        formatted = "Interface/DISCARD_HEALTH";
      }
      else if (data.consumableType == PlayerCardData.ConsumableType.Ammo) {
        formatted = "Interface/DISCARD_AMMO";
      }
      else {
        formatted = data.consumableType.ToString();
      }
    }
    else if (ability == PlayerCardData.DiscardAbility.None) {
      formatted = string.Empty;
    }
    if (data.cannotDropCard) {
      formatted = string.Empty;
    }
    return formatted;
  }

  public void SetCard(PlayerCard card, bool onPickup = false, bool dontUseBakedCard = false) {
    _cardData = card.data;
    _playerCard = card;
    // A new card clears the discard flag left by an earlier OnDiscardAbility.
    _heroDidDiscardAbility = false;
    cardBG.SetActive(!hideBG);
    if (cardShadowcaster != null) {
      cardShadowcaster.SetActive(isWorldSpaceCard && !forceHideShadowcaster);
}
    for (int i = 0; i < UICards.Length; i++) {
      // Baked graphics are used only on world-space cards, and only when dontUseBakedCard is
      // false. The fake anti-aliasing frame is shown only on screen cards.
      UICards[i].SetCard(card, isWorldSpaceCard && !dontUseBakedCard);
      UICards[i].SetFakeAA(!isWorldSpaceCard);
    }
    SetCardRank(card.rank, onPickup);
  }

  public PlayerCardData GetCurrentCardData() {
    return _cardData;
  }

  public PlayerCard GetCurrentPlayerCard() {
    return _playerCard;
  }

  public void SetInHand(bool inHand) {
    for (int i = 0; i < UICards.Length; i++) {
      UICards[i].SetInHand(inHand);
    }
    _inHand = inHand;
  }

  public void ResetAesthetics() {
    positionSpring.TargetValue = _startLocalPosition;
    positionSpring.CurrentPos = _startLocalPosition;
    rotationSpring.TargetValue = _startRotation;
    rotationSpring.CurrentPos = _startRotation;
    foreach (UICardAesthetics ui_card in UICards) {
      ui_card.Reset();
      ui_card.gameObject.SetActive(false);
    }
  }

  public bool GetInHand() {
    return _inHand;
  }

  public void SetCardAmmo(PlayerCard card) {
    for (int i = 0; i < UICards.Length; i++) {
      UICards[i].SetCardAmmo(card);
    }
  }


  int _currentRank = -1;

  public int CurrentCardRank {
    get { return _currentRank; }
  }

  /// <summary>
  /// Layers 0 to rank are activated and shown; higher layers are only set invisible, not
  /// deactivated. With four layers and rank 2, layers 0 to 2 show and layer 3 dissolves. The
  /// collect animation plays on layer 2 only on a pickup where the previous rank was lower, so
  /// setting the same rank again does not replay it.
  /// </summary>
  public void SetCardRank(int rank, bool onPickup) {
    for (int i = 0; i < UICards.Length; i++) {
      if (i <= rank) {
        UICards[i].gameObject.SetActive(true);
        UICards[i].SetVisible(true);
        if (i == rank && onPickup && _currentRank < rank) {
          UICards[i].CollectCard();
        }
      }
      else {
        UICards[i].SetVisible(false);
      }
    }
    _currentRank = rank;
  }

  #region functions

  public void OnFire() {
    for (int i = 0; i < UICards.Length; i++) {
      UICards[i].Flash();
    }
  }

  public void OnCollectAmmo() {
    UICards[0].FlashAmmo();
  }

  /// <summary>
  /// A rank of 0 or below means the last layer is being discarded, so the background is hidden and
  /// HeroDidDiscardAbility becomes true. UICards[_currentRank] needs a rank inside the array, set
  /// by an earlier SetCard or SetCardRank.
  /// </summary>
  public void OnDiscardAbility(System.Action<UICard> onComplete) {
    if (_currentRank <= 0) {
      _heroDidDiscardAbility = true;
      cardBG.SetActive(false);
    }
    SetCardRank(_currentRank, false);
    UICards[_currentRank].ResetSpringPosition();
    // The springs snap to their targets so the rip starts from the final pose instead of
    // mid-motion.
    ForceSpringTargets();
    // onComplete receives this card after the layer's rip and dissolve have finished.
    UICards[_currentRank].Rip(() => {
      onComplete(this);
    });
  }

  #endregion

  public void SetTargetTransform(Transform t) {
    positionSpring.TargetValue = t.localPosition;
    rotationSpring.TargetValue = t.rotation.eulerAngles;
    scaleSpring.TargetValue = t.localScale;
  }

  public void SetTargetTransform(Vector3 position, Quaternion rotation, Vector3 localScale) {
    positionSpring.TargetValue = position;
    rotationSpring.TargetValue = rotation.eulerAngles;
    scaleSpring.TargetValue = localScale;
  }

  Vector3 _startLocalPosition;
  Vector3 _startRotation;
  void ForceSpringTargets() {
    positionSpring.CurrentPos = positionSpring.TargetValue;
    rotationSpring.CurrentPos = rotationSpring.TargetValue;
    scaleSpring.CurrentPos = scaleSpring.TargetValue;
  }

  private void SetCollectible(bool collectible) {
    UICards[0].SetCollectible(collectible);
  }

  void Update () {
    if (isWorldSpaceCard) {

      if (MainMenu.Instance().GetCurrentState() == MainMenu.State.DEPLOY) {

        if (RM.mechController && _cardData != null && _cardData.cardType == PlayerCardData.Type.SpecialConsumableAutomatic) {
          if (_cardData.consumableType == PlayerCardData.ConsumableType.Ammo) {
            SetCollectible(RM.mechController.GetCanPickupAmmo());
          }
          else if (_cardData.consumableType == PlayerCardData.ConsumableType.Health) {
            SetCollectible(RM.mechController.GetCanPickupHealth());
          }
          else if (_cardData.consumableType == PlayerCardData.ConsumableType.Tutorial) {
            // A tutorial card stays collectible unless cardShowcase holds true for its ID.
            if (GameDataManager.cardShowcase.ContainsKey(_cardData.cardID)) {
              SetCollectible(!GameDataManager.cardShowcase[_cardData.cardID]);
            }
            else {
              SetCollectible(true);
            }
          }

        }
      }
    }
    else {
      // Each spring is stepped every frame. Its current value is written to the local position, to
      // the rotation (from Euler angles) or to the local scale.
      positionSpring.Update();
      transform.localPosition = positionSpring.CurrentPos;

      rotationSpring.Update();
      transform.rotation = Quaternion.Euler(rotationSpring.CurrentPos);

      scaleSpring.Update();
      transform.localScale = scaleSpring.CurrentPos;

    }
  }
}
