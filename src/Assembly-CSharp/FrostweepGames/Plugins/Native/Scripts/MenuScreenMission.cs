/*
 * Mission list screen that clones a template button once for each mission in a campaign, shows
 * only the unlocked ones, and records the clicked mission as the first navigation element. Setup
 * builds the list once; ResetButtons destroys the clones and clears the setup flag so the list can
 * be rebuilt. InitScrollNavigation restores the scrollbar's last selected item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenMission : MenuScreen
{
	[SerializeField]
	private Scrollbar _scrollbar;

	private List<MenuButtonHolder> _missionButtons = new List<MenuButtonHolder>();

	public MenuButtonHolder _missionMenuButtonTemplate;

	public ScrollRect _scrollRectRef;

	public void Setup(CampaignData campaign)
	{
		if (_setup)
		{
			return;
		}
		MissionData[] arr = campaign.missionData.ToArray();
		// The template is active while cloning so the clones start active, and it is deactivated
		// at the end to keep it out of the list.
		_missionMenuButtonTemplate.gameObject.SetActive(value: true);
		for (int i = 0; i < arr.Length; i++)
		{
			MenuButtonHolder menuButtonHolder = Utils.InstantiateUI(_missionMenuButtonTemplate.gameObject, "Mission Button", _missionMenuButtonTemplate.transform.parent).GetComponent<MenuButtonHolder>();
			buttonsToLoad.Add(menuButtonHolder);
			_missionButtons.Add(menuButtonHolder);
			// Missions are numbered from 1, so array index 0 displays as mission 1.
			menuButtonHolder.SetMissionData(arr[i], i + 1);
			// The delegate captures this iteration's holder, so each click records its own button.
			menuButtonHolder.onClickEvent.AddListener(delegate
			{
				_firstNavElement = menuButtonHolder.gameObject;
			});
			// Sidequest missions open by their own unlock state. In other campaigns, index i opens
			// up to the campaign's farthest mission (farthest mission 3 opens indices 0 to 3), as
			// does any mission in progress with a recorded level; GS.unlockLevels opens
			// everything.
			if (campaign.campaignType == CampaignData.CampaignType.Sidequest)
			{
				if (GS.unlockLevels || arr[i].GetHasUnlockedLevel())
				{
					menuButtonHolder.SetLocked(false);
				}
				else
				{
					menuButtonHolder.gameObject.SetActive(value: false);
				}
			}
			else if (i <= GameDataManager.campaignStats[Singleton<Game>.Instance.GetGameData().GetCurrentCampaign().campaignID].GetFarthestMission() || (GameDataManager.missionStats[arr[i].missionID].IsMissionInProgress() && GameDataManager.missionStats[arr[i].missionID].GetFarthestLevel() > -1) || GS.unlockLevels)
			{
				menuButtonHolder.SetLocked(false);
			}
			else
			{
				menuButtonHolder.gameObject.SetActive(value: false);
			}
		}
		// The list is scrolled back to the top.
		_scrollRectRef.verticalNormalizedPosition = 1f;
		_missionMenuButtonTemplate.gameObject.SetActive(value: false);
		_setup = true;
	}

	public void ResetButtons()
	{
		// The inherited load list is cleared as well, so the destroyed buttons are not loaded
		// again.
		buttonsToLoad.Clear();
		for (int i = 0; i < _missionButtons.Count; i++)
		{
			UnityEngine.Object.Destroy(_missionButtons[i].gameObject);
		}
		_missionButtons = new List<MenuButtonHolder>();
		_setup = false;
	}

	public void InitScrollNavigation()
	{
		UIScrollbarOnSelectScroller uIScrollbarOnSelectScroller = null;
		if (_scrollbar != null && (uIScrollbarOnSelectScroller = _scrollbar.GetComponent<UIScrollbarOnSelectScroller>()) != null)
		{
			uIScrollbarOnSelectScroller.Init();
		}
		// Without the scroller component or a last selection, _firstNavElement keeps its previous
		// value.
		if (uIScrollbarOnSelectScroller != null && uIScrollbarOnSelectScroller.LastSelectedItem != null)
		{
			_firstNavElement = uIScrollbarOnSelectScroller.LastSelectedItem.gameObject;
		}
	}
}
