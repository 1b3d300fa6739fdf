/*
 * Shows a small illustration by setting the animator bool SHOWN. Passing animate false jumps
 * straight to the SHOWN or HIDDEN state. The animator keeps its state when disabled, so an
 * illustration shown earlier stays shown when the object is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenDialogueStageMiniCG : MonoBehaviour
{
	private void Start()
	{
		this.miniCGAnimator.keepAnimatorControllerStateOnDisable = true;
	}

	public void SetMiniCG(MiniCGData miniCG, bool animate)
	{
		this._currentMiniCG = miniCG;
		this.miniCGImage.sprite = miniCG.imageSprite;
		this.miniCGAnimator.SetBool("SHOWN", true);
		if (!animate)
		{
			this.miniCGAnimator.Play(ANIMATOR_STATE_SHOWN);
		}
	}

	public void HideMiniCG(bool animate = true)
	{
		this.miniCGAnimator.SetBool("SHOWN", false);
		if (!animate)
		{
			this.miniCGAnimator.Play(ANIMATOR_STATE_HIDDEN);
		}
	}

	public GameObject holder;

	public Animator miniCGAnimator;

	private MiniCGData _currentMiniCG;

	public Image miniCGImage;

	private const string ANIMATOR_BOOL_SHOWN = "SHOWN";

	private const string ANIMATOR_STATE_SHOWN = "SHOWN";

	private const string ANIMATOR_STATE_HIDDEN = "HIDDEN";

	/// <summary>
	/// Public lengths of the show and hide animations, in seconds, that callers can wait on.
	/// </summary>
	public const float ANIMATION_SHOW_DURATION = 1.35f;

	public const float ANIMATION_HIDE_DURATION = 0.8f;
}
