using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenLevel : MenuScreen
{
	public MenuButtonHolder _levelButtonTemplate;

	private List<MenuButtonHolder> _levelButtons = new List<MenuButtonHolder>();

	public void Setup(LevelData[] levels)
	{
		if (_setup)
		{
			return;
		}
		_levelButtonTemplate.gameObject.SetActive(value: true);
		for (int i = 0; i < levels.Length; i++)
		{
			MenuButtonHolder component = Utils.InstantiateUI(_levelButtonTemplate.gameObject, "Level Button", _levelButtonTemplate.transform.parent).GetComponent<MenuButtonHolder>();
			component.onClickEvent.AddListener(SetupNavigation);
			_levelButtons.Add(component);
			buttonsToLoad.Add(component);
			component.SetLevelData(levels[i], i + 1);
			LevelStats levelStats = GameDataManager.GetLevelStats(levels[i].levelID);
			if (levels[i].isSidequest)
			{
				if (GameDataManager.GetLevelStats(levels[i].levelID).GetForceUnlocked())
				{
					component.SetLocked(false);
				}
				else
				{
					component.SetLocked(true);
					component.gameObject.SetActive(value: false);
				}
				continue;
			}
			bool flag = levelStats.GetCompleted();
			GameData gameData = Singleton<Game>.Instance.GetGameData();
			bool flag2 = GameDataManager.GetFarthestMission() >= gameData.GetLevelInformation(levels[i]).mission;
			if (flag || flag2 || GS.unlockLevels)
			{
				component.SetLocked(false);
			}
			else
			{
				component.SetLocked(true);
			}
		}
		if (_levelButtons.Count > 0)
		{
			int num = 0;
			Toggle personalGhostToggle = MainMenu.Instance()._screenInspector.leaderboardsAndLevelInfoRef.insightInfoRef.personalGhostToggle;
			Toggle toggle = (personalGhostToggle.interactable ? personalGhostToggle : null);
			for (int j = 0; j < _levelButtons.Count; j++)
			{
				Navigation navigation = _levelButtons[j].ButtonRef.navigation;
				if (_levelButtons[j].GetLocked())
				{
					navigation.mode = Navigation.Mode.None;
				}
				else
				{
					navigation.mode = Navigation.Mode.Explicit;
					navigation.selectOnUp = null;
					navigation.selectOnDown = Singleton<BackButtonAccessor>.Instance.BackButton;
					for (int num2 = j - 1; num2 >= 0; num2--)
					{
						if (!_levelButtons[num2].GetLocked())
						{
							navigation.selectOnUp = _levelButtons[num2].ButtonRef;
							break;
						}
					}
					for (int num3 = j + 1; num3 < levels.Length; num3++)
					{
						if (!_levelButtons[num3].GetLocked())
						{
							navigation.selectOnDown = _levelButtons[num3].ButtonRef;
							break;
						}
					}
					navigation.selectOnRight = toggle;
				}
				_levelButtons[j].ButtonRef.navigation = navigation;
				if (j == num && _levelButtons[j].gameObject.activeSelf)
				{
					_firstNavElement = _levelButtons[j].gameObject;
					MainMenu.Instance()._screenInspector.SetVisible(true, true, true);
					MainMenu.Instance()._screenInspector.SetLevel(_levelButtons[j], _levelButtons[j].GetLevelData());
				}
				else
				{
					num++;
				}
			}
		}
		else
		{
			_firstNavElement = MainMenu.Instance()._backButton.gameObject;
		}
		_levelButtonTemplate.gameObject.SetActive(value: false);
		_setup = true;
	}

	public void ResetButtons()
	{
		buttonsToLoad.Clear();
		for (int i = 0; i < _levelButtons.Count; i++)
		{
			UnityEngine.Object.Destroy(_levelButtons[i].gameObject);
		}
		_levelButtons = new List<MenuButtonHolder>();
		_setup = false;
	}

	public override void OnSetVisible(bool animate = false)
	{
		if (_levelButtons.Count > 0)
		{
			for (int i = 0; i < _levelButtons.Count; i++)
			{
				if (_levelButtons[i].gameObject.activeInHierarchy)
				{
					_firstNavElement = _levelButtons[i].gameObject;
					MainMenu.Instance()._screenInspector.SetVisible(true, true, true);
					MainMenu.Instance()._screenInspector.SetLevel(_levelButtons[i], _levelButtons[i].GetLevelData());
					break;
				}
			}
		}
		else
		{
			_firstNavElement = MainMenu.Instance()._backButton.gameObject;
		}
	}

	private void SetupNavigation()
	{
		Toggle personalGhostToggle = MainMenu.Instance()._screenInspector.leaderboardsAndLevelInfoRef.insightInfoRef.personalGhostToggle;
		Toggle toggle = (personalGhostToggle.interactable ? personalGhostToggle : null);
		for (int i = 0; i < _levelButtons.Count; i++)
		{
			Navigation navigation = _levelButtons[i].ButtonRef.navigation;
			navigation.selectOnRight = toggle;
			_levelButtons[i].ButtonRef.navigation = navigation;
		}
	}

	public void HighlightNextInList(MenuButtonHolder levelButton)
	{
		if (_levelButtons.Count > 0)
		{
			int num = _levelButtons.IndexOf(levelButton);
			if (num > -1)
			{
				_firstNavElement = _levelButtons[num].gameObject;
				TrySelectActiveElementByPriority(MenuScreen.SelectionPriority.FIRST_NAV);
			}
		}
	}
}
