/*
 * A single row in the reward timeline. It shows an optional level number and a localized reward
 * label coloured by reward type. Its opacity is set through a canvas group. The owning timeline
 * reads the stored reward back through GetReward.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MenuCharacterRelationshipRewardTimelineElement : MonoBehaviour
{

    /// <summary>
    /// Set on the template, not in code. It decides whether GetRewardColor uses the next-element
    /// colour or the per-type follower colours.
    /// </summary>
    public bool isNextElement = false;
    public TextMeshProUGUI textDisplay;
    public TorvaBexLocalizedText textDisplay_Localized;
    public TextMeshProUGUI textLevel;
    public CanvasGroup canvasGroup;

    public Color textColorNextElementDefault = Color.black;
    public Color textColorNextElementSpecial = Color.yellow;
    public Color textColorFollowerDefault = Color.white;
    public Color textColorFollowerAlt = Color.gray;

    RelationshipReward _reward;

    public void SetAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;
    }

    public void SetLevel(string level)
    {
        textLevel.text = level;
    }

    public void SetReward(RelationshipReward reward, bool hasMetActor = true)
    {
        _reward = reward;
        // For an actor the player has not met, a fixed placeholder key replaces the reward's own
        // text.
        textDisplay_Localized.SetKey(hasMetActor ? reward.GetDisplayText() : "Interface/LEVELNAME_SIDEQUEST_GREEN_MEMORY");
        textDisplay.color = GetRewardColor(reward);
    }

    public RelationshipReward GetReward()
    {
        return _reward;
    }

    /// <summary>
    /// The next element always uses textColorNextElementDefault. Follower rows use the alt colour
    /// for Dialogue, and the default for Sidequest and Unassigned. RazReward, MikeyReward and
    /// Memory use textColorNextElementSpecial.
    /// </summary>
    Color GetRewardColor(RelationshipReward reward)
    {
        Color c = textColorFollowerDefault;
        if (isNextElement) c = textColorNextElementDefault;
        else
        {
            switch (reward.reward)
            {
                case RelationshipReward.RewardType.Unassigned:
                    break;
                case RelationshipReward.RewardType.Dialogue:
                    c = textColorFollowerAlt;
                    break;
                case RelationshipReward.RewardType.Sidequest:
                    c = textColorFollowerDefault;
                    break;
                case RelationshipReward.RewardType.RazReward:
                    c = textColorNextElementSpecial;
                    break;
                case RelationshipReward.RewardType.MikeyReward:
                    c = textColorNextElementSpecial;
                    break;
                case RelationshipReward.RewardType.Memory:
                    c = textColorNextElementSpecial;
                    break;
            }
        }
        return c;
    }
}
