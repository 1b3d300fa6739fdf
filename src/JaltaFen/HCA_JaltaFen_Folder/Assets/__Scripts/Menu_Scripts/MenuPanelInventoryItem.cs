/*
 * Shows the details of either one player card or one level inside a menu screen, switching between
 * two panels. SetCard fills the card panel with the card's name, description and weapon stats and
 * hides the leaderboard and level info view; SetLevel does the reverse and hands the level on to
 * that view. Both set the buy button's price text and enable it only when the player's balance
 * covers the price, and each remembers its item so GetCard and GetSidequest return the last one
 * set. A single selected level button is tracked so its highlight can be moved.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuPanelInventoryItem : MenuScreen
{
	//COMPONENTS
	public GameObject _cardPanel;
	public TextMeshProUGUI _cardNameText;
	public TextMeshProUGUI _cardDescriptionText; 
	public TextMeshProUGUI _statsTextDamage;
	public TextMeshProUGUI _statsTextRate;
	public TextMeshProUGUI _statsTextRange;
	public TextMeshProUGUI _statsTextAccuracy;
	public TextMeshProUGUI _statsTextDurability;

	//VARS
	private PlayerCardData _currentCard;
	private LevelData _currentLevel;

	//SIDEQUEST VARS
	public LeaderboardsAndLevelInfo leaderboardsAndLevelInfoRef;

	//Buttons
	public Button _buyButton;
	public Button _playButton;
	public TextMeshProUGUI _buyButtonText;
	public Button _equipButton;

	//PROMPT
	public TextMeshProUGUI  _pressToPlayPrompt;
	public TorvaBexLocalizedText _pressToPlayPromptText_Localized;

    // KEEP TRACK OF ACTIVE HOLDER BUTTON
    private MenuButtonHolder activeLevelButton = null;

    /// <summary>
    /// Each time the screen is shown, the leaderboard view is made active and its scores refreshed,
    /// even if a card was showing before.
    /// </summary>
    public override void OnSetVisible (bool animate)
	{
		base.OnSetVisible (animate);

		leaderboardsAndLevelInfoRef.gameObject.SetActive (true);
		leaderboardsAndLevelInfoRef.leaderboardsRef.Refresh ();

		if (_pressToPlayPrompt != null)
		{
			_pressToPlayPrompt.gameObject.SetActive (true);

			// The Start action's key text, sized to the prompt's font, replaces the "[{0}]"
			// placeholder in the localized jump prompt; the third argument is true when that key
			// text contains "Interface".
			var key = Singleton<GameInput>.Instance.GetKey (GameInput.GameActions.Start, _pressToPlayPromptText_Localized.GetFontSize (), -1, 120, -0.1f, false);
			_pressToPlayPromptText_Localized.SetKey ("Interface/STAGING_JUMP", new TorvaBexReplacementPair ("[{0}]", key, key.Contains ("Interface")));
		}
	}

	public override void OnSetInvisible (bool animate = false)
	{
		base.OnSetInvisible(animate);
		leaderboardsAndLevelInfoRef.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// The card panel is shown and the level info hidden, so only one of the two views is visible
	/// after this call.
	/// </summary>
	public void SetCard(PlayerCardData card)
	{
		_cardPanel.SetActive(true);

		leaderboardsAndLevelInfoRef.gameObject.SetActive (false);

		_currentCard = card;

		//MESH
		MainMenu.Instance()._screenItemShowcase.UpdateShowcaseCardRenderTexture (card);

		//NAME
		if (_cardNameText)
		{
			_cardNameText.text = card.cardName;
		}

		//DESC
		_cardDescriptionText.text = card.cardDescription;

		//STATS
		if (_statsTextDamage)
		{
			_statsTextDamage.text =  card.hitScanDamage.ToString ();
		}

		if (_statsTextRate)
		{
			_statsTextRate.text =  card.fireRate.ToString();
		}

		if (_statsTextRange)
		{
			_statsTextRange.text =  card.hitScanDist.ToString ();
		}

		// The durability field shows the card's clipSize, and the accuracy field below shows
		// hitScanSpread.
		if (_statsTextDurability)
		{
			_statsTextDurability.text =  card.clipSize.ToString ();
		}

		if (_statsTextAccuracy)
		{
			_statsTextAccuracy.text =  card.hitScanSpread.ToString ();
		}

		//reset selected gameobjects
		SetVisible (true, true, true);

		//Button
         _buyButtonText.text = "Buy [$" + card.storePrice.ToString() + "]";
		// The button's interactable state changes only while its parent is active in the
		// hierarchy; otherwise it keeps whatever state it last had.
		if (_buyButton.transform.parent.gameObject.activeInHierarchy)
			_buyButton.interactable = GameDataManager.saveData.GetMoney () >= card.storePrice;

		_equipButton.gameObject.SetActive(true);

		// Equip is disabled when this card is already the current sidearm, so re-equipping it is
		// not offered.
		if (_equipButton.gameObject.activeInHierarchy)
			_equipButton.interactable = GameDataManager.saveData.currentSidearm != card.cardID;
		
		_playButton.transform.parent.gameObject.SetActive(false);
	}

    public void SetLevel(MenuButtonHolder buttonRef, LevelData level, bool justRequestingScores = true, bool fromStore = false)
	{
		_cardPanel.SetActive(false);
		
		gameObject.SetActive(true);

		SetVisible (true, true, true);

		leaderboardsAndLevelInfoRef.gameObject.SetActive (true);
		leaderboardsAndLevelInfoRef.SetLevel (level, fromStore, false, false, justRequestingScores);

		_currentLevel = level;

        _buyButtonText.text = "Buy ($" + level.storePrice.ToString() + ")";

        // The previous button is cleared before the new one is marked, so at most one level button
        // stays highlighted; passing null just removes the old highlight.
        if (activeLevelButton != null)
        {
            activeLevelButton.ClearSelected();
        }
        
        activeLevelButton = buttonRef;
        
        if (activeLevelButton != null)
        {
            activeLevelButton.SetSelected();
        }

        // When the menu is about to enter a Level or LevelSidequest state, the buy, equip and play
        // controls are all hidden.
        if (MainMenu.Instance ().GetNextState () == MainMenu.State.Level ||
			MainMenu.Instance ().GetNextState () == MainMenu.State.LevelSidequest)
		{
			_buyButton.transform.parent.gameObject.SetActive(false);
			_equipButton.gameObject.SetActive(false);
			_playButton.transform.parent.gameObject.SetActive (false);
		}
		else
		{
            // Levels are priced against the sidequest balance, while cards in SetCard are checked
            // against GetMoney.
            if (_buyButton.transform.parent.gameObject.activeInHierarchy)
                _buyButton.interactable = GameDataManager.saveData.GetMoneySidequest() >= level.storePrice;

			_equipButton.gameObject.SetActive(false);
			_playButton.transform.parent.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Returns null until SetLevel has run, and SetCard does not clear it.
	/// </summary>
	public LevelData GetSidequest()
	{
		return _currentLevel;
	}
	
	public PlayerCardData GetCard()
	{
		return _currentCard;
	}
}
