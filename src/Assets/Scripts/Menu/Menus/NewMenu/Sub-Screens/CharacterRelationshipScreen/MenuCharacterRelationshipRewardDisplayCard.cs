/*
 * A single reward card in the stacked display. It chooses a sprite by reward type and tints the
 * card with the actor's name colour. Every frame it advances a spring toward a target offset.
 * Collect plays the pull-out animation and fires a callback partway through it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuCharacterRelationshipRewardDisplayCard : MonoBehaviour
{

    public Image cardImage;

    RelationshipReward.RewardType _rewardType;
    public SpringVector3 offsetSpring;
    public Animator cardAnimator;
    ActorData _currentActor;

    public Sprite _cardSpriteDialogue;
    public Sprite _cardSpriteSidequest;
    public Sprite _cardSpriteGenericGift;
    public float cardAnimationLength = 2f;

    public void SetRewardType(RelationshipReward.RewardType reward, ActorData actor)
    {
        _currentActor = actor;
        // Resets the card animation to IDLE so a freshly created card starts from rest.
        cardAnimator.Play("IDLE");
        // Reward types without a case, such as Memory or Unassigned, keep whatever sprite the
        // image already had.
        switch (reward)
        {
            case RelationshipReward.RewardType.Dialogue:
                cardImage.sprite = _cardSpriteDialogue;
                break;
            case RelationshipReward.RewardType.Sidequest:
                cardImage.sprite = _cardSpriteSidequest;
                break;
            case RelationshipReward.RewardType.RazReward:
                cardImage.sprite = _cardSpriteGenericGift;
                break;
            case RelationshipReward.RewardType.MikeyReward:
                cardImage.sprite = _cardSpriteGenericGift;
                break;
        }

        // Sets the base tint. SetColor later multiplies the actor colour by a gradient colour, and
        // it reads _currentActor, so SetRewardType must run first.
        cardImage.color = actor.displayNameColor;
        _rewardType = reward;
    }

    public void SetPositionOffset(Vector3 newOffset, bool force)
    {
        offsetSpring.TargetValue = newOffset;
        // Forcing sets the current position equal to the target, so the spring has no distance to
        // travel.
        if (force) offsetSpring.CurrentPos = offsetSpring.TargetValue;
    }

    public void SetColor(Color c)
    {
        cardImage.color = _currentActor.displayNameColor * c;
    }

    private void Update()
    {
        offsetSpring.Update();
        // Only the image's local position moves, so the card object itself stays where the layout
        // put it.
        cardImage.transform.localPosition = offsetSpring.CurrentPos;
    }

    /// <summary>
    /// Total wait is cardAnimationLength. With the default of 2 seconds, the callback fires at 0.2
    /// seconds and the routine ends 1.8 seconds later.
    /// </summary>
    public IEnumerator Collect(System.Action onCardPullOut)
    {
        cardAnimator.SetTrigger("COLLECT");

        yield return new WaitForSeconds(.2f);
        onCardPullOut.Invoke();
        yield return new WaitForSeconds(cardAnimationLength - .2f);

    }
}
