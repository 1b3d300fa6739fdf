/*
 * A library entry that only copies the card name into its text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICardLibrary : MonoBehaviour {

  public Text textCard;
  public Button button;

  public void SetCardData(PlayerCardData cd) {
    textCard.text = cd.cardName;
  }
}
