/*
 * Handles the miracle button press. It unpauses, plays a click, clears the menu state and heals
 * the mech to full. It then either triggers the Rapture discard ability or, for any other card,
 * picks up the showcased card and plays the rapture scanner effect with an end sound. Awake passes
 * the showcased card to ShowcaseCard, whose body is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using AiryUIAnimations;
using TMPro;

/// <summary>
/// Button that activates the Rapture ability
/// </summary>
public class MiracleButton : MonoBehaviour
{
    public Image cardImage;

    public PlayerCardData cardToShowcase;

    public Animator animatorRef;

    string clickSFX = "UI_Button_Click";
    string mouseExitSFX = "UI_Button_MouseExit";
    string mouseEnterSFX = "UI_Button_MouseEnter";

    string mouseOverKey = "MouseOver";

    void Awake()
    {
        ShowcaseCard(cardToShowcase);
    }

	public void OnMiracleSelected()
	{
        RM.time.SetPause(false);
        AudioController.Play(clickSFX);
        MainMenu.Instance().SetState(MainMenu.State.None, true, true, false, false);
        RM.mechController.HealToMax();
        // Only a card whose discard ability is Rapture goes through DoDiscardAbility. Every other
        // card is added as a pickup instead.
        if (cardToShowcase.discardAbility == PlayerCardData.DiscardAbility.Rapture)
        {
            RM.mechController.DoDiscardAbility(PlayerCardData.DiscardAbility.Rapture);
        }
        else 
        {
            RM.mechController.OnPickupCard(cardToShowcase);
            RM.scannerEffect.OnRapture();
            AudioController.Play("MIRACLE_END");
        }
	}

    public void ShowcaseCard(PlayerCardData data)
    {
    }
}
