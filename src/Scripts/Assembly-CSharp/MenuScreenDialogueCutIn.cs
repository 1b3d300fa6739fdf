/*
 * Shows a close-up portrait inside a masked frame. SetVisible takes the emotion sprite matching
 * the dialogue actor's current facing, plays a sound, sets the animator VISIBLE bool and applies
 * the actor's mask graphics and offset. Clear hides the cut-in, either animated or at once. In the
 * editor with _actorEditMode set, Update reapplies the offset and mask each frame, so changes to
 * the actor data show while running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-actor mask settings: which sprites to use and where and how large to draw the frame.
/// </summary>
[Serializable]
public class MenuScreenDialogueCutInMask
{
	public Sprite cutInMaskFrame;

	public Sprite cutInMaskBG;

	public Vector3 cutInOffsetPosition = Vector3.zero;

	public Vector3 cutInFrameOffsetPosition = Vector3.zero;

	public float cutInFrameScale = 1f;
}

public class MenuScreenDialogueCutIn : MonoBehaviour
{
	/// <summary>
	/// Actor offsets are added to this stored start position, so repeated SetVisible calls do not
	/// accumulate offsets.
	/// </summary>
	private void Start()
	{
		this._actorImageTransformStartPos = this.actorImageTransform.localPosition;
	}

	public void SetVisible(ActorData newActor, Emotion emote, MenuScreenDialogueActor dialogueActor)
	{
		this._currentActor = newActor;
		this.cutInActorSprite.sprite = newActor.GetSpriteForEmotion(emote, dialogueActor.IsFlipped);
		AudioController.Play("UI_CUTIN_IN");
		this.cutInAnimator.SetBool("VISIBLE", true);
		this._isVisible = true;
		this.UpdateMask(newActor.cutInMaskGraphics);
		this.UpdateActorOffset();
	}

	public void Clear(bool animate)
	{
		if (animate)
		{
			this.cutInAnimator.SetBool("VISIBLE", false);
			AudioController.Play("UI_CUTIN_OUT");
		}
		else
		{
			// Without animation, the animator jumps to the HIDDEN state and no sound plays. The
			// bool is still cleared so the animator stays consistent.
			this.cutInAnimator.Play("HIDDEN");
			this.cutInAnimator.SetBool("VISIBLE", false);
		}
		this._isVisible = false;
	}

	private void Update()
	{
		if (Application.isEditor && this._actorEditMode && this._currentActor != null)
		{
			this.UpdateActorOffset();
			this.UpdateMask(this._currentActor.cutInMaskGraphics);
		}
	}

	private void UpdateActorOffset()
	{
		if (this._currentActor != null)
		{
			this.actorImageTransform.localPosition = this._actorImageTransformStartPos + this._currentActor.emotionalPortraitCutInOffset;
			// The shadow behind the mask is tinted with the actor's name colour.
			this.maskShadow.color = this._currentActor.displayNameColor;
		}
	}

	private void UpdateMask(MenuScreenDialogueCutInMask mask)
	{
		// With no mask or no background sprite, nothing changes and the previous actor's mask
		// graphics stay in place.
		if (mask != null && mask.cutInMaskBG != null)
		{
			this.maskImageMask.sprite = mask.cutInMaskBG;
			this.maskShadow.sprite = mask.cutInMaskBG;
			this.maskBG.sprite = mask.cutInMaskBG;
			this.maskFrame.sprite = mask.cutInMaskFrame;
			this.cutInPositionOffsetTransform.localPosition = mask.cutInOffsetPosition;
			this.maskFrame.transform.localPosition = mask.cutInFrameOffsetPosition;
			this.maskFrame.transform.localScale = mask.cutInFrameScale * Vector3.one;
		}
	}

	public Animator cutInAnimator;

	public Image cutInActorSprite;

	private bool _isVisible;

	private ActorData _currentActor;

	public Transform actorImageTransform;

	private Vector3 _actorImageTransformStartPos;

	public Image maskFrame;

	public Image maskBG;

	public Image maskImageMask;

	public Image maskShadow;

	public Transform cutInPositionOffsetTransform;

	public bool _actorEditMode = true;
}
