/*
 * Shows an item sprite by setting the animator bool SHOWN. With animate false, it jumps straight
 * to the matching state. keepAnimatorControllerStateOnDisable keeps that state when the object is
 * disabled and enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenDialogueShownItem : MonoBehaviour
{
	private void Start()
	{
		this.shownItemAnimator.keepAnimatorControllerStateOnDisable = true;
	}

	public void ShowItem(ItemData item, bool animate = true)
	{
		this._currentItem = item;
		this.shownItemImage.sprite = item.itemSprite;
		this.shownItemAnimator.SetBool("SHOWN", true);
		if (!animate)
		{
			this.shownItemAnimator.Play(ANIMATOR_STATE_SHOWN);
		}
	}

	public void HideItem(bool animate = true)
	{
		this.shownItemAnimator.SetBool("SHOWN", false);
		if (!animate)
		{
			this.shownItemAnimator.Play(ANIMATOR_STATE_HIDDEN);
		}
	}

	public Animator shownItemAnimator;

	private ItemData _currentItem;

	public Image shownItemImage;

	private const string ANIMATOR_BOOL_SHOWN = "SHOWN";

	private const string ANIMATOR_STATE_SHOWN = "SHOWN";

	private const string ANIMATOR_STATE_HIDDEN = "HIDDEN";

	/// <summary>
	/// Public lengths of the show and hide animations, in seconds, that callers can wait on.
	/// </summary>
	public const float ANIMATION_SHOW_DURATION = 0.4f;

	public const float ANIMATION_HIDE_DURATION = 0.1666f;
}
