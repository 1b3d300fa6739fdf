/*
 * Shows one deck entry as a button. SetCardData fills in the name, the design texture and an
 * opaque copy of the card colour. SetCardAmount shows the count and enables the button only when
 * it is above zero. Presses are passed on to onButtonPress.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICardDeck : MonoBehaviour {

  PlayerCardData _cardData;
  int _cardAmount;

  public Text textCard;
  public Text textAmount;
  public RawImage imageCard;

  Button button;


  public System.Action onButtonPress;

  void Start () {
    button = GetComponent<Button>();
  }

	public void SetCardData(PlayerCardData cd) {
    // The button is fetched here as well, because SetCardData can run before Start.
    if (button == null) {
      button = GetComponent<Button>();
    }
    _cardData = cd;
    textCard.text = _cardData.cardName;

    imageCard.texture = _cardData.cardDesignTexture;
    Color c = _cardData.cardColor;
    c.a = 1;
    button.image.color = c;
  }

  public void SetCardAmount(int amount) {
    _cardAmount = amount;
    textAmount.text = amount.ToString();
    button.interactable = amount > 0;
  }

  public void OnButtonPress() {
    if (onButtonPress != null) {
      onButtonPress();
    }
  }

  public PlayerCardData GetCardData() {
    return _cardData;
  }

  public int GetCardAmount() {
    return _cardAmount;
  }
}
