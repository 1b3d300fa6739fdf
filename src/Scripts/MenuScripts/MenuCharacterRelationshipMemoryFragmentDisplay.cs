/*
 * Shows a memory-fragment counter that uses the same fade and timing fields as the relationship
 * level readout, but has no fill bar. SetVisible fades the canvas group over timeVisible in
 * unscaled time. CollectFragmentRoutine shows the start count, hands the animation helper an
 * action that adds one to the shown count, plays the level-up sound and then holds.
 */
using ClockStone;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A code clone of MenuCharacterRelationshipLevelDisplay but with a counter instead.
/// </summary>
public class MenuCharacterRelationshipMemoryFragmentDisplay : MonoBehaviour
{
    public CanvasGroup memoryFragmentDisplayGroup;
    public Transform counterTextHolder;
    public TextMeshProUGUI counterText;
    public float timeXPFill = 1.5f;
    public float timeVisible = 0.666f;
    public float timeAfterXPFill = 1f;
    public float timeAfterLevelUp = 2f;

    private int _currentFragmentCount;

    public UIAnimatorHelper levelUpAnimationHelper;

    private void Awake()
    {
        SetFragmentCount( 0, false );
        SetAlpha( 0f );
    }

    public void SetFragmentCount( int count, bool animate )
    {
        _currentFragmentCount = count;

        counterText.text = count.ToString();
    }

    public void SetAlpha( float alpha )
    {
        memoryFragmentDisplayGroup.alpha = alpha;
    }

    public IEnumerator SetVisible( bool visible, bool animate )
    {
        float endVisibility = ( visible ) ? 1f : 0f;
        SetAlpha( 1f - endVisibility );

        if( animate )
        {
            for( float timer = 0f; timer <= timeVisible; timer += 1f * Time.unscaledDeltaTime )
            {
                // As in the level readout, alpha starts at the opposite of the target and is
                // snapped to it after the loop.
                memoryFragmentDisplayGroup.alpha = Mathf.Lerp( 1f - endVisibility, endVisibility, timer / timeVisible );
                yield return null;
            }
        }

        SetAlpha( endVisibility );
    }

    public IEnumerator CollectFragmentRoutine( int startCount, int endCount, bool completesSet )
    {
        // With startCount 3, the counter reads 3 at once and 4 when the helper runs the action
        // below.
        SetFragmentCount( startCount, false );

        List<System.Action> animEvents = new List<System.Action>();

        animEvents.Add(
            () =>
            {
                // "Sets" the level up display for the next level
                SetFragmentCount( _currentFragmentCount + 1, true );
            }
        );

        levelUpAnimationHelper.SetAnimationEvents( animEvents );

        levelUpAnimationHelper.Play();

        AudioController.Play( "UI_RELATIONSHIP_LEVEL_UP" );

        // The hold lasts timeAfterLevelUp when completesSet is true and timeAfterXPFill otherwise,
        // both in scaled time.
        if( completesSet )
        {
            yield return new WaitForSeconds( timeAfterLevelUp );
        }
        else
        {
            yield return new WaitForSeconds( timeAfterXPFill );
        }
    }
}
