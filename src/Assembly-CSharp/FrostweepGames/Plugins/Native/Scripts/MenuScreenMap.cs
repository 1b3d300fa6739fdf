/*
 * Map menu screen that, each time it becomes visible, syncs map music and ambience and then shows
 * only the location buttons that the current story mission's hub data allows. Buttons are keyed by
 * the location ID of their parent MenuButtonHolder. This dictionary is built lazily on first use,
 * and building it also hooks each button's submit event, so the last submitted button becomes the
 * first navigation element. A map-type post-processing animator is found by a scene-wide search
 * and cached.
 */
using System.Collections.Generic;
using ClockStone;
using UnityEngine;

public class MenuScreenMap : MenuScreen
{
	public MenuButtonMap[] _relationshipButtons;

	public MenuButtonMap[] _mapButtons;

	public string _mapMusic = "";

	public string _mapAmbience = "";

	private PostProcessingAnimator _ppAnim;

	private const bool _useRelationshipButtons = false;

	private Dictionary<string, MenuButtonMap> _mapButtonDict;

	public PostProcessingAnimator PPAnim
	{
		get
		{
			// Unity's object truth test is also false for destroyed objects, so a destroyed cached
			// animator triggers a fresh search.
			if (_ppAnim)
			{
				return _ppAnim;
			}
			PostProcessingAnimator[] animators = Object.FindObjectsOfType<PostProcessingAnimator>();
			// If several map-type animators exist, the last one found is kept; if none exists,
			// null is returned and the search repeats on the next access.
			for (int i = 0; i < animators.Length; i++)
			{
				if (animators[i]._type == PostProcessingAnimator.Type.Map)
				{
					_ppAnim = animators[i];
				}
			}
			return _ppAnim;
		}
	}

	public Dictionary<string, MenuButtonMap> MapButtonDict
	{
		get
		{
			// Built only once, so buttons added to _mapButtons afterwards are never keyed.
			if (_mapButtonDict == null)
			{
				_mapButtonDict = new Dictionary<string, MenuButtonMap>();
				for (int i = 0; i < _mapButtons.Length; i++)
				{
					// Each button's parent must carry a MenuButtonHolder, and Dictionary.Add
					// throws if two buttons share a location ID.
					_mapButtonDict.Add(_mapButtons[i].transform.parent.GetComponent<MenuButtonHolder>().mapButtonLocation.locationID, _mapButtons[i]);
					_mapButtons[i].onSubmitPressed.AddListener(OnButtonSubmit);
				}
			}
			return _mapButtonDict;
		}
	}

	public override void LoadButtons()
	{
		base.LoadButtons();
	}

	public void SaveSelectedLocation()
	{
		UnityEngine.UI.Selectable selectedElementInCurrentScreen = GetSelectedElementInCurrentScreen();
		// The element is stored only while the event system's actual selection is still on it, so
		// it can serve as the first navigation element later.
		if (selectedElementInCurrentScreen != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == selectedElementInCurrentScreen.gameObject)
		{
			_firstNavElement = selectedElementInCurrentScreen.gameObject;
		}
	}

	public override void OnSetVisible(bool animate)
	{
		if (_mapMusic != "")
		{
			AudioObject currentMusic = AudioController.GetCurrentMusic();
			// The current track is reused if it is the map track and not fading out to a stop;
			// otherwise the else branch plays it from its last timestamp.
			if (currentMusic && currentMusic.audioID == _mapMusic && (!currentMusic.isFadingOutOrScheduled || !currentMusic.stopAfterFadeOut))
			{
				if (currentMusic.IsPaused(true))
				{
					currentMusic.Unpause();
				}
				if (!currentMusic.IsPlaying())
				{
					currentMusic.Play(0f);
				}
			}
			else
			{
				Singleton<Audio>.Instance.PlayMusic(_mapMusic, Audio.AudioMusicPlaybackMode.PlayFromLastTimestamp);
			}
		}
		else
		{
			Singleton<Audio>.Instance.StopMusic(1f);
		}
		if (_mapAmbience != "")
		{
			AudioController.PlayAmbienceSound(_mapAmbience, 1f, 0f, 0f);
		}
		else
		{
			AudioController.StopAmbienceSound(1f);
		}
		HubContentData hubContentData = Singleton<Game>.Instance.GetGameData().GetMission(Singleton<Game>.Instance.GetGameData().GetCurrentStoryMission(false)).hubContentData;
		// Every button is hidden first, so locations missing from the hub data stay hidden.
		for (int i = 0; i < _mapButtons.Length; i++)
		{
			_mapButtons[i].transform.parent.gameObject.SetActive(value: false);
		}
		for (int j = 0; j < hubContentData.locationData.Length; j++)
		{
			// Hub locations with no matching map button are skipped.
			if (!MapButtonDict.ContainsKey(hubContentData.locationData[j].location.locationID))
			{
				continue;
			}
			// Early gating: at farthest mission 2 or less, the shop stays hidden until memories
			// unlock and residential is hidden once they do; the bar stays hidden before mission 1
			// unless it is unlocked.
			if (hubContentData.locationData[j].location.locationID == "SIDEQUEST_SHOP" && GameDataManager.GetFarthestMission() <= 2 && !GameDataManager.saveData.IsMemoriesLocationUnlocked())
			{
				MapButtonDict[hubContentData.locationData[j].location.locationID].transform.parent.gameObject.SetActive(value: false);
			}
			else if (hubContentData.locationData[j].location.locationID == "RESIDENTIAL" && GameDataManager.GetFarthestMission() <= 2 && GameDataManager.saveData.IsMemoriesLocationUnlocked())
			{
				MapButtonDict[hubContentData.locationData[j].location.locationID].transform.parent.gameObject.SetActive(value: false);
			}
			else if (hubContentData.locationData[j].location.locationID == "BAR" && GameDataManager.GetFarthestMission() < 1 && !GameDataManager.saveData.IsBarLocationUnlocked())
			{
				MapButtonDict[hubContentData.locationData[j].location.locationID].transform.parent.gameObject.SetActive(value: false);
			}
			else
			{
				// Otherwise visibility follows the hub location state, and the button is unlocked.
				MapButtonDict[hubContentData.locationData[j].location.locationID].transform.parent.gameObject.SetActive(hubContentData.locationData[j].state == HubContentLocationData.LocationState.Active);
				MapButtonDict[hubContentData.locationData[j].location.locationID].SetLocked(false);
			}
		}
		// Runs after the buttons are configured, so the base screen logic sees the final active
		// set.
		base.OnSetVisible(animate);
	}

	public override void OnSetInvisible(bool animate)
	{
		base.OnSetInvisible(animate: false);
	}

	private void OnButtonSubmit(GameObject button)
	{
		_firstNavElement = button;
	}

	public void ResetButtons()
	{
		UnloadButtons();
	}
}
