/*
 * Shows one hub location: its action buttons, background, name, music, ambience and trophy
 * display. SetLocation clears old buttons and builds new ones from the campaign's repeating
 * actions and the current story mission's actions for that location, skipping any ID blocked by a
 * BlockAction. It then applies the look and restores scroll navigation. _setup keeps content from
 * being built twice until ResetButtons clears it. Conversation start and end hide and rebuild the
 * content and switch the background state, and Fade drives a separate full-screen fader on
 * unscaled time.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.UI;
using TMPro;

public class MenuScreenLocation : MenuScreen
{
    /// <summary>
    /// Buttons this screen created; ResetButtons destroys them all.
    /// </summary>
    private List<MenuButtonHolder> _menuButtons = new List<MenuButtonHolder>();
    /// <summary>
    /// Remembered so RefreshLocation and the conversation handlers can rebuild the same location.
    /// </summary>
    private LocationData _currentLocation;

    public TextMeshProUGUI _textLocation;
    public TorvaBexLocalizedText localizedTextLocation;

    public Image _imageBackground;

    public LocationBGManager _bgManager;

    public MenuButtonHolder _menuButtonActionTemplateBig;
    public MenuButtonHolder _menuButtonActionTemplateSmall;

    public CanvasGroup _conversationOverlay;

    public CanvasGroup _contentGroup;

    public LocationData _locationDataOffice;
    public LocationData _locationDataLobby;

    public CanvasGroup _fader;
    private const float FADE_TIME = 0.2f;
    /// <summary>
    /// Running fade, kept so StopFade can cancel it before a new one starts.
    /// </summary>
    private Coroutine _fadeCoroutine;

    public MenuScreenLocationTrophyDisplay _trophyDisplay;

    [SerializeField]
    private Scrollbar _scrollbar;

    void Start()
    {
        _fader.alpha = 0f;

        _conversationOverlay.alpha = 0f;
        _conversationOverlay.blocksRaycasts = false;

        _menuButtonActionTemplateBig.gameObject.SetActive(false);
        _menuButtonActionTemplateSmall.gameObject.SetActive(false);

        _trophyDisplay.bgManager = _bgManager;
    }

    public MenuButtonHolder CreateActionButton(HubAction hubAction)
    {
        MenuButtonHolder buttonTemplate = _menuButtonActionTemplateSmall;

        // Conversation and continue-mission actions get the big template and all others the small
        // one; both are placed under the big template's parent.
        if (hubAction.actionType == HubAction.ActionType.Conversation || hubAction.actionType == HubAction.ActionType.ContinueMission || hubAction.actionType == HubAction.ActionType.ContinueMissionFromMenu)
        {
            buttonTemplate = _menuButtonActionTemplateBig;
        }

        MenuButtonHolder menuButtonHolder = Utils.InstantiateUI(buttonTemplate.gameObject, "Menu Action Button", _menuButtonActionTemplateBig.transform.parent).GetComponent<MenuButtonHolder>();
        menuButtonHolder.gameObject.SetActive(true);

        // The clone's first child must hold the MenuButtonHubAction that receives the action.
        menuButtonHolder.transform.GetChild(0).GetComponent<MenuButtonHubAction>().SetAction(hubAction);

        _menuButtons.Add(menuButtonHolder);
        // Tracked in both lists: _menuButtons for cleanup, and buttonsToLoad for LoadButtons in
        // AddContent.
        buttonsToLoad.Add(menuButtonHolder);

        return menuButtonHolder;
    }

    public void AddContent(HubAction[] repeatingActions, HubAction[] currentActions)
    {
        // A BlockAction in the current list suppresses every action sharing its ID in either list,
        // itself included. If the current list holds BlockAction "A" and the repeating list an
        // action "A", neither gets a button. Repeating buttons are created before current ones.
        List<string> list = new List<string>();
        for (int i = 0; i < currentActions.Length; i++)
        {
            if (currentActions[i].actionType == HubAction.ActionType.BlockAction)
            {
                list.Add(currentActions[i].ID);
            }
        }

        for (int j = 0; j < repeatingActions.Length; j++)
        {
            if (list.Contains(repeatingActions[j].ID))
            {
                Debug.Log("Blocked content found: " + repeatingActions[j].ID);
            }
            else
            {
                CreateActionButton(repeatingActions[j]);
            }
        }

        for (int k = 0; k < currentActions.Length; k++)
        {
            if (list.Contains(currentActions[k].ID))
            {
                Debug.Log("Blocked content found: " + currentActions[k].ID);
            }
            else
            {
                CreateActionButton(currentActions[k]);
            }
        }

        LoadButtons();
    }

    public void SetLocationContent(LocationData data, bool interactable)
    {
        GameData gameData = Singleton<Game>.Instance.GetGameData();

        // A non-interactable call only hides the content; existing buttons remain.
        _contentGroup.alpha = (interactable ? 1f : 0f);
        _contentGroup.interactable = interactable;
        _conversationOverlay.blocksRaycasts = false;
        _conversationOverlay.alpha = 0f;

        if (interactable)
        {
            // Content is built once; callers run ResetButtons first to force a rebuild.
            if (_setup)
            {
                return;
            }

            HubContentData hubContentData = gameData.GetMission(gameData.GetCurrentStoryMission(false)).hubContentData;
            HubContentData hubContentRepeating = gameData.GetCurrentCampaign().hubContentRepeating;

            // A location missing from either dictionary contributes no actions.
            HubAction[] locationActions_Repeating = new HubAction[0];
            if (hubContentRepeating.LocationDict.ContainsKey(data.locationID))
            {
                locationActions_Repeating = hubContentRepeating.LocationDict[data.locationID].locationActions;
            }
            
            HubAction[] locationActions_Current = new HubAction[0];
            if (hubContentData.LocationDict.ContainsKey(data.locationID))
            {
                locationActions_Current = hubContentData.LocationDict[data.locationID].locationActions;
            }

            AddContent(locationActions_Repeating, locationActions_Current);

            // The first created button becomes the default navigation target, unless
            // InitScrollNavigation later replaces it.
            if (_menuButtons.Count > 0)
            {
                _firstNavElement = _menuButtons[0].gameObject;
            }

            _setup = true;
        }
    }

    private void SetLocationAesthetics(LocationData data, float musicDelay = 0f, bool playMusic = true)
    {
        _bgManager.SetLocation(data);

		if (MainMenu.Instance().GetIsPlayingDialogue())
		{
			_bgManager.SetState(LocationBGManager.State.Dialogue);
		}
		else
		{
			_bgManager.SetState(LocationBGManager.State.Location);
		}


        _imageBackground.sprite = data.background;

        localizedTextLocation.SetKey(data.locationName);

        if (playMusic)
        {
            // Music restarts only when the location names a track that is not already playing, so
            // moving between locations with the same track keeps it going.
            if (data.musicID != "")
            {
                if ((AudioController.GetCurrentMusic() != null && AudioController.GetCurrentMusic().audioID != data.musicID) || AudioController.GetCurrentMusic() == null)
                {
                    Singleton<Audio>.Instance.PlayMusic(data.musicID, 1f, musicDelay, Audio.AudioMusicPlaybackMode.PlayFromStart);
                }
            }

            // Checked after the play call, so noMusic stops music even when musicID is set.
            if (data.noMusic)
            {
                Singleton<Audio>.Instance.StopMusic(0.5f);
            }
        }

        if (RM.audioManager != null)
        {
            RM.audioManager.SetAudioRegions(false);
        }

        // Ambience is handled whether or not playMusic is set: a new ID plays after musicDelay,
        // the same ID keeps playing, and an empty ID stops the current ambience.
        if (data.ambienceID != "")
        {
            if (AudioController.GetCurrentAmbienceSound() != null)
            {
                if (AudioController.GetCurrentAmbienceSound().audioID != data.ambienceID)
                {
                    AudioController.PlayAmbienceSound(data.ambienceID, 1f, musicDelay, 0.0f);
                }
            }
            else
            {
                AudioController.PlayAmbienceSound(data.ambienceID, 1f, musicDelay, 0.0f);
            }
        }
        else
        {
            AudioController.StopAmbienceSound(1f);
        }

        // Trophies show only in the location stored as locationWhitesRoom.
        _trophyDisplay.SetTrophyDisplayVisible(data == _trophyDisplay.locationWhitesRoom);
    }

    public void ResetButtons()
    {
        // Clears the pending load list too, so destroyed buttons are not loaded later; resetting
        // _setup lets SetLocationContent build again.
        buttonsToLoad.Clear();
        for (int i = 0; i < _menuButtons.Count; i++)
        {
            Destroy(_menuButtons[i].gameObject);
        }

        _menuButtons = new List<MenuButtonHolder>();
        _setup = false;
    }

    public void RefreshButtonStates()
    {
        for (int i = 0; i < _menuButtons.Count; i++)
        {
            MenuButtonHubAction componentInChildren = _menuButtons[i].GetComponentInChildren<MenuButtonHubAction>();

            if (componentInChildren != null)
            {
                componentInChildren.RefreshState();
            }
        }
    }

    public void SetLocation(LocationData data, bool interactable, float musicDelay = 0f, bool playMusic = true)
    {
        _currentLocation = data;
        // Order matters: ResetButtons clears _setup so content is rebuilt, and
        // InitScrollNavigation runs last so a remembered scroll selection overrides the first
        // button.
        ResetButtons();

        SetLocationContent(data, interactable);

        SetLocationAesthetics(data, musicDelay, playMusic);

        InitScrollNavigation();
    }

    public void RefreshLocation(bool interactable = true)
    {
        if (_currentLocation != null)
        {
            // Reapplies with musicDelay 0 and music on; does nothing before any SetLocation.
            SetLocation(_currentLocation, interactable);
        }
    }

    public override void OnSetVisible(bool animate)
    {
        base.OnSetVisible(animate);

        if (RM.drifter)
        {
            RM.drifter.SetWaitForJumpRelease(true);
        }
    }

    public override void OnSetInvisible(bool animate)
    {
        // Always passes false, so hiding is never animated.
        base.OnSetInvisible(false);
    }

    private void StartConversation(string id, System.Action onCompleteCallback)
    {
        MainMenu.Instance().PlayDialogue(id, onCompleteCallback);
    }

    public void OnConversationStart()
    {
        _conversationOverlay.alpha = 0f;
        // The overlay stays transparent but now catches input, and the content is hidden without
        // destroying its buttons.
        _conversationOverlay.blocksRaycasts = true;

        SetLocationContent(_currentLocation, false);

        _bgManager.SetState(LocationBGManager.State.Dialogue);
        _bgManager.AnimateDialogueIn();

        _fader.alpha = 0f;
    }

    public void OnConversationEnd()
    {
        _bgManager.AnimateDialogueOut();

        _conversationOverlay.alpha = 0f;
        _conversationOverlay.blocksRaycasts = false;

        // Buttons are rebuilt from scratch after a conversation. The state is set to Location last
        // because SetLocationAesthetics picks Dialogue while MainMenu still reports dialogue
        // playing.
        ResetButtons();

        SetLocationContent(_currentLocation, true);
        SetLocationAesthetics(_currentLocation, 0f, true);

        _bgManager.SetState(LocationBGManager.State.Location);
    }

    public void Fade(bool isFadeIn)
    {
        StopFade();
        // A coroutine cannot start on an inactive object, so the end alpha is set at once: 0 for a
        // fade in, 1 for a fade out.
        if (base.gameObject.activeInHierarchy)
        {
            _fadeCoroutine = StartCoroutine(FadeRoutine(isFadeIn));
        }
        else if (isFadeIn)
        {
            _fader.alpha = 0f;
        }
        else
        {
            _fader.alpha = 1f;
        }
    }

    private IEnumerator FadeRoutine(bool isFadeIn)
	{
		// A fade in goes from opaque (1) to clear (0) and a fade out the reverse, over 0.2 s of
		// unscaled time so it runs while the game is paused.
		float endValue = 1f;

        if (isFadeIn)
		{
			endValue = 0f;
		}

        float startAlpha = 1f - endValue;
        _fader.alpha = startAlpha;
        for (float timer = 0f; timer <= FADE_TIME; timer += 1f * Time.unscaledDeltaTime)
        {
            _fader.alpha = TorvaBexEasing.EaseOutSine(startAlpha, endValue, timer / FADE_TIME);
            yield return null;
        }
        // The loop can end just before full progress, so the end value is set exactly.
        _fader.alpha = endValue;
    }

    public void StopFade()
    {
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }
        // Clears the fader even when no fade was running.
        _fader.alpha = 0.0f;
    }

    private void OnPressBuyWeapons()
    {
        MainMenu.Instance().SetState(MainMenu.State.Store, true, true, false, false);
    }

    private void InitScrollNavigation()
    {
        UIScrollbarOnSelectScroller item = null;
        // The scrollbar and its scroller are optional; when the scroller remembers a selection,
        // navigation resumes there.
        if (_scrollbar != null)
        {
            item = _scrollbar.GetComponent<UIScrollbarOnSelectScroller>();
            if (item != null)
            {
                item.Init();
            }
        }

        if (item != null && item.LastSelectedItem != null)
        {
            _firstNavElement = item.LastSelectedItem.gameObject;
        }
    }
}
