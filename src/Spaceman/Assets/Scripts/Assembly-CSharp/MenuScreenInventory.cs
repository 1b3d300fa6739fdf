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

	private List<MenuButtonHolder> _itemButtons = new List<MenuButtonHolder>();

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
		_itemButtonTemplate.transform.parent.gameObject.SetActive(value: false);
		_itemButtonSidequestTemplate.transform.parent.gameObject.SetActive(value: false);
		string[] sidearmInventory = GameDataManager.saveData.sidearmInventory;
		if (_currentMode == MenuScreenInventory.Mode.Inventory)
		{
			_titleText.text = "Inventory";
			_itemButtonTemplate.transform.parent.gameObject.SetActive(value: true);
			for (int i = 0; i < sidearmInventory.Length; i++)
			{
				MenuButtonHolder component = Utils.InstantiateUI(_itemButtonTemplate.transform.parent.gameObject, "Inventory Button", _itemButtonTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(component);
				buttonsToLoad.Add(component);
				component.SetCard(Singleton<Game>.Instance.GetGameData().GetCard(sidearmInventory[i]), _currentMode);
				component.SetLocked(false);
				if (GameDataManager.saveData.currentSidearm == sidearmInventory[i])
				{
					component.SetEquipped(equipped: true);
					MainMenu.Instance()._screenInspector.SetCard(component.GetCardData());
					_firstNavElement = component.gameObject;
				}
				else
				{
					component.SetEquipped(equipped: false);
				}
				component.onClickEvent.AddListener(delegate
				{
					OnClickButton(component.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
			}
			_buyButton.SetActive(value: false);
			_equipButton.SetActive(value: true);
		}
		else if (_currentMode == MenuScreenInventory.Mode.Store)
		{
			_titleText.text = "Store";
			_itemButtonTemplate.transform.parent.gameObject.SetActive(value: true);
			List<PlayerCardData> list = new List<PlayerCardData>();
			List<PlayerCardData> storeCards = Singleton<Game>.Instance.GetGameData().GetStoreCards();
			for (int j = 0; j < storeCards.Count; j++)
			{
				if (Array.IndexOf(sidearmInventory, storeCards[j].cardID) == -1)
				{
					list.Add(storeCards[j]);
				}
			}
			list.Sort((PlayerCardData x, PlayerCardData y) => x.storePrice.CompareTo(y.storePrice));
			for (int k = 0; k < list.Count; k++)
			{
				MenuButtonHolder component2 = Utils.InstantiateUI(_itemButtonTemplate.transform.parent.gameObject, "Inventory Button", _itemButtonTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(component2);
				buttonsToLoad.Add(component2);
				component2.SetCard(list[k], _currentMode);
				component2.SetLocked(false);
				component2.onClickEvent.AddListener(delegate
				{
					OnClickButton(component2.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
				if (GameDataManager.saveData.GetMoney() >= list[k].storePrice)
				{
					component2.SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					component2.SetMode(MenuButtonInventoryItem.Mode.Unavailable);
				}
			}
			_equipButton.SetActive(value: false);
			_buyButton.SetActive(value: true);
			MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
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
			List<LevelData> list2 = new List<LevelData>();
			List<LevelData> sidequestData = Singleton<Game>.Instance.GetGameData().GetSidequestData();
			for (int l = 0; l < sidequestData.Count; l++)
			{
				if (!GameDataManager.levelStats[sidequestData[l].levelID].GetForceUnlocked())
				{
					list2.Add(sidequestData[l]);
				}
			}
			list2.Sort((LevelData x, LevelData y) => x.storePrice.CompareTo(y.storePrice));
			for (int m = 0; m < list2.Count; m++)
			{
				MenuButtonHolder component3 = Utils.InstantiateUI(_itemButtonSidequestTemplate.transform.parent.gameObject, "Sidequest Button", _itemButtonSidequestTemplate.transform.parent.parent).GetComponent<MenuButtonHolder>();
				_itemButtons.Add(component3);
				buttonsToLoad.Add(component3);
				component3.SetSidequest(list2[m], _currentMode);
				component3.SetLocked(false);
				component3.onClickEvent.AddListener(delegate
				{
					OnClickButton(component3.transform.GetChild(0).GetComponent<MenuButtonInventoryItem>());
				});
				if (GameDataManager.saveData.GetMoneySidequest() >= list2[m].storePrice)
				{
					component3.SetMode(MenuButtonInventoryItem.Mode.Normal);
				}
				else
				{
					component3.SetMode(MenuButtonInventoryItem.Mode.Unavailable);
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
		_soldOutIndicator.SetActive(_itemButtons.Count == 0);
		_itemButtonTemplate.transform.parent.gameObject.SetActive(value: false);
		_itemButtonSidequestTemplate.transform.parent.gameObject.SetActive(value: false);
		_setup = true;
	}

	public void OnClickButton(MenuButtonInventoryItem b)
	{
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
		if (card != null)
		{
			GameDataManager.saveData.currentSidearm = card.cardID;
			MainMenu.Instance()._screenInspector.SetCard(card);
			GameDataManager.SaveGame();
		}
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

	public void OnPressBuyButton()
	{
		if (_currentMode == MenuScreenInventory.Mode.Store)
		{
			string text = "Do you want to purchase " + MainMenu.Instance()._screenInspector.GetCard().cardName + " for $";
			int num = MainMenu.Instance()._screenInspector.GetCard().storePrice;
			MainMenu.Instance()._popup.SetPopup(text + num.ToString() + "?", delegate
			{
				PlayerCardData card = MainMenu.Instance()._screenInspector.GetCard();
				GameDataManager.saveData.ModifyMoney(-card.storePrice);
				GameDataManager.saveData.AddToInventory(card.cardID);
				MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
				if (RM.mechController)
				{
					RM.mechController.ChangeSidearm(card.cardID, false);
				}
				GameDataManager.saveData.currentSidearm = card.cardID;
				GameDataManager.SaveGame();
				ResetButtons();
				OnSetVisible(animate: true);
			}, delegate
			{
			});
		}
		else if (_currentMode == MenuScreenInventory.Mode.SidequestStore)
		{
			string text2 = "Do you want to purchase " + MainMenu.Instance()._screenInspector.GetSidequest().GetLevelDisplayName() + " for $";
			int num2 = MainMenu.Instance()._screenInspector.GetSidequest().storePrice;
			MainMenu.Instance()._popup.SetPopup(text2 + num2.ToString() + "?", delegate
			{
				LevelData sidequest = MainMenu.Instance()._screenInspector.GetSidequest();
				GameDataManager.saveData.ModifyMoneySidequest(-sidequest.storePrice);
				GameDataManager.saveData.SetHasBoughtSidequest(true);
				GameDataManager.levelStats[sidequest.levelID].SetForceUnlocked(true);
				MainMenu.Instance()._screenInspector.SetVisible(false, false, true);
				GameDataManager.SaveGame();
				ResetButtons();
				OnSetVisible(animate: true);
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

	public override void OnSetVisible(bool animate = false)
	{
		Setup();
		base.OnSetVisible(animate);
	}

	public override void OnSetInvisible(bool animate = true)
	{
		ResetButtons();
		base.OnSetInvisible(false);
	}
}
