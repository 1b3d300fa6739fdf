/*
 * Builds the menu list for one of three modes, chosen from the main menu's next state: owned
 * sidearms to equip, store cards not yet owned, or sidequests not yet unlocked, with both store
 * lists sorted by ascending price. Each entry is a clone of a template's parent object, and its
 * click handler passes the child MenuButtonInventoryItem to OnClickButton. OnClickButton restyles
 * every entry and pushes the choice to the shared screen inspector. The equip and buy actions read
 * the card or sidequest back from that inspector and save the game; purchases then rebuild the
 * list through ResetButtons followed by OnSetVisible. Showing the screen always rebuilds the list,
 * and hiding it always destroys the clones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuScreenInventory : MenuScreen
{
	public enum Mode
	{
		Inventory,
		Store,
		SidequestStore
	}

	/// <summary>
	/// Holders cloned by Setup, in list order; in both store modes index 0 becomes the first
	/// navigation target. ResetButtons replaces it with a fresh list.
	/// </summary>
	private List<MenuButtonHolder> _itemButtons = new List<MenuButtonHolder>();

	/// <summary>
	/// Set from the main menu's next state in Setup; if that state matches none of the three modes,
	/// the value from the previous showing is kept.
	/// </summary>
	private MenuScreenInventory.Mode _currentMode;

	public MenuButtonInventoryItem _itemButtonTemplate;

	public MenuButtonInventoryItem _itemButtonSidequestTemplate;

	public TMPro.TextMeshProUGUI _moneyText;

	public TMPro.TextMeshProUGUI _titleText;

	public GameObject _buyButton;

	public GameObject _equipButton;

	public GameObject _soldOutIndicator;

	private const string TITLE_INVENTORY = "Inventory";

	private const string TITLE_STORE = "Store";

	private const string TITLE_SIDEQUEST = "Sidequests";

	private void Setup()
	{
		if (MainMenu.Instance().GetNextState() == MainMenu.State.Store)
		{
			_currentMode = MenuScreenInventory.Mode.Store;
		}
		else if (MainMenu.Instance().GetNextState() == MainMenu.State.Inventory)
		{
			_currentMode = MenuScreenInventory.Mode.Inventory;
		}
		else if (MainMenu.Instance().GetNextState() == MainMenu.State.StoreSidequest)
		{
			_currentMode = MenuScreenInventory.Mode.SidequestStore;
		}
		// Both templates are hidden first so that a mode which doesn't use one never shows it. The
		// template in use is switched on only while cloning, so its clones start active, and both
		// are hidden again at the end.
		_itemButtonTemplate.transform.parent.gameObject.SetActive(value: false);
		_itemButtonSidequestTemplate.transform.parent.gameObject.SetActive(value: false);
		string[] sidearmInventory = GameDataManager.saveData.sidearmInventory;
		if (_currentMode == MenuScreenInventory.Mode.Inventory)
		{
			_titleText.text = "Inventory";
			_itemButtonTemplate.transform.parent.gameObject.SetActive(value: true);
			// One entry per owned sidearm ID, in the order the save data stores them.
			for (int i = 0; i < sidearmInventory.Length; i++)
			{
				MenuButtonHolder itemButton = Utils.InstantiateUI(_itemButtonTemplate.transform.parent.gameObject, "Inventory Button", _itemButtonTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(itemButton);
				buttonsToLoad.Add(itemButton);
				itemButton.SetCard(Singleton<Game>.Instance.GetGameData().GetCard(sidearmInventory[i]), _currentMode);
				itemButton.SetLocked(false);
				// The equipped sidearm is marked, shown in the inspector and made the first
				// navigation target. If no owned ID matches, _firstNavElement keeps whatever it
				// held before.
				if (GameDataManager.saveData.currentSidearm == sidearmInventory[i])
				{
					itemButton.SetEquipped(equipped: true);
					MainMenu.Instance()._screenInspector.SetCard(itemButton.GetCardData());
					_firstNavElement = itemButton.gameObject;
				}
				else
				{
					itemButton.SetEquipped(equipped: false);
				}
				// Each iteration declares its own itemButton, so each lambda captures its own
				// holder; child 0 of the holder is where the MenuButtonInventoryItem is read from.
				itemButton.onClickEvent.AddListener(delegate
				{
					OnClickButton(itemButton.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
			}
			_buyButton.SetActive(value: false);
			_equipButton.SetActive(value: true);
		}
		else if (_currentMode == MenuScreenInventory.Mode.Store)
		{
			_titleText.text = "Store";
			_itemButtonTemplate.transform.parent.gameObject.SetActive(value: true);
			List<PlayerCardData> availableCards = new List<PlayerCardData>();
			List<PlayerCardData> storeCards = Singleton<Game>.Instance.GetGameData().GetStoreCards();
			for (int j = 0; j < storeCards.Count; j++)
			{
				// Cards already in the sidearm inventory are skipped, so a bought card disappears
				// once the list is rebuilt.
				if (Array.IndexOf(sidearmInventory, storeCards[j].cardID) == -1)
				{
					availableCards.Add(storeCards[j]);
				}
			}
			// Cheapest first: prices 300, 50, 120 are listed as 50, 120, 300. List.Sort isn't
			// stable, so cards with equal prices may appear in any order.
			availableCards.Sort((PlayerCardData x, PlayerCardData y) => x.storePrice.CompareTo(y.storePrice));
			for (int k = 0; k < availableCards.Count; k++)
			{
				MenuButtonHolder itemButton = Utils.InstantiateUI(_itemButtonTemplate.transform.parent.gameObject, "Inventory Button", _itemButtonTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(itemButton);
				buttonsToLoad.Add(itemButton);
				itemButton.SetCard(availableCards[k], _currentMode);
				itemButton.SetLocked(false);
				itemButton.onClickEvent.AddListener(delegate
				{
					OnClickButton(itemButton.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
				// Unaffordable cards are still listed and clickable and are only styled
				// Unavailable. With 100 money, a card priced 100 is Normal and one priced 101 is
				// Unavailable.
				if (GameDataManager.saveData.GetMoney() >= availableCards[k].storePrice)
				{
					itemButton.SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					itemButton.SetMode(MenuButtonInventoryItem.Mode.Unavailable);
				}
			}
			_equipButton.SetActive(value: false);
			_buyButton.SetActive(value: true);
			MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
			// With no entries, nothing is selected or inspected; the sold-out indicator covers
			// that case.
			if (_itemButtons.Count > 0)
			{
				_firstNavElement = _itemButtons[0].gameObject;
				MainMenu.Instance()._screenInspector.SetCard(_itemButtons[0].GetCardData());
			}
		}
		else if (_currentMode == MenuScreenInventory.Mode.SidequestStore)
		{
			_titleText.text = "Sidequests";
			_itemButtonSidequestTemplate.transform.parent.gameObject.SetActive(value: true);
			List<LevelData> availableSidequests = new List<LevelData>();
			List<LevelData> sidequestData = Singleton<Game>.Instance.GetGameData().GetSidequestData();
			for (int l = 0; l < sidequestData.Count; l++)
			{
				// Only sidequests that are not yet force-unlocked are offered. Buying one
				// force-unlocks it, which drops it from the next rebuild.
				if (!GameDataManager.levelStats[sidequestData[l].levelID].GetForceUnlocked())
				{
					availableSidequests.Add(sidequestData[l]);
				}
			}
			availableSidequests.Sort((LevelData x, LevelData y) => x.storePrice.CompareTo(y.storePrice));
			for (int m = 0; m < availableSidequests.Count; m++)
			{
				MenuButtonHolder sidequestButton = Utils.InstantiateUI(_itemButtonSidequestTemplate.transform.parent.gameObject, "Sidequest Button", _itemButtonSidequestTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(sidequestButton);
				buttonsToLoad.Add(sidequestButton);
				sidequestButton.SetSidequest(availableSidequests[m], _currentMode);
				sidequestButton.SetLocked(false);
				sidequestButton.onClickEvent.AddListener(delegate
				{
					OnClickButton(sidequestButton.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
				// Sidequests are checked against a separate balance from the card store's money.
				if (GameDataManager.saveData.GetMoneySidequest() >= availableSidequests[m].storePrice)
				{
					sidequestButton.SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					sidequestButton.SetMode(MenuButtonInventoryItem.Mode.Unavailable);
				}
			}
			_equipButton.SetActive(value: false);
			_buyButton.SetActive(value: true);
			MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
			if (_itemButtons.Count > 0)
			{
				_firstNavElement = _itemButtons[0].gameObject;
				MainMenu.Instance()._screenInspector.SetLevel(_itemButtons[0], _itemButtons[0].GetSidequestData(), false, true);
			}
		}
		// Shown in every mode whenever no entry was created, e.g. an empty inventory or a store
		// where everything has been bought.
		_soldOutIndicator.SetActive(_itemButtons.Count == 0);
		_itemButtonTemplate.transform.parent.gameObject.SetActive(value: false);
		_itemButtonSidequestTemplate.transform.parent.gameObject.SetActive(value: false);
		// Setup itself never checks _setup, so each call appends new clones; ResetButtons must run
		// between showings or entries are added twice.
		_setup = true;
	}

	/// <summary>
	/// Restyles every entry after a click. In the store modes affordability is recomputed first, so
	/// any balance change since Setup is reflected, and then the clicked holder is overridden to
	/// Selected.
	/// </summary>
	public void OnClickButton(MenuButtonInventoryItem b)
	{
		// The equipped sidearm always stays Equipped, even when it is the clicked one; any other
		// clicked card becomes Selected and the rest become Normal.
		if (_currentMode == MenuScreenInventory.Mode.Inventory)
		{
			for (int i = 0; i < _itemButtons.Count; i++)
			{
				if (_itemButtons[i].GetCardData().cardID == GameDataManager.saveData.currentSidearm)
				{
					_itemButtons[i].SetMode(MenuButtonInventoryItem.Mode.Equipped);
				}
				else if (b.GetCardData().cardID == _itemButtons[i].GetCardData().cardID)
				{
					_itemButtons[i].SetMode(MenuButtonInventoryItem.Mode.Selected);
				}
				else
				{
					_itemButtons[i].SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
			}
			if (b.GetCardData() != null)
			{
				MainMenu.Instance()._screenInspector.SetCard(b.GetCardData());
			}
		}
		else if (_currentMode == MenuScreenInventory.Mode.Store)
		{
			for (int j = 0; j < _itemButtons.Count; j++)
			{
				if (GameDataManager.saveData.GetMoney() >= _itemButtons[j].GetCardData().storePrice)
				{
					_itemButtons[j].SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					_itemButtons[j].SetMode(MenuButtonInventoryItem.Mode.Unavailable);
				}
				// The clicked item is matched through its parent holder, because the entries in
				// the list are the cloned holders.
				if (_itemButtons[j] == b.transform.parent.GetComponent<MenuButtonHolder>())
				{
					_itemButtons[j].SetMode(MenuButtonInventoryItem.Mode.Selected);
				}
			}
			MainMenu.Instance()._screenInspector.SetCard(b.GetCardData());
		}
		else if (_currentMode == MenuScreenInventory.Mode.SidequestStore)
		{
			for (int k = 0; k < _itemButtons.Count; k++)
			{
				if (GameDataManager.saveData.GetMoneySidequest() >= _itemButtons[k].GetSidequestData().storePrice)
				{
					_itemButtons[k].SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					_itemButtons[k].SetMode(MenuButtonInventoryItem.Mode.Unavailable);
				}
				if (_itemButtons[k] == b.transform.parent.GetComponent<MenuButtonHolder>())
				{
					_itemButtons[k].SetMode(MenuButtonInventoryItem.Mode.Selected);
				}
			}
			MainMenu.Instance()._screenInspector.SetLevel(b.transform.parent.GetComponent<MenuButtonHolder>(), b.GetSidequestData(), false, true);
		}
	}

	/// <summary>
	/// Equips whichever card the inspector currently shows, which is normally the last one clicked,
	/// or the equipped one that Setup put there.
	/// </summary>
	public void OnPressButtonEquip()
	{
		PlayerCardData card = MainMenu.Instance()._screenInspector.GetCard();
		for (int i = 0; i < _itemButtons.Count; i++)
		{
			if (_itemButtons[i].GetCardData().cardID == GameDataManager.saveData.currentSidearm)
			{
				_itemButtons[i].SetMode(MenuButtonInventoryItem.Mode.Equipped);
			}
			else
			{
				_itemButtons[i].SetMode(MenuButtonInventoryItem.Mode.Normal);
			}
		}
		// A null card leaves the save untouched, but the navigation or restart prompt below still
		// runs.
		if (card != null)
		{
			GameDataManager.saveData.currentSidearm = card.cardID;
			MainMenu.Instance()._screenInspector.SetCard(card);
			GameDataManager.SaveGame();
		}
		// When coming from staging, the change is applied by returning there. From anywhere else
		// the player is offered a level restart; declining does nothing and keeps the saved
		// choice.
		if (MainMenu.Instance().GetLastMenuState() == MainMenu.State.Staging)
		{
			MainMenu.Instance().SetState(MainMenu.State.Staging);
		}
		else
		{
			MainMenu.Instance()._popup.SetPopup("You must restart the current level to change sidearms. Would you like to restart the level?", delegate
			{
				MainMenu.Instance().OnPressButtonResetLevel();
			}, delegate
			{
			});
		}
	}

	/// <summary>
	/// Both branches only open a confirmation popup. Money, inventory and the save change inside
	/// the confirm callback, and the cancel callback is empty.
	/// </summary>
	public void OnPressBuyButton()
	{
		if (_currentMode == MenuScreenInventory.Mode.Store)
		{
			string promptStart = "Do you want to purchase " + MainMenu.Instance()._screenInspector.GetCard().cardName + " for $";
			int price = MainMenu.Instance()._screenInspector.GetCard().storePrice;
			MainMenu.Instance()._popup.SetPopup(promptStart + price.ToString() + "?", delegate
			{
				// Re-reads the inspector at confirm time rather than reusing the card used to
				// build the prompt.
				PlayerCardData card = MainMenu.Instance()._screenInspector.GetCard();
				GameDataManager.saveData.ModifyMoney(-card.storePrice);
				GameDataManager.saveData.AddToInventory(card.cardID);
				MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
				// The live mech is switched only when one exists; the purchase is equipped in the
				// save either way.
				if (RM.mechController)
				{
					RM.mechController.ChangeSidearm(card.cardID, false);
				}
				GameDataManager.saveData.currentSidearm = card.cardID;
				GameDataManager.SaveGame();
				// Rebuilding drops the bought card, because Setup filters out owned IDs.
				ResetButtons();
				OnSetVisible(animate: true);
			}, delegate
			{
			});
		}
		else if (_currentMode == MenuScreenInventory.Mode.SidequestStore)
		{
			string promptStart = "Do you want to purchase " + MainMenu.Instance()._screenInspector.GetSidequest().GetLevelDisplayName() + " for $";
			int price = MainMenu.Instance()._screenInspector.GetSidequest().storePrice;
			MainMenu.Instance()._popup.SetPopup(promptStart + price.ToString() + "?", delegate
			{
				LevelData sidequest = MainMenu.Instance()._screenInspector.GetSidequest();
				GameDataManager.saveData.ModifyMoneySidequest(-sidequest.storePrice);
				GameDataManager.saveData.SetHasBoughtSidequest(true);
				// Force-unlocking the level makes its button visible in the level list and removes
				// it from this store on the next rebuild.
				GameDataManager.levelStats[sidequest.levelID].SetForceUnlocked(true);
				MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
				GameDataManager.SaveGame();
				ResetButtons();
				OnSetVisible(animate: true);
				// A second popup follows the purchase: accepting selects and plays the level, and
				// declining refreshes the location screen.
				MainMenu.Instance()._popup.SetPopup("Would you like to play " + sidequest.GetLevelDisplayName() + " now?", delegate
				{
					Debug.Log("Play Level");
					MainMenu.Instance().SelectLevel(sidequest.levelID, playLevel: true);
				}, delegate
				{
					MainMenu.Instance()._screenLocation.RefreshLocation();
				});
			}, delegate
			{
			});
		}
	}

	/// <summary>
	/// Destroys every clone, clears both lists and clears _setup. Unity defers Destroy until the
	/// end of the frame, so during a buy the old objects still exist while Setup builds the new
	/// ones.
	/// </summary>
	public void ResetButtons()
	{
		buttonsToLoad.Clear();
		for (int i = 0; i < _itemButtons.Count; i++)
		{
			UnityEngine.Object.Destroy(_itemButtons[i].gameObject);
		}
		_itemButtons = new List<MenuButtonHolder>();
		_setup = false;
	}

	/// <summary>
	/// Rebuilds the list before the base class shows the screen, so each showing reflects the
	/// current money, inventory and unlocks.
	/// </summary>
	public override void OnSetVisible(bool animate = false)
	{
		Setup();
		base.OnSetVisible(animate);
	}

	/// <summary>
	/// Always hides without animation, whatever the argument.
	/// </summary>
	public override void OnSetInvisible(bool animate = true)
	{
		ResetButtons();
		base.OnSetInvisible(false);
	}
}
