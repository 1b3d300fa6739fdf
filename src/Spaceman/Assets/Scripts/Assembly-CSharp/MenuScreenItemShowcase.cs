/*
 * Shows a modal popup that presents a single item, card or insight ball with a localized header
 * and description, then waits for the player to confirm. ShowcaseItem and ShowcaseCard fill in the
 * text, pick the visual through SetShowcase, store the optional completion callback and restart
 * ShowcaseRoutine. The routine turns on clicks for this screen and keeps the done button disabled
 * for a fixed real-time delay before selecting it. OnPressButtonDone turns clicks off again, asks
 * the main menu to stop the showcase and then runs the stored callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuScreenItemShowcase : MenuScreen
{
	public enum ItemType
	{
		None,
		Card,
		ItemData,
		InsightBall,
		InsightBallEmpty,
		InsightBallLarge
	}

	/// <summary>
	/// Matches the real-time delay ShowcaseRoutine waits before enabling the done button.
	/// </summary>
	private const float TIME_BEFORE_DONE_BUTTON = 1.25f;

	public TMPro.TextMeshProUGUI headerText;

	public TorvaBexLocalizedText headerText_Localized;

	public TMPro.TextMeshProUGUI descriptionText;

	public TorvaBexLocalizedText descriptionText_Localized;

	public GameObject itemShowcaseParent;

	/// <summary>
	/// Set by each showcase call, replacing any earlier callback, and invoked on each done press
	/// when not null.
	/// </summary>
	private Action _onCompleteCallback;

	public Texture2D defaultCardBGTex;

	public UICard cardUI;

	public RawImage renderTextureImage;

	public Image itemImage;

	public InsightBallFX insightBall;

	public InsightBallFX insightBallEmpty;

	public InsightBallFX insightBallLarge;

	public Button doneButton;

	public GraphicRaycaster raycaster;

	public Animator animatorRef;

	/// <summary>
	/// Kept so that a new showcase can stop the previous routine, restarting the done-button delay
	/// instead of running two routines at once.
	/// </summary>
	private Coroutine _showcaseRoutine;

	private const string LOC_STRING_GIFT_HAS_NOT_MET_CHARACTER = "Interface/GIFT_UNKNOWN_DESC";

	/// <summary>
	/// Clicks on the popup stay off until a showcase starts.
	/// </summary>
	private void Start()
	{
		raycaster.enabled = false;
	}

	/// <summary>
	/// Only rebinds the animator, resetting it so its animation plays from the start; the base
	/// OnSetVisible isn't called.
	/// </summary>
	public override void OnSetVisible(bool animate = false)
	{
		animatorRef.Rebind();
	}

	/// <summary>
	/// Keeps the separate showcase object's active state in step with this component's own enable
	/// and disable.
	/// </summary>
	public void OnEnable()
	{
		if (itemShowcaseParent != null)
		{
			itemShowcaseParent.SetActive(value: true);
		}
	}

	public void OnDisable()
	{
		if (itemShowcaseParent != null)
		{
			itemShowcaseParent.SetActive(value: false);
		}
	}

	public void ShowcaseItem(ItemData newItem, Action onComplete = null)
	{
		SetShowcase(ItemType.ItemData);
		headerText_Localized.SetKey(newItem.itemName);
		descriptionText_Localized.SetKey(newItem.itemDescription);
		itemImage.sprite = newItem.itemSprite;
		_onCompleteCallback = onComplete;
		if (_showcaseRoutine != null)
		{
			StopCoroutine(_showcaseRoutine);
		}
		_showcaseRoutine = StartCoroutine(ShowcaseRoutine());
	}

	/// <summary>
	/// The card's showcaseItemType chooses the visual. ItemData shows the card's tutorial sprite;
	/// any other type renders the card into the texture first and then shows that type's visual.
	/// </summary>
	public void ShowcaseCard(PlayerCardData data, Action onComplete = null)
	{
		if (data.showcaseItemType != ItemType.ItemData)
		{
			UpdateShowcaseCardRenderTexture(data);
			SetShowcase(data.showcaseItemType);
		}
		else
		{
			SetShowcase(ItemType.ItemData);
			itemImage.sprite = data.tutorialSprite;
		}
		headerText_Localized.SetKey(data.cardName);
		// A gift collectible with an owner shows its real description only after the owner has
		// been met; until then it shows a generic unknown-gift text.
		if (data.consumableType == PlayerCardData.ConsumableType.GiftCollectible && data.giftCollectibleOwner != null)
		{
			if (MenuCharacterRelationship.GetHasMetActor(data.giftCollectibleOwner))
			{
				descriptionText_Localized.SetKey(data.cardDescription);
			}
			else
			{
				descriptionText_Localized.SetKey("Interface/GIFT_UNKNOWN_DESC");
			}
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.None)
		{
			descriptionText_Localized.SetKey(data.cardDescription);
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.String)
		{
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(data.textToReplace, data.textToReplaceWithKey, true));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.Number)
		{
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(data.textToReplace, data.numberToReplaceTextWith));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.DiscardButton)
		{
			Debug.LogError(data.whatToReplaceTextWith.ToString() + "   " + data.cardDescription);
			// Replacement types that name an input action swap a placeholder for the current
			// binding text, sized to the description font; the flag passed is whether that text
			// contains "Interface".
			string key = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.FireCardAlt, descriptionText_Localized.GetFontSize());
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(data.textToReplace, key, key.Contains("Interface")));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.Jump)
		{
			Debug.LogError(data.whatToReplaceTextWith.ToString() + "   " + data.cardDescription);
			string key2 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.Jump, descriptionText_Localized.GetFontSize());
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(data.textToReplace, key2, key2.Contains("Interface")));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.Restart)
		{
			Debug.LogError(data.whatToReplaceTextWith.ToString() + "   " + data.cardDescription);
			string key3 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.Restart, descriptionText_Localized.GetFontSize());
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(data.textToReplace, key3, key3.Contains("Interface")));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.ShootTut)
		{
			Debug.LogError(data.whatToReplaceTextWith.ToString() + "   " + data.cardDescription);
			string key4 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.FireCard, descriptionText_Localized.GetFontSize());
			string key5 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.SwapCard, descriptionText_Localized.GetFontSize());
			// textToReplace must hold two whitespace-separated placeholders: the first is replaced
			// by the fire binding and the second by the swap binding.
			string[] array = data.textToReplace.Split();
			descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(array[0], key4, key4.Contains("Interface")), new TorvaBexReplacementPair(array[1], key5, key5.Contains("Interface")));
		}
		else if (data.whatToReplaceTextWith == PlayerCardData.ReplacementType.Movement)
		{
			string key6 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.MoveHorizontal, descriptionText_Localized.GetFontSize());
			string key7 = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.LookHorizontal, descriptionText_Localized.GetFontSize());
			string[] array2 = data.textToReplace.Split();
			// With fewer than two placeholders, SetKey isn't called, so the description keeps the
			// key from the previous showcase.
			if (array2.Length > 1)
			{
				descriptionText_Localized.SetKey(data.cardDescription, new TorvaBexReplacementPair(array2[0], key6, key6.Contains("Interface")), new TorvaBexReplacementPair(array2[1], key7, key7.Contains("Interface")));
			}
		}
		_onCompleteCallback = onComplete;
		if (_showcaseRoutine != null)
		{
			StopCoroutine(_showcaseRoutine);
		}
		_showcaseRoutine = StartCoroutine(ShowcaseRoutine());
	}

	public void UpdateShowcaseCardRenderTexture(PlayerCardData data)
	{
		// A throwaway card with a full clip is built only to drive the card UI, and its first
		// element is styled as a collectible.
		PlayerCard playerCard = new PlayerCard();
		playerCard.data = data;
		playerCard.currentAmmo = data.clipSize;
		cardUI.SetCard(playerCard, false, true);
		cardUI.SetCardAmmo(playerCard);
		cardUI.UICards[0].SetCollectible(collectible: true);
		// Falls back to the shared default background when the card has no override texture.
		Texture2D mainTexture = ((playerCard.data.cardBGTextureOverride == null) ? defaultCardBGTex : playerCard.data.cardBGTextureOverride);
		cardUI.UICards[0].CardMat.SetTexture("_MainTex", mainTexture);
	}

	/// <summary>
	/// Hides every visual and then enables only the one for the requested type; None leaves the
	/// popup blank. Each insight ball variant takes the current level's sidequest giver as its
	/// actor, but only when a current level and giver both exist.
	/// </summary>
	private void SetShowcase(ItemType type)
	{
		cardUI.gameObject.SetActive(value: false);
		insightBall.gameObject.SetActive(value: false);
		insightBallEmpty.gameObject.SetActive(value: false);
		insightBallLarge.gameObject.SetActive(value: false);
		renderTextureImage.enabled = false;
		itemImage.enabled = false;
		if (type == ItemType.Card)
		{
			renderTextureImage.enabled = true;
			cardUI.gameObject.SetActive(value: true);
			return;
		}
		if (type == ItemType.ItemData)
		{
			itemImage.enabled = true;
			return;
		}
		if (type == ItemType.InsightBall)
		{
			renderTextureImage.enabled = true;
			insightBall.gameObject.SetActive(value: true);
			if (Singleton<Game>.Instance.GetCurrentLevel() != null && Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver != null)
			{
				insightBall.SetActor(Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver);
			}
		}
		else if (type == ItemType.InsightBallEmpty)
		{
			renderTextureImage.enabled = true;
			insightBallEmpty.gameObject.SetActive(value: true);
			if (Singleton<Game>.Instance.GetCurrentLevel() != null && Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver != null)
			{
				insightBallEmpty.SetActor(Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver);
			}
		}
		else
		{
			if (type != ItemType.InsightBallLarge)
			{
				return;
			}
			renderTextureImage.enabled = true;
			insightBallLarge.gameObject.SetActive(value: true);
			if (Singleton<Game>.Instance.GetCurrentLevel() != null && Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver != null)
			{
				insightBallLarge.SetActor(Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver);
			}
		}
	}

	private IEnumerator ShowcaseRoutine()
	{
		raycaster.enabled = true;
		AudioController.Play("ITEM_POPUP");
		doneButton.interactable = false;
		// A realtime wait, so the delay still elapses when the game's time scale is zero.
		yield return new WaitForSecondsRealtime(1.25f);
		doneButton.interactable = true;
		EventSystem.current.SetSelectedGameObject(doneButton.gameObject);
		// Set only after the done button is usable and selected.
		Singleton<GameInput>.Instance.IsReadyForGamepadSubmitHandling = true;
	}

	/// <summary>
	/// With mouse or keyboard, the done button is reselected every frame once it is usable, so a
	/// stray click can't leave nothing selected. With a gamepad the selection is left alone.
	/// </summary>
	public void Update()
	{
		if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() != GameInput.InputDeviceClass.Gamepad && doneButton.interactable)
		{
			EventSystem.current.SetSelectedGameObject(doneButton.gameObject);
		}
	}

	/// <summary>
	/// Clicks are disabled before the menu stops the showcase, and the callback runs last.
	/// </summary>
	public void OnPressButtonDone()
	{
		raycaster.enabled = false;
		MainMenu.Instance().StopItemShowcase();
		if (_onCompleteCallback != null)
		{
			_onCompleteCallback();
		}
	}
}
