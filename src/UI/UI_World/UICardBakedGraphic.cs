/*
 * Shows a card as one of several prebaked renderers instead of a live mesh. SetCard hides all of
 * them, enables the one that matches the card's discard ability and consumable type, and forces
 * its material to the collectible version. After that, SetCollectible swaps between the two
 * materials only when the state changes.
 */
using UnityEngine;

public class UICardBakedGraphic : MonoBehaviour {

  public Renderer card_Ammo;
  public Renderer card_Health;
  public Renderer card_Machinegun;
  public Renderer card_Pistol;
  public Renderer card_Rapture;
  public Renderer card_Rifle;
  public Renderer card_Rocketlauncher;
  public Renderer card_Shotgun;
  public Renderer card_Tutorial;
  public Renderer card_Uzi;

  public Material bakedCardMaterial;
  public Material bakedCardMaterial_Uncollectible;

  private bool _currentActiveRendererIsCollectible = true;

  private Renderer _currentActiveRenderer;

  public void SetCard(PlayerCardData cardData) {
    ClearCards();

    // Some cases enable no renderer, so SetCollectible then does nothing. These are abilities with
    // no case here, such as Kickback or Rapture, a None card that is not Tutorial, and a
    // Consumable that is neither Ammo nor Health.
    switch (cardData.discardAbility) {
      case PlayerCardData.DiscardAbility.None:
        if (cardData.consumableType == PlayerCardData.ConsumableType.Tutorial) {
          SetActiveRenderer(card_Tutorial);
        }
        break;
      case PlayerCardData.DiscardAbility.Jump:
        SetActiveRenderer(card_Pistol);
        break;
      case PlayerCardData.DiscardAbility.Dash:
        SetActiveRenderer(card_Rifle);
        break;
      case PlayerCardData.DiscardAbility.Stomp:
        SetActiveRenderer(card_Uzi);
        break;
      case PlayerCardData.DiscardAbility.Telefrag:
        SetActiveRenderer(card_Rapture);
        break;
      case PlayerCardData.DiscardAbility.Consumable:
        if (cardData.consumableType == PlayerCardData.ConsumableType.Ammo) {
          SetActiveRenderer(card_Ammo);
        }
        else if (cardData.consumableType == PlayerCardData.ConsumableType.Health) {
          SetActiveRenderer(card_Health);
        }
        break;
      case PlayerCardData.DiscardAbility.Zipline:
        SetActiveRenderer(card_Rocketlauncher);
        break;
      case PlayerCardData.DiscardAbility.Mine:
        SetActiveRenderer(card_Machinegun);
        break;
      case PlayerCardData.DiscardAbility.Fireball:
        SetActiveRenderer(card_Shotgun);
        break;

    }
    // force is true because the new renderer may still hold the material from an earlier state,
    // even when the cached flag already matches.
    SetCollectible(true, true);
  }

  private void SetActiveRenderer(Renderer r) {
    _currentActiveRenderer = r;
    r.gameObject.SetActive(true);
  }

  public void SetCollectible(bool collectible, bool force) {
    // Without force, an unchanged state skips the material assignment.
    if ((_currentActiveRenderer != null) && ((_currentActiveRendererIsCollectible != collectible) || force)) {
      _currentActiveRendererIsCollectible = collectible;
      _currentActiveRenderer.material = collectible ? bakedCardMaterial : bakedCardMaterial_Uncollectible;
    }
  }

  public void ClearCards() {
    // Clearing the reference keeps SetCollectible from touching a hidden renderer.
    _currentActiveRenderer = null;

    card_Ammo.gameObject.SetActive(false);
    card_Health.gameObject.SetActive(false);
    card_Machinegun.gameObject.SetActive(false);
    card_Pistol.gameObject.SetActive(false);
    card_Rapture.gameObject.SetActive(false);
    card_Rifle.gameObject.SetActive(false);
    card_Rocketlauncher.gameObject.SetActive(false);
    card_Shotgun.gameObject.SetActive(false);
    card_Tutorial.gameObject.SetActive(false);
    card_Uzi.gameObject.SetActive(false);
  }
}
