/*
 * Shows a pitch indicator for the fireball ability when GS.showFireballAttitudeIndicator allows
 * it. The camera pitch from -90 to 90 is mapped to 0 to 1. That value moves the marker vertically
 * and picks the gradient colour for every sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAbilityIndicator_Fireball : MonoBehaviour
{
    public MouseLook mouseLookY;
    public Transform attitudeIndicatorSprite;
    public const float ATTITUDE_INDICATOR_SPRITE_HEIGHT = 13.5f;
    public GameObject holder;
    public SpriteRenderer[] spriteRenderers;
    public Gradient colorGradient;

    /// <summary>
    /// Starts true so that the hide call in Start really deactivates the holder.
    /// </summary>
    private bool _isActive = true;

    void Start()
    {
        SetIndicatorUI(false);
    }

    public void SetIndicatorUI(bool active)
    {
        // Hiding is always allowed; the setting only blocks showing.
        if (!GS.showFireballAttitudeIndicator && active)
        {
            return;
        }

        if (active != _isActive)
        {
            holder.SetActive(active);
            _isActive = active;
        }

        if (active)
        {
            // Pitch -90 puts the marker at +13.5, pitch 0 at the centre and pitch +90 at -13.5.
            float attitudeLocalY = Mathf.Lerp(ATTITUDE_INDICATOR_SPRITE_HEIGHT, -ATTITUDE_INDICATOR_SPRITE_HEIGHT, Mathf.InverseLerp(-90f, 90f, mouseLookY.RotationY));
            attitudeIndicatorSprite.localPosition = new Vector3(0f, attitudeLocalY, 0f);

            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].color = GetColor();
            }
        }
    }

    private Color GetColor()
    {
        return colorGradient.Evaluate(Mathf.InverseLerp(-90f, 90f, mouseLookY.RotationY));
    }
}
