/*
 * Drives one dialogue portrait slot on the menu dialogue screen. SetActor is a coroutine: it
 * mirrors the portrait when the actor's preferred side differs from the slot, fades out any
 * previous actor, swaps in the new sprite and fades it in. SetMode sets spring targets for
 * brightness and scale, and Update advances those springs while the main menu is in its Dialogue
 * state and no transition is running. Animator triggers play reactions, and a FLIP reaction
 * inverts the facing reported by IsFlipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenDialogueActor : MonoBehaviour
{
	public ActorData _ActorData
	{
		get
		{
			return this._actorData;
		}
	}

	/// <summary>
	/// Facing as others should see it: while a FLIP reaction is active the stored flag is inverted,
	/// so a mirrored portrait playing FLIP reports false.
	/// </summary>
	public bool IsFlipped
	{
		get
		{
			return this._isUsingFlipReactionCurrently ? (!this._isFlipped) : this._isFlipped;
		}
	}

	private void Start()
	{
		if (!this._initialized)
		{
			this.SetActor(null, MenuScreenDialogueActor.Mode.Hidden, null, false, "", null);
		}
	}

	/// <summary>
	/// Returns an empty string when no actor is shown, because SetActor(null), ResetActor and the
	/// initial value all use "".
	/// </summary>
	public string GetCurrentActorID()
	{
		return this._currentActorID.ToUpperInvariant();
	}

	private void Update()
	{
		// Skipping during a transition keeps the springs from overwriting the colours that the
		// fade coroutines write each frame.
		if (this.isTransitioning || MainMenu.Instance().GetCurrentState() != MainMenu.State.Dialogue)
		{
			return;
		}
		// UpdateInternal always sets this flag, including when called below, so the springs step
		// on alternate frames: frame 1 steps, frame 2 only clears the flag, frame 3 steps again. A
		// forced SetMode also sets it, so the following frame does not step again.
		if (this._updatedThisFrame)
		{
			this._updatedThisFrame = false;
			return;
		}
		this.UpdateInternal();
	}

	/// <summary>
	/// The alpha spring controls grey level, not transparency: white is scaled by the spring value
	/// and alpha is pinned to 1, so a Listener target of 0.5 gives RGB 0.5. Scale is the facing
	/// vector times the scale spring plus the bounce offset; an x of -1 in _defaultScale mirrors
	/// the image.
	/// </summary>
	private void UpdateInternal()
	{
		Color color = this._actorImage.color;
		this._springAlpha.Update();
		color = Color.white;
		color *= this._springAlpha.CurrentValue;
		color.a = 1f;
		this._actorImage.color = color;
		this._springScale.Update();
		this._springScaleExtra.Update();
		this._actorImage.transform.localScale = this._defaultScale * this._springScale.CurrentValue + this._springScaleExtra.CurrentPos;
		this._updatedThisFrame = true;
	}

	/// <summary>
	/// Fades alpha from its current value to 0 over 0.15 s and holds the grey level, taken from the
	/// red channel. The yield comes first, so the first change lands one frame later; at 0.075 s
	/// left, alpha is half its starting value.
	/// </summary>
	private IEnumerator FadeOutActor()
	{
		float fadeOutTime = 0.15f;
		float startingRGB = this._actorImage.color.r;
		float startingAlpha = this._actorImage.color.a;
		float timer;
		for (timer = fadeOutTime; timer > 0f; timer -= Time.deltaTime)
		{
			yield return null;
			float alpha = timer / fadeOutTime * startingAlpha;
			this._actorImage.color = new Color(startingRGB, startingRGB, startingRGB, alpha);
		}
		this._actorImage.color = new Color(startingRGB, startingRGB, startingRGB, 0f);
		yield break;
	}

	/// <summary>
	/// Runs in two phases of 0.25 s each: a black silhouette rises from alpha 0 to 1, then its grey
	/// level rises from 0 to the current brightness spring value. SetActor forces the mode before
	/// starting this, so the target already matches the new mode.
	/// </summary>
	private IEnumerator FadeInActor()
	{
		float fadeInTimeInitial = 0.25f;
		float fadeInTimeFinal = 0.25f;
		float targetAlpha = this._springAlpha.CurrentValue;
		this._actorImage.color = new Color(0f, 0f, 0f, 0f);
		float timer = fadeInTimeInitial;
		while (timer > 0f)
		{
			yield return null;
			this._actorImage.color = new Color(0f, 0f, 0f, 1f - timer / fadeInTimeInitial);
			timer -= Time.deltaTime;
		}
		this._actorImage.color = Color.black;
		float startingRGB = 0f;
		timer = fadeInTimeFinal;
		while (timer > 0f)
		{
			yield return null;
			startingRGB = (1f - timer / fadeInTimeFinal) * targetAlpha;
			this._actorImage.color = new Color(startingRGB, startingRGB, startingRGB, 1f);
			timer -= Time.deltaTime;
		}
		this._actorImage.color = new Color(targetAlpha, targetAlpha, targetAlpha, 1f);
		yield break;
	}

	/// <summary>
	/// The alpha is cleared after SetMode because a forced SetMode runs UpdateInternal, which sets
	/// alpha back to 1.
	/// </summary>
	public void ResetActor()
	{
		this.StopAnimation(true);
		this._currentActorID = "";
		this.SetMode(MenuScreenDialogueActor.Mode.Hidden, true);
		Color color = this._actorImage.color;
		color.a = 0f;
		this._actorImage.color = color;
	}

	/// <summary>
	/// This is an iterator, so it only runs when passed to StartCoroutine. isTransitioning stops
	/// Update from touching the image until the fades finish, and the callback fires only at the
	/// end.
	/// </summary>
	public IEnumerator SetActor(ActorData actor, MenuScreenDialogueActor.Mode newMode, MenuScreenDialogueActor.ActorSetCallback callback = null, bool forceSortBehind = false, string playReactionInstantly = "", MenuDialogueStage.EmoteActionData emoteInstantly = null)
	{
		this.isTransitioning = true;
		this._isFlipped = false;
		this._isUsingFlipReactionCurrently = false;
		this._initialized = true;
		if (actor != null)
		{
			// A Left-side portrait in the right slot, or a Right-side portrait in the left slot,
			// is mirrored and marked flipped. If portraitSide is neither value, _defaultScale
			// keeps its previous value but _isFlipped stays false.
			if (actor.portraitSide == ActorData.DefaultSide.Left)
			{
				if (this.isLeftActor)
				{
					this._defaultScale = new Vector3(1f, 1f, 1f);
				}
				else
				{
					this._defaultScale = new Vector3(-1f, 1f, 1f);
					this._isFlipped = true;
				}
			}
			else if (actor.portraitSide == ActorData.DefaultSide.Right)
			{
				if (this.isLeftActor)
				{
					this._isFlipped = true;
					this._defaultScale = new Vector3(-1f, 1f, 1f);
				}
				else
				{
					this._defaultScale = new Vector3(1f, 1f, 1f);
				}
			}
			// A different actor gets the full swap. The old one fades out only if an ID was set,
			// because an empty ID means nothing is on screen.
			if (this._currentActorID != actor.ID)
			{
				if (this._currentActorID.Length > 0)
				{
					yield return base.StartCoroutine(this.FadeOutActor());
				}
				this._currentActorID = actor.ID;
				this._actorImage.sprite = actor.portrait;
				this.StopAnimation(true);
				this.SwapPortrait(actor.GetSpriteForEmotion(Emotion.NONE, this._isFlipped));
				this.SetMode(newMode, true);
				// Only a Speaker that is not forced behind is raised to sorting order 3; in every
				// other case the image Canvas order is left as it was.
				if (newMode == MenuScreenDialogueActor.Mode.Speaker && !forceSortBehind)
				{
					this._actorImage.GetComponent<Canvas>().sortingOrder = 3;
				}
				if (playReactionInstantly != "")
				{
					this.PlayAnimation(playReactionInstantly, true);
				}
				if (emoteInstantly != null)
				{
					this.SwapPortrait(actor.GetSpriteForEmotion(emoteInstantly._emotion, this._isFlipped));
				}
				this.emoteFX.SetHeadPosition(actor.actorSpriteHeadPosition);
				// Emote sprite, mode and instant reaction are all applied while the image is still
				// black, so the fade-in reveals the final pose.
				yield return base.StartCoroutine(this.FadeInActor());
			}
			else
			{
				// The same actor only changes mode without forcing, so the springs ease toward the
				// new brightness and scale instead of snapping.
				this.emoteFX.SetHeadPosition(actor.actorSpriteHeadPosition);
				this._currentActorID = actor.ID;
				this.SetMode(newMode, false);
			}
		}
		else
		{
			// A null actor fades out even when the slot is already empty, then becomes Hidden with
			// no ID.
			yield return base.StartCoroutine(this.FadeOutActor());
			this._currentActorID = "";
			this.SetMode(MenuScreenDialogueActor.Mode.Hidden, true);
		}
		this.isTransitioning = false;
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	/// <summary>
	/// Setting a velocity on the bounce spring makes the portrait scale overshoot and settle back.
	/// UpdateInternal adds that to the base scale.
	/// </summary>
	public void PlayEmoteFX(MenuScreenActorEmoteFX.EmoteFX emoteFXType)
	{
		if (this.emoteFX != null)
		{
			this.emoteFX.PlayEmoteFX(emoteFXType, this.isLeftActor);
			this._springScaleExtra.CurrentVelocity = new Vector3(2f, 1.25f, 1f);
		}
	}

	public void PlayAnimation(string triggerID, bool instantly)
	{
		// The left slot faces the other way, so step directions are swapped to keep the on-screen
		// movement consistent.
		if (this.isLeftActor)
		{
			if (triggerID == "STEPFORWARD")
			{
				triggerID = "STEPBACK";
			}
			else if (triggerID == "STEPBACK")
			{
				triggerID = "STEPFORWARD";
			}
		}
		// Clearing a pending IDLE trigger keeps it from overriding the new reaction.
		this._actorAnimator.ResetTrigger("IDLE");
		if (instantly)
		{
			// Instant mode jumps to the end (normalized time 1) of a state with the same name as
			// the trigger, so state and trigger names must match.
			this._actorAnimator.Play(triggerID, -1, 1f);
		}
		else
		{
			this._actorAnimator.SetTrigger(triggerID);
		}
		if (triggerID == "FLIP")
		{
			this._isUsingFlipReactionCurrently = true;
			return;
		}
		this._isUsingFlipReactionCurrently = false;
	}

	/// <summary>
	/// Both paths clear the FLIP state. Immediate mode also jumps straight to the IDLE state
	/// instead of waiting for a transition.
	/// </summary>
	public void StopAnimation(bool immediate = false)
	{
		this._isUsingFlipReactionCurrently = false;
		if (immediate)
		{
			this._actorAnimator.SetTrigger("IDLE");
			this._actorAnimator.Play("IDLE");
			return;
		}
		this._actorAnimator.SetTrigger("IDLE");
	}

	public void SwapPortrait(Sprite newPortraitSprite)
	{
		this._actorImage.sprite = newPortraitSprite;
	}

	public void SetMode(MenuScreenDialogueActor.Mode newMode, bool force = false)
	{
		if (this._modeLocked)
		{
			return;
		}
		// Without an actor, only a forced call changes targets; a locked slot ignores every call,
		// forced or not.
		if (this._currentActorID != "" || force)
		{
			float springAlpha = 0f;
			float springScale = 0f;
			switch (newMode)
			{
			// Hidden keeps the listener scale but zero brightness, so a later reveal brightens
			// without a large size change.
			case MenuScreenDialogueActor.Mode.Hidden:
				springAlpha = 0f;
				springScale = this._listenerScale;
				break;
			case MenuScreenDialogueActor.Mode.Speaker:
				springAlpha = 1f;
				springScale = 1f;
				break;
			case MenuScreenDialogueActor.Mode.Listener:
				springAlpha = this._listenerAlpha;
				springScale = this._listenerScale;
				break;
			case MenuScreenDialogueActor.Mode.Ignored:
				springAlpha = this._ignoredAlpha;
				springScale = this._ignoredScale;
				break;
			}
			this._springAlpha.TargetValue = springAlpha;
			this._springScale.TargetValue = springScale;
			// Forcing snaps both springs to their targets with zero velocity and applies them at
			// once, with no easing.
			if (force)
			{
				this._springAlpha.CurrentValue = springAlpha;
				this._springAlpha.CurrentVelocity = 0f;
				this._springScale.CurrentValue = springScale;
				this._springScale.CurrentVelocity = 0f;
				this.UpdateInternal();
			}
		}
	}

	public void SetModeLocked(bool newLock)
	{
		this._modeLocked = newLock;
	}

	public SpringFloat _springAlpha = new SpringFloat();

	public SpringFloat _springScale = new SpringFloat();

	/// <summary>
	/// Bounce spring resting at zero. PlayEmoteFX kicks its velocity, and UpdateInternal adds its
	/// position to the scale.
	/// </summary>
	private SpringVector3 _springScaleExtra = new SpringVector3(30f, 0.5f, Vector3.zero, Vector3.zero, true);

	public float _listenerAlpha = 0.5f;

	private float _listenerScale = 0.98f;

	public float _ignoredAlpha = 0.5f;

	private float _ignoredScale = 0.98f;

	/// <summary>
	/// An empty string means no actor is in this slot; SetMode and SetActor test for it.
	/// </summary>
	private string _currentActorID = "";

	/// <summary>
	/// x is 1 or -1; SetActor chooses it from the actor's portrait side and this slot's side.
	/// </summary>
	private Vector3 _defaultScale = Vector3.one;

	public Image _actorImage;

	public Animator _actorAnimator;

	private ActorData _actorData;

	private bool _initialized;

	public bool isLeftActor;

	private bool _isFlipped;

	private bool _isUsingFlipReactionCurrently;

	private bool isTransitioning;

	/// <summary>
	/// While set, SetMode returns at once, so other code can hold a slot's look fixed.
	/// </summary>
	private bool _modeLocked;

	public MenuScreenActorEmoteFX emoteFX;

	private bool _updatedThisFrame;

	/// <summary>
	/// Each value maps in SetMode to a brightness and scale target pair.
	/// </summary>
	public enum Mode
	{
		Hidden,
		Speaker,
		Listener,
		Ignored
	}

	public delegate void ActorSetCallback();
}
