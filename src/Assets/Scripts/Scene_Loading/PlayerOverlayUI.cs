/*
 * Holds references to the player overlay's restart indicator, failure texts and alert, and hides
 * its container in Awake so the overlay stays off until SetEnabled(true).
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOverlayUI : MonoBehaviour
{
    public GameObject containerObject;

        public Image[] restartIndicatorBars;

    public GameObject restartIndicatorHolder;
    public TextMeshProUGUI restartIndicatorText;

    public TextMeshProUGUI redEscaped;
    public TextMeshProUGUI failure;
    public TorvaBexLocalizedText failure_Localized;

    public PlayerUIAlert uiAlertObject;

    private void Awake()
    {
        SetEnabled( false );
    }

    public void SetEnabled( bool state )
    {
        containerObject.SetActive( state );
    }
}
