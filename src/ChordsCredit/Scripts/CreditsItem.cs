/*
 * Holds one credits line's text and its Role, Name or Spacer kind. At Start it deactivates itself
 * when marked SwitchOnly, while All and SteamOnly lines stay shown.
 */
using UnityEngine;
using TMPro;

public class CreditsItem : MonoBehaviour
{
    public enum CreditsItemType {Role, Name, Spacer};
    public enum CreditsItemPlatform {All, SteamOnly, SwitchOnly};

    public TextMeshProUGUI tmp;
    public CreditsItemType itemType;
    public CreditsItemPlatform itemPlatform;

    private void Start()
    {
        if (itemPlatform == CreditsItemPlatform.SwitchOnly)
        {
            this.gameObject.SetActive (false);
        }
    }
}
