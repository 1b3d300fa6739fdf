/*
 * Base class for menu buttons that can be locked and can show a "new content" icon. SetLocked sets
 * three things together: the Button's interactable state, the parent MenuButtonHolder's
 * ShouldBeInteractable flag, and the lock image. On enable, _CheckNewContent runs at once, or
 * after the Game singleton finishes initializing. The base version only makes sure the icon exists
 * and hides it; subclasses extend it by calling CheckNewContent. CheckNewContent gathers the hub
 * actions for a location from the campaign's repeating content and the current mission's content.
 * It tints the button for objective markers and turns the icon on for new content, recursing into
 * nested locations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButtonLockable : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public Button _button;

    public Image _lockedStatusImage;

    public bool autoUnlock = false;

    public Sprite newContentStatusSprite;

    protected bool _locked;

    string newContentIconName = "New Content Icon";
    protected GameObject _newContentStatusObject;
    /// <summary>
    /// Filled through GetHubActorData, which returns null in this base class.
    /// </summary>
    protected List<HubActorData> _hubActorData; //contains relationship actor info for buttons that have actors with new content associated with them

    /// <summary>
    /// Pairs an actor with flags. hasGiftAvailable is read from GameDataManager at construction and
    /// again on UpdateGiftAvailable; hasNewContent is left for callers to set.
    /// </summary>
    public class HubActorData
    {
        public ActorData actor;
        public bool hasNewContent;
        public bool hasGiftAvailable;

        public HubActorData(ActorData newActor)
        {
            actor = newActor;
            UpdateGiftAvailable();
        }


        public void UpdateGiftAvailable()
        {
            hasGiftAvailable = GameDataManager.GetGiftAvailable(actor.ID);
        }

    }

    MenuButtonHolder _menuButtonHolder;

    #region Component Accessors

    /// <summary>
    /// Looks up the parent's MenuButtonHolder on every access and overwrites the field with the
    /// result.
    /// </summary>
    public MenuButtonHolder ButtonHolder
    {
        get
        {
            _menuButtonHolder = transform.parent.GetComponent<MenuButtonHolder>();
            return _menuButtonHolder;
        }
    }

    #endregion

    // Start is called before the first frame update
    public virtual void Start()
    {

        if (autoUnlock)
        {
            SetLocked(false);
        }
    }

    private void OnEnable()
    {
        if (!Singleton<Game>.Instance.Initialized)
        {
            Singleton<Game>.Instance.OnInitializationComplete += _CheckNewContent;
        }
        else
        {
            _CheckNewContent();
        }
    }

    public virtual void SetLocked(bool locked)
    {
        // The lock image object is always activated; whether it is visible is decided by its
        // enabled flag at the end.
        _lockedStatusImage.gameObject.SetActive(true);

        _locked = locked;

        _button.interactable = !_locked;

        if(ButtonHolder != null)
        {
            ButtonHolder.ShouldBeInteractable = !_locked;
        }

        _lockedStatusImage.enabled = _locked;
    }

    public bool GetLocked()
    {
        return _locked;
    }

    /// <summary>
    /// Creates a "New Content" status icon if one doesn't exist, and deactivate it
    /// </summary>
    protected virtual void _CheckNewContent()
    {
        // Reuses an icon already created or found on an earlier call.
        if (_newContentStatusObject == null)
            CreateNewContentStatusIcon();

        _newContentStatusObject.SetActive(false);
    }

    //should check all conversations and determine if a new conversation exists
    protected virtual void CheckNewContent(LocationData specificLocationData, bool calledRecursively = false)
    {
        // Returning here also leaves the button's current tint untouched.
        if (_locked) //No new content available on locked buttons
        {
            return;
        }

        GameData gd = Singleton<Game>.Instance.GetGameData();
        HubContentData subContent = gd.GetCurrentCampaign().hubContentRepeating;
        HubContentData missionSubContent = gd.GetMission(gd.GetCurrentStoryMission()).hubContentData;

        // An empty array stands in when a content set has no entry for this location, so a missing
        // key contributes no actions.
        HubAction[] hubActions = new HubAction[0];
        if (subContent.LocationDict.ContainsKey(specificLocationData.locationID))
        {
            hubActions = subContent.LocationDict[specificLocationData.locationID].locationActions;
        }

        HubAction[] missionHubActions = new HubAction[0];
        if (missionSubContent.LocationDict.ContainsKey(specificLocationData.locationID))
        {
            missionHubActions = missionSubContent.LocationDict[specificLocationData.locationID].locationActions;
        }

        List<HubAction> totalHubActions = new List<HubAction>();
        // Mission actions are added first, so both loops below check them before the repeating
        // actions.
        totalHubActions.AddRange(missionHubActions);
        totalHubActions.AddRange(hubActions);
        ColorBlock cb = _button.colors;
        // Only the top-level call resets the tint to white. A nested call for a sub-location keeps
        // the outer tint, though it may still apply the objective-marker color.
        if (!calledRecursively)
        {
            cb.normalColor = Color.white;
            _button.colors = cb;
        }

        // With no actions, the actor data is cleared and the new-content icon is left as it was.
        if (totalHubActions.Count == 0)
        {
            if (_hubActorData != null)
                _hubActorData.Clear();

            return;
        }

        // A nested call appends that location's actors to a non-empty list; otherwise the list is
        // replaced. So the outer location's actors come first.
        if (calledRecursively && _hubActorData != null && _hubActorData.Count > 0)
        {
            _hubActorData.AddRange(GetHubActorData(totalHubActions));
        }
        else
        {
            _hubActorData = GetHubActorData(totalHubActions);
        }
        // check objective markers first,
        //so buttons that have objective markers but no new content will still be highlighted
        for (int i = 0; i < totalHubActions.Count; i++)
        {
            // The first action with a marker applies ColorObjectiveMarker, and the search stops
            // there.
            if (DoesActionHaveObjectiveMarker(totalHubActions[i]))
            {
                cb = _button.colors;
                cb.normalColor = MainMenu.Instance().ColorObjectiveMarker;
                _button.colors = cb;
                break;
            }
        }
        // then highlight all new content buttons
        for (int i = 0; i < totalHubActions.Count; i++)
        {
            // This check can itself recurse through CheckNewContent for location actions, and that
            // nested call may turn the icon on.
            if (DoesActionHaveNewContent(totalHubActions[i]))
            {
                _newContentStatusObject.SetActive(true);
                break;
            }
        }
    }

    protected virtual List<HubActorData> GetHubActorData(List<HubAction> hubActions)
    {
        return null;
    }

    /// <summary>
    /// A marker shows only for enabled actions flagged showObjectiveMarker. With
    /// showObjectiveMarkerOnce set, it shows only while the hub variable named by the action ID is
    /// still 0.
    /// </summary>
    protected bool DoesActionHaveObjectiveMarker(HubAction actionRef)
    {
        if (actionRef.showObjectiveMarker && actionRef.GetActionState() == HubAction.ActionState.Enabled)
        {
            if (actionRef.showObjectiveMarkerOnce)
            {
                if (GameDataManager.GetHubVariable(actionRef.ID) == 0)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks run in order, and the first decisive one returns. A hidden icon always gives false.
    /// </summary>
    protected bool DoesActionHaveNewContent(HubAction actionRef)
    {
        if (actionRef.hideContentIcon)
            return false;

        if (actionRef.actionType == HubAction.ActionType.ContinueMission || actionRef.actionType == HubAction.ActionType.ContinueMissionFromMenu)
        {
            GameData gd = Singleton<Game>.Instance.GetGameData();
            if (gd.GetStoryStatus() != StoryStatus.MissionInProgress)
            {
                return false;
            }
            return !gd.HasStartedCurrentMission();
        }

        if (actionRef.confessionalUnlockFlag)
        {
            // When this condition is not met, evaluation falls through to the checks below.
            if (GameDataManager.saveData.GetConfessionalPasswordKnown() && !GameDataManager.saveData.IsMemoriesLocationUnlocked())
            {
                return true;
            }
        }

        if (actionRef.ID == "main.top_performer_kiosk")
        {
            if (GameDataManager.GetHubVariable("VAR_HAS_TOP_PERFORMER_TICKETS") > 0)
            {
                return true;
            }
        }

        for (int cnd = 0; cnd < actionRef.conditions.Length; cnd++)
        {
            for (int cndXCnd = 0; cndXCnd < actionRef.conditions[cnd].conditions.Length; cndXCnd++)
            {
                // The first such lore-money condition ends the check either way, deciding by
                // whether the campaign has new memories.
                if (actionRef.conditions[cnd].conditions[cndXCnd].variableID == "VAR_HAS_ENOUGH_LORE_MONEY" && actionRef.conditions[cnd].conditions[cndXCnd].value == 1)
                {
                    if(Singleton<Game>.Instance.GetGameData().GetCurrentCampaign().AreNewMemoriesAvailable())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        if (actionRef.GetActionState() == HubAction.ActionState.Enabled)
        {
            if(actionRef.actionType != HubAction.ActionType.Location) //Don't mark locations for new content, that's handled by each action individually
            {
                // An enabled non-location action counts as new while its hub variable is still 0.
                if (GameDataManager.GetHubVariable(actionRef.ID) == 0)
                {
                    return true;
                }
            }
        }

        if (actionRef.GetActionState() == HubAction.ActionState.Enabled)
        {
            if (actionRef.alwaysShowContentIcon)
            {
                return true;
            }
        }

        if (actionRef.GetActionState() == HubAction.ActionState.Enabled)
        {
            if (actionRef.actionType == HubAction.ActionType.Location)
            {
                // The nested check may recolor the button and append that location's actors to
                // _hubActorData. Its result is read back from the icon's active state.
                CheckNewContent(actionRef.locationData, true);
                if (_newContentStatusObject.activeSelf)
                {
                    return true;
                }

                return false;
            }
        }


        return false;
    }

    void CreateNewContentStatusIcon()
    {
        // An icon with this name under the lock image's parent is reused, so no duplicate is
        // created.
        Transform newContentIconT = _lockedStatusImage.transform.parent.Find(newContentIconName);
        if(newContentIconT != null)
        {
            _newContentStatusObject = newContentIconT.gameObject;
            return;
        }

        // A new icon copies the lock image's parent, position, scale and size.
        _newContentStatusObject = new GameObject(newContentIconName);
        _newContentStatusObject.transform.SetParent(_lockedStatusImage.transform.parent);
        _newContentStatusObject.transform.position = _lockedStatusImage.transform.position;
        _newContentStatusObject.transform.localScale = _lockedStatusImage.transform.localScale;
        Image img = _newContentStatusObject.AddComponent<Image>();
        img.sprite = newContentStatusSprite;
        img.preserveAspect = true;
        RectTransform rt = _lockedStatusImage.GetComponent<RectTransform>();
        RectTransform newRt = _newContentStatusObject.GetComponent<RectTransform>();
        newRt.sizeDelta = rt.sizeDelta;
    }

    #region MouseEvents

    public virtual void OnPointerEnter(PointerEventData pointerEventData)
    {
        
    }

    public virtual void OnPointerExit(PointerEventData pointerEventData)
    {
        
    }

    #endregion

}
