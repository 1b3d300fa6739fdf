using UnityEngine;

/// <summary>
/// Shows the gift count as a styled "x" plus the number, in giftCountTextColorZero when the count
/// is zero or below.
/// </summary>
public class MenuCharacterRelationshipGiftCounter : MonoBehaviour
{
    public GameObject holder;
    public Animator animator;
    private const string ANIM_ID_SPEND = "SPEND";

    public TMPro.TextMeshProUGUI countText;

    public Color giftCountTextColorZero;
    public Color giftCountTextColor;

    private int _currentGiftCount;

    /// <summary>
    /// "isGivingGift = true" if this count is in response to guiving a gift, because that will cause
    /// the GameDataManager to return a result that does not account for the gift that's just now being
    /// gifted.
    /// </summary>
    /// <param name="actorID"></param>
    /// <param name="isGivingGift"></param>
    public void SetGiftCount( string actorID, bool isGivingGift = false )
    {
        int giftCount = GameDataManager.GetGiftCount( actorID );

        if( isGivingGift )
        {
            // Example: a stored count of 2 while giving shows 3.
            giftCount++;
        }

        SetGiftCount( giftCount );
    }

    /// <summary>
    /// This assumes the GameDataManager has already been updated to reflect the most truthful answer
    /// given the situation it's called in.
    /// </summary>
    /// <param name="count"></param>
    public void SetGiftCount( int count )
    {
        _currentGiftCount = count;

        countText.text = "<style=\"GIFTX\">x</style>" + count.ToString(); // Use style in TMPro Asset for displaying the x with less spacing

        if( count > 0 )
        {
            countText.color = giftCountTextColor;
        }
        else
        {
            countText.color = giftCountTextColorZero;
        }
    }

    public void SpendGift()
    {
        animator.SetTrigger( ANIM_ID_SPEND );

        // Display only; the stored count is untouched. From 0 this shows -1, in the zero colour.
        SetGiftCount( _currentGiftCount - 1 );
    }
}
