/*
 * Shows a vertical timeline of the actor's upcoming relationship rewards. The first element uses a
 * "next" template that shows the level number, and later elements fade out along an alpha
 * gradient. SetupDisplay rebuilds the elements. OnRewardEarned plays the unlock on the first
 * element, waits, then hides the timeline. UnlockNextReward reads _elements[0], so it needs a
 * prior SetupDisplay that produced at least one element.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MenuCharacterRelationshipRewardTimeline : MonoBehaviour
{

    public CanvasGroup holder;

    const string ANIM_ID_BOOL_VISIBLE = "VISIBLE";
    const string ANIM_ID_TRIGGER_UNLOCK = "UNLOCK";


    public Animator animator;
    public Gradient alphaGradient;
    public TextMeshProUGUI textUnlockCaption;
    public TorvaBexLocalizedText textUnlockCaption_Localized;
    public MenuCharacterRelationshipRewardTimelineElement templateNextElement;
    public MenuCharacterRelationshipRewardTimelineElement templateFollowerElement;
    List<MenuCharacterRelationshipRewardTimelineElement> _elements = new List<MenuCharacterRelationshipRewardTimelineElement>();
    public int numVisibleElements = 8;
    public float unlockAnimationDuration = 2f;

    ActorData _currentActor;

    /// <summary>
    /// Both templates are hidden so only their clones appear in the layout.
    /// </summary>
    private void Awake()
    {
        templateNextElement.gameObject.SetActive(false);
        templateFollowerElement.gameObject.SetActive(false);
    }

    public void SetupDisplay(ActorData actor, bool isGivingGift, bool hasMetActor = true)
    {
        _currentActor = actor;
        ClearElements();
        // With no relationship data the timeline is left empty, since the elements were already
        // cleared.
        if (actor.relationshipData == null)
        {
            return;
        }
        List<RelationshipReward> rewards = new List<RelationshipReward>(actor.relationshipData.relationshipRewards);
        // When giving a gift, one fewer reward is removed, so the reward just reached stays first.
        // For example, at level 3 a normal call drops 3 rewards, while a gift call drops 2 and
        // keeps reward 2 at the front.
        rewards.RemoveRange(0, GameDataManager.GetRelationshipLevel(actor.ID) - (isGivingGift ? 1 : 0));
        for (int i = 0; i < rewards.Count; i++)
        {
            MenuCharacterRelationshipRewardTimelineElement element;
            if (i <= 0)
            {
                element = Utils.InstantiateUI(templateNextElement.gameObject, "Relationship Reward Next Element", templateNextElement.transform.parent).GetComponent<MenuCharacterRelationshipRewardTimelineElement>();
                // Shows the level the first element unlocks at. At level 3 this is "4" normally
                // and "3" while giving a gift, which matches the shifted list.
                int level = GameDataManager.GetRelationshipLevel(actor.ID) + 1;
                if (isGivingGift) level--;
                element.SetLevel(level.ToString());
            }
            else
            {
                element = Utils.InstantiateUI(templateFollowerElement.gameObject, "Relationship Reward Follower Element", templateFollowerElement.transform.parent).GetComponent<MenuCharacterRelationshipRewardTimelineElement>();
            }
            element.gameObject.SetActive(true);
            element.SetReward(rewards[i], hasMetActor);
            // Alpha comes from the index relative to numVisibleElements. With the default of 8,
            // element 4 samples the gradient at 0.5.
            element.SetAlpha(alphaGradient.Evaluate(i / (float)numVisibleElements).a);
            _elements.Add(element);
        }
    }

    /// <summary>
    /// When animated, the animator is first forced into the opposite state so the bool change
    /// always plays a full transition. Showing starts from HIDDEN, and hiding starts from the state
    /// named VISIBLE.
    /// </summary>
    public void SetVisible(bool visible, bool animate)
    {
        if (animate)
        {
            if (visible) animator.Play("HIDDEN");
            else animator.Play(ANIM_ID_BOOL_VISIBLE);
            animator.SetBool(ANIM_ID_BOOL_VISIBLE, visible);
        }
        else
        {
            animator.SetBool(ANIM_ID_BOOL_VISIBLE, visible);
            if (visible) animator.Play("IDLE");
            else animator.Play("HIDDEN");
        }
    }

    /// <summary>
    /// Sequence: unlock trigger and level-up sound, a wait of unlockAnimationDuration, an animated
    /// hide, then a further 0.2 seconds for the hide to begin.
    /// </summary>
    public IEnumerator OnRewardEarned()
    {
        UnlockNextReward();
        AudioController.Play("UI_RELATIONSHIP_LEVEL_UP");

        yield return new WaitForSeconds(unlockAnimationDuration);

        SetVisible(false, true);

        yield return new WaitForSeconds(.2f);
    }

    public void UnlockNextReward()
    {
        // Captions the unlock with the first element's reward text.
        textUnlockCaption_Localized.SetKey(_elements[0].GetReward().GetDisplayText());
        animator.SetTrigger(ANIM_ID_TRIGGER_UNLOCK);

    }

    void ClearElements()
    {
        for (int i = 0; i < _elements.Count; i++) Destroy(_elements[i].gameObject);
        _elements.Clear();
        // Also releases the list's spare capacity after clearing it.
        _elements.TrimExcess();
    }
}
