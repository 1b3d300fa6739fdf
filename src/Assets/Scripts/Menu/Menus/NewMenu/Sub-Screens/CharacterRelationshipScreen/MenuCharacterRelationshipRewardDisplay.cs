/*
 * Builds a stack of cards, one for each relationship reward the actor has not yet earned, with
 * each card offset further back by its depth. SetupDisplay rebuilds the stack from the actor's
 * reward list and current relationship level. OnRewardEarned collects the front card and springs
 * the remaining cards forward one slot. SetVisible with visible true always rebuilds before
 * showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuCharacterRelationshipRewardDisplay : MonoBehaviour
{

    public MenuCharacterRelationshipRewardDisplayCard cardTemplate;
    public Animator uiAnimator;

    public Gradient cardColorGradient;
    /// <summary>
    /// Kept in reward order after SetupDisplay: _cards[0] is the next reward to be earned.
    /// </summary>
    List<MenuCharacterRelationshipRewardDisplayCard> _cards = new List<MenuCharacterRelationshipRewardDisplayCard>();
    public Vector3 cardOffset = new Vector3(1f, -1f, 1f);
    public Vector3 cardOffsetDecay = new Vector3(.5f, .5f, 0f);
    ActorData _currentActor;

    public void SetupDisplay(ActorData actor)
    {
        _currentActor = actor;
        ClearCards();
        List<RelationshipReward> rewards = new List<RelationshipReward>(actor.relationshipData.relationshipRewards);
        Debug.Log(GameDataManager.GetRelationshipLevel(actor.ID) + ". Rewards: " + rewards.Count);
        // Drops the rewards already earned, one per relationship level. For example, 5 rewards at
        // level 2 leave 3 cards, for the original rewards 2 to 4.
        rewards.RemoveRange(0, GameDataManager.GetRelationshipLevel(actor.ID));
        // Cards are created from the back of the list to the front. The Reverse call after the
        // loop restores reward order in _cards.
        for (int i = rewards.Count - 1; i >= 0; i--)
        {


            MenuCharacterRelationshipRewardDisplayCard card = Utils.InstantiateUI(cardTemplate.gameObject, "Relationship Reward Card", cardTemplate.transform.parent).GetComponent<MenuCharacterRelationshipRewardDisplayCard>();
            card.gameObject.SetActive(true);
            card.SetRewardType(rewards[i].reward, actor);
            // Depth offset example: for i = 2 with the defaults, (1,-1,1) * 2 = (2,-2,2), and the
            // decay gives (1,-1,2). Only x and y are scaled, so z grows without decay.
            Vector3 targetOffset = cardOffset * i;
            targetOffset.x *= cardOffsetDecay.x;
            targetOffset.y *= cardOffsetDecay.y;
            // Passing true snaps the card into place at creation instead of springing in from the
            // origin.
            card.SetPositionOffset(targetOffset, true);
            // The gradient position uses the full reward count, not the remaining count, so a
            // card's colour depends on its index among the remaining cards.
            card.SetColor(cardColorGradient.Evaluate(i / (float)actor.relationshipData.relationshipRewards.Count));
            _cards.Add(card);
        }
        _cards.Reverse();

    }

    void ClearCards()
    {
        // The template stays in the hierarchy as a hidden source for clones.
        cardTemplate.gameObject.SetActive(false);
        for (int i = 0; i < _cards.Count; i++) Destroy(_cards[i].gameObject);
        _cards.Clear();
    }

    public void SetVisible(bool visible, bool animate, ActorData actor)
    {
        if (visible)
        {
            SetupDisplay(actor);
            uiAnimator.SetBool("VISIBLE", true);
        }
        else
        {
            uiAnimator.SetBool("VISIBLE", false);
            if (!animate) uiAnimator.Play("HIDDEN");
        }
    }

    public IEnumerator OnRewardEarned()
    {
        MenuCharacterRelationshipRewardDisplayCard card = _cards[0];
        // Expects at least one card. The callback runs partway through the collect animation,
        // removes the front card from the list, and gives each remaining card the target offset of
        // its new index. Passing false lets the springs animate the move.
        yield return _cards[0].Collect(() => {
            _cards.RemoveAt(0);
            for (int i = 0; i < _cards.Count; i++)
            {
                Vector3 targetOffset = cardOffset * i;
                targetOffset.x *= cardOffsetDecay.x;
                targetOffset.y *= cardOffsetDecay.y;
                _cards[i].SetPositionOffset(targetOffset, false);
            }
        });

    }
}
