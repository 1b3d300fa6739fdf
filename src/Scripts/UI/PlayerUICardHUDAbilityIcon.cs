/*
 * Drives one discard-ability pip. Initialize caches an instanced material, and SetAbility picks
 * the active or disabled texture, tints it with the card colour, and shows the pip only when the
 * card has a discard ability.
 */
using UnityEngine;

[System.Serializable]
public class PlayerUICardHUDAbilityIcon
{
    public Renderer abilityIconRenderer;
    private Material _abilityIconMat;

    public void Initialize()
    {
        _abilityIconMat = abilityIconRenderer.material;
    }

    public void SetAbility(PlayerCard card, bool abilityAvailable)
    {
        // If either texture is missing, the material keeps whatever texture and tint it had
        // before.
        if (card.data.abilityIconTextureActive != null &&
            card.data.abilityIconTextureDisabled != null)
        {
            _abilityIconMat.SetTexture(
                "_MainTex",
                abilityAvailable
                    ? card.data.abilityIconTextureActive
                    : card.data.abilityIconTextureDisabled
            );

            _abilityIconMat.SetColor("_TintColor", card.data.cardColor);
        }
        abilityIconRenderer.gameObject.SetActive(
            card.data.discardAbility != PlayerCardData.DiscardAbility.None
        );
    }
}
