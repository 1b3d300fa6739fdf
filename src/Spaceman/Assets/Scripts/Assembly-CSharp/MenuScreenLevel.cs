/*
 * Fills a level list with one cloned button per level, numbered from 1, and locks each button
 * according to progress. A story level unlocks when it is completed, when the farthest mission
 * reached is at least its own, or when GS.unlockLevels is set; a sidequest appears only once
 * force-unlocked. Setup then wires explicit up and down navigation that skips locked buttons, plus
 * a right move to the ghost toggle, and shows the first active button in the inspector. Setup runs
 * once until ResetButtons clears it, while OnSetVisible only reselects a button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenLevel : MenuScreen
{
	public MenuButtonHolder _levelButtonTemplate;

	private List<MenuButtonHolder> _levelButtons = new List<MenuButtonHolder>();

	public void Setup(LevelData[] levels)
	{
		// Repeat calls do nothing until ResetButtons runs, so a different level array passed
		// before then is ignored.
		if (_setup)
		{
			return;
		}
		_levelButtonTemplate.gameObject.SetActive(value: true);
		for (int i = 0; i < levels.Length; i++)
		{
			MenuButtonHolder levelButton = Utils.InstantiateUI(_levelButtonTemplate.gameObject, "Level Button", _levelButtonTemplate.transform.parent).GetComponent<MenuButtonHolder>();
			// Each click re-runs SetupNavigation, refreshing the right-hand target from the
			// toggle's current state.
			levelButton.onClickEvent.AddListener(SetupNavigation);
			_levelButtons.Add(levelButton);
			buttonsToLoad.Add(levelButton);
			levelButton.SetLevelData(levels[i], i + 1);
			LevelStats levelStats = GameDataManager.GetLevelStats(levels[i].levelID);
			if (levels[i].isSidequest)
			{
				if (GameDataManager.GetLevelStats(levels[i].levelID).GetForceUnlocked())
				{
					levelButton.SetLocked(false);
				}
				else
				{
					levelButton.SetLocked(true);
					// Sidequests that are not yet force-unlocked are hidden entirely rather than
					// shown locked.
					levelButton.gameObject.SetActive(value: false);
				}
				continue;
			}
			bool levelCompleted = levelStats.GetCompleted();
			GameData gameData = Singleton<Game>.Instance.GetGameData();
			bool missionReached = GameDataManager.GetFarthestMission() >= gameData.GetLevelInformation(levels[i]).mission;
			if (levelCompleted || missionReached || GS.unlockLevels)
			{
				levelButton.SetLocked(false);
			}
			else
			{
				levelButton.SetLocked(true);
			}
		}
		if (_levelButtons.Count > 0)
		{
			int firstActiveIndex = 0;
			Toggle personalGhostToggle = MainMenu.Instance()._screenInspector.leaderboardsAndLevelInfoRef.insightInfoRef.personalGhostToggle;
			// Right navigation goes to the ghost toggle only if it is interactable at this moment;
			// otherwise it goes nowhere.
			Toggle interactableGhostToggle = (personalGhostToggle.interactable ? personalGhostToggle : null);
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
					// Defaults for the ends of the list: moving down from the lowest unlocked
					// button goes to the back button, and moving up from the top one goes nowhere.
					navigation.selectOnDown = Singleton<BackButtonAccessor>.Instance.BackButton;
					for (int above = j - 1; above >= 0; above--)
					{
						if (!_levelButtons[above].GetLocked())
						{
							navigation.selectOnUp = _levelButtons[above].ButtonRef;
							break;
						}
					}
					// levels.Length equals the button count, since one button is made per level.
					for (int below = j + 1; below < levels.Length; below++)
					{
						if (!_levelButtons[below].GetLocked())
						{
							navigation.selectOnDown = _levelButtons[below].ButtonRef;
							break;
						}
					}
					navigation.selectOnRight = interactableGhostToggle;
				}
				_levelButtons[j].ButtonRef.navigation = navigation;
				// firstActiveIndex advances on every miss, so it equals j only until the first
				// active button is reached. E.g. with button 0 hidden and button 1 active, j=1
				// matches and every later j is one ahead. The chosen button may still be a locked
				// story level.
				if (j == firstActiveIndex && _levelButtons[j].gameObject.activeSelf)
				{
					_firstNavElement = _levelButtons[j].gameObject;
					MainMenu.Instance()._screenInspector.SetVisible(true, true, true);
					MainMenu.Instance()._screenInspector.SetLevel(_levelButtons[j], _levelButtons[j].GetLevelData());
				}
				else
				{
					firstActiveIndex++;
				}
			}
		}
		else
		{
			// With no levels, navigation starts on the back button.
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
		// Picks the first button active in the hierarchy on every showing, since Setup's own
		// choice happens only once per build.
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

	/// <summary>
	/// Only the right-hand target is updated; the up and down links set in Setup stay as they are.
	/// </summary>
	private void SetupNavigation()
	{
		Toggle personalGhostToggle = MainMenu.Instance()._screenInspector.leaderboardsAndLevelInfoRef.insightInfoRef.personalGhostToggle;
		Toggle interactableGhostToggle = (personalGhostToggle.interactable ? personalGhostToggle : null);
		for (int i = 0; i < _levelButtons.Count; i++)
		{
			Navigation navigation = _levelButtons[i].ButtonRef.navigation;
			navigation.selectOnRight = interactableGhostToggle;
			_levelButtons[i].ButtonRef.navigation = navigation;
		}
	}

	/// <summary>
	/// Selects the given button itself, not the one after it, when it belongs to this list; a
	/// button not in the list is ignored.
	/// </summary>
	public void HighlightNextInList(MenuButtonHolder levelButton)
	{
		if (_levelButtons.Count > 0)
		{
			int buttonIndex = _levelButtons.IndexOf(levelButton);
			if (buttonIndex > -1)
			{
				_firstNavElement = _levelButtons[buttonIndex].gameObject;
				TrySelectActiveElementByPriority(MenuScreen.SelectionPriority.FIRST_NAV);
			}
		}
	}
}
