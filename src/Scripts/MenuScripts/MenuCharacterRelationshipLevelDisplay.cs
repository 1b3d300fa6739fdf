/*
 * Drives a relationship-level readout made of a level number, a fill bar scaled on x, and a
 * canvas-group fade. SetVisible fades the readout in or out. FillXPRoutine eases the bar toward a
 * goal while a looping sound rises in pitch, then either plays a level-up animation that bumps the
 * shown level or just holds.
 */
using ClockStone;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Brief: Allows the UI graph bar to be animated, and holds refreernces for mini UI reward animation while it's driven by coroutine.
/// </summary>
public class MenuCharacterRelationshipLevelDisplay : MonoBehaviour
{
    public CanvasGroup levelDisplayCanvasGroup;
    public Transform fillScaler;
    public Image fillGraphic;
    public Transform levelTextHolder;
    public TextMeshProUGUI levelText;
    public float timeXPFill = 1.5f;
    public float timeVisible = 0.666f;
    public float timeAfterXPFill = 1f;
    public float timeAfterLevelUp = 2f;

    public TorvaBexEasing.EaseType xpFillEase = TorvaBexEasing.EaseType.Linear;

    private int _currentLevel;

    public UIAnimatorHelper levelUpAnimationHelper;

    /// <summary>
    /// Starts hidden at level 0 with an empty bar, so nothing flashes before the first SetVisible
    /// or fill.
    /// </summary>
    private void Awake()
    {
        SetRelationshipLevel( 0, false );
        SetAlpha( 0f );
        SetXPBarValue( 0f );
    }

    public void SetRelationshipLevel( int level, bool animate )
    {
        _currentLevel = level;

        levelText.text = level.ToString();
    }

    public void SetXPBarValue( float value )
    {
        // Only x is scaled, so 0 is an empty bar and 1 is a full one; y and z keep their current
        // scale.
        Vector3 newScale = fillScaler.transform.localScale;
        newScale.x = value;
        fillScaler.transform.localScale = newScale;
    }

    public void SetAlpha( float alpha )
    {
        levelDisplayCanvasGroup.alpha = alpha;
    }

    public void SetFillGraphicColor( Color c )
    {
        fillGraphic.color = c;
    }

    public IEnumerator SetVisible( bool visible, bool animate )
    {
        // Alpha first snaps to the opposite of the target, so an animated fade always covers the
        // full range. With visible true and timeVisible 0.666, alpha is 0.5 at 0.333 seconds.
        float endVisibility = ( visible ) ? 1f : 0f;
        SetAlpha( 1f - endVisibility );

        if( animate )
        {
            // Unscaled time keeps the fade moving even when the time scale is zero.
            for( float timer = 0f; timer <= timeVisible; timer += 1f * Time.unscaledDeltaTime )
            {
                levelDisplayCanvasGroup.alpha = Mathf.Lerp( 1f - endVisibility, endVisibility, timer / timeVisible );
                yield return null;
            }
        }

        // The last loop step can stop short of the target, so the end value is set exactly here.
        SetAlpha( endVisibility );

        yield break;
    }

    public IEnumerator FillXPRoutine( float startXP, float goalXP )
    {
        // Custom audio variance
        ClockStone.AudioObject xpLoop = AudioController.Play( "UI_RELATIONSHIP_XP_LOOP" );

        for( float timer = 0f; timer <= timeXPFill; timer += 1f * Time.unscaledDeltaTime )
        {
            // Bar and pitch share the same eased progress, so pitch climbs from 0.75 to 1.5 in
            // step with the fill.
            SetXPBarValue( TorvaBexEasing.Ease( startXP, goalXP, timer / timeXPFill, xpFillEase ) );

            xpLoop.pitch = TorvaBexEasing.Ease( 0.75f, 1.5f, timer / timeXPFill, xpFillEase );

            yield return null;
        }

        // Stop the audio loop so it doesn't bleed to the next sound effect
        xpLoop.Stop();

        AudioController.Play( "UI_RELATIONSHIP_XP_COMPLETE" );

        SetXPBarValue( goalXP );

        // Level up animation!
        if( goalXP >= 1f )
        {
            // A goal of 1 or more means the bar is full. The level rises by one, for example from
            // 2 to 3, only when the helper runs this action, not when the fill ends.
            List<System.Action> animEvents = new List<System.Action>();

            animEvents.Add(
                () =>
                {
                    // "Sets" the level up display for the next level
                    SetRelationshipLevel( _currentLevel + 1, true );
                }
            );

            levelUpAnimationHelper.SetAnimationEvents( animEvents );

            levelUpAnimationHelper.Play();

            AudioController.Play( "UI_RELATIONSHIP_LEVEL_UP" );

            yield return new WaitForSeconds( timeAfterLevelUp );
        }
        else
        {
            // WaitForSeconds follows scaled time, unlike the fill loop above.
            yield return new WaitForSeconds( timeAfterXPFill );
        }
    }
}
