/*
 * Sets up a hub menu button from a HubAction. It picks the localized label and an optional actor
 * thumbnail by action type, locks or hides the button by action state, and binds the action to the
 * click. Update keeps the button interactable only while the main menu is in its Location state
 * and the holder allows it. _CheckNewContent resets the normal colour, then may tint it for an
 * objective marker and show the new-content icon. RefreshState reruns the lock and that check
 * without binding the click again.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MenuButtonHubAction : MenuButtonLockable
{
    public TorvaBexLocalizedText localizedText;
    public TextMeshProUGUI _text;
    public Image _thumbnail;
    private HubAction internalHubActionRef;
    public GameObject giftDisplayHolder;

    private void Update()
    {
        // This is recomputed every frame, so it overrides any interactable value set elsewhere on
        // this Button.
        _button.interactable = MainMenu.Instance().GetCurrentState() == MainMenu.State.Location && ButtonHolder.ShouldBeInteractable;
    }

    private void UpdateThumbnail(ActorData actor)
    {
        _thumbnail.sprite = actor.portrait;
        _thumbnail.rectTransform.pivot = actor.buttonPortraitPivot;
        // The sign of buttonPortraitScale chooses mirroring and its magnitude the size: -1.5 gives
        // (-1.5, 1.5, 1.5), and 1.5 gives (1.5, 1.5, 1.5).
        Vector3 scale = Vector3.one * Mathf.Abs(actor.buttonPortraitScale);
        if (actor.buttonPortraitScale <= 0)
            scale.x *= -1;
        _thumbnail.rectTransform.localScale = scale;


        if(actor != null && giftDisplayHolder != null)
        {
            // A fresh HubActorData is built from the actor here only to read hasGiftAvailable,
            // which decides whether the gift marker shows.
            MenuButtonLockable.HubActorData doubleData = new MenuButtonLockable.HubActorData(actor);
            giftDisplayHolder.SetActive(doubleData.hasGiftAvailable);
        }
    }

    public void SetAction(HubAction hubAction)
    {
        internalHubActionRef = hubAction;

        // The gift marker starts hidden; only a conversation with a display actor can turn it on,
        // through UpdateThumbnail.
        if (giftDisplayHolder != null)
            giftDisplayHolder.SetActive(false);
                
        // The delegate is fetched once and captured by the click listener below, so that listener
        // always invokes this same delegate.
        Action action = hubAction.GetAction();
        switch (hubAction.actionType)
        {
            case HubAction.ActionType.Conversation:
                if (hubAction.conversationDisplayActor != null)
                {
                    _thumbnail.enabled = true;
                    UpdateThumbnail(hubAction.conversationDisplayActor);
                }
                else
                {
                    _thumbnail.enabled = false;
                }

                // A non-empty custom text key takes priority over the actor's talkToKey; with
                // neither, the label keeps whatever key it already had.
                if(hubAction.customActionText.Length > 0)
                {
                    localizedText.SetKey(hubAction.customActionText);
                }
                else if (hubAction.conversationDisplayActor != null)
                {
                    localizedText.SetKey(hubAction.conversationDisplayActor.talkToKey);
                }
                
                break;

            case HubAction.ActionType.Location:
                localizedText.SetKey(hubAction.locationData.goToLocationKey);
                break;

            case HubAction.ActionType.Item:
                // The item name fills the [{0}] placeholder of the localized string.
                localizedText.SetKey("Interface/HUBACTION_COLLECTITEM", new TorvaBexReplacementPair("[{0}]", hubAction.itemData.itemName));
                break;

            case HubAction.ActionType.JobArchive:
                localizedText.SetKey("Interface/HUBACTION_JOBARCHIVE");
                break;

            case HubAction.ActionType.ShopWeapons:
                localizedText.SetKey("Interface/HUBACTION_WEAPONSHOP");
                break;

            case HubAction.ActionType.ShopSidequests:
                localizedText.SetKey("Interface/HUBACTION_SHOPSIDEQUEST");
                break;

            case HubAction.ActionType.GlobalNeonScores:
                localizedText.SetKey("Interface/HUBACTION_NEONRANKING");
                break;

            case HubAction.ActionType.SidequestArchive:
                localizedText.SetKey("Interface/HUBACTION_SIDEQUESTARCHIVE");
                break;

            case HubAction.ActionType.ContinueMission:
            case HubAction.ActionType.ContinueMissionFromMenu:
                {
                    _thumbnail.sprite = null;
                    _thumbnail.enabled = false;
                    // The label switches between continue and start depending on whether the
                    // current mission has been started.
                    bool hasStartedMission = Singleton<Game>.Instance.GetGameData().HasStartedCurrentMission();
                    localizedText.SetKey(hasStartedMission ? "Interface/HUBACTION_CONTINUEMISSION" : "Interface/HUBACTION_STARTMISSION");
                }
                break;
            
            case HubAction.ActionType.ShowRelationshipStatus:
                localizedText.SetKey("Interface/HUBACTION_WHITESJOURNAL");
                break; 
            // None and any unlisted type leave the label and thumbnail untouched.
            case HubAction.ActionType.None:
            default:
                break;

        }

        // Any state other than Enabled locks the button, and Disabled also hides the whole holder,
        // so a state that is neither shows a locked button.
        SetLocked(!(hubAction.GetActionState() == HubAction.ActionState.Enabled));
        transform.parent.gameObject.SetActive(hubAction.GetActionState() != HubAction.ActionState.Disabled);

        _button.onClick.AddListener(() => action());
        _CheckNewContent();
    }

    public void RefreshState()
    {
        // Passes the current lock flag back through SetLocked, then checks the new-content
        // highlight again.
        SetLocked(_locked);
        _CheckNewContent();
    }

    // Because we're bypassing the locked object settings while using HubActions, we need to override this function
    // to ensure we're able to properly highlight the button when new content is ready.
    protected override void _CheckNewContent()
    {
        // Resetting to white first keeps an objective tint from an earlier check from lingering
        // once the marker is gone.
        ColorBlock cb = _button.colors;
        cb.normalColor = Color.white;
        _button.colors = cb;

        // The base check runs before the early returns below, so it applies even with no action
        // set or while locked.
        base._CheckNewContent();

        if (internalHubActionRef == null)
        {
            return;
        }

        // Don't show new content if we're locked
        if (_locked)
        {
            // Locked buttons keep the plain white colour and get no icon from this override.
            return;
        }

        if (DoesActionHaveObjectiveMarker(internalHubActionRef))
        {
            // The objective tint is applied before the icon checks, so it shows even when the icon
            // is hidden or its sprite is missing.
            cb = _button.colors;
            cb.normalColor = MainMenu.Instance().ColorObjectiveMarker;
            _button.colors = cb;
        }

        // If we don't have the proper content status sprite, then we're not going to bother with attempting to highlight a new content
        // status sprite.
        if (newContentStatusSprite == null)
        {
            return;
        }

        // hideContentIcon is tested before alwaysShowContentIcon, so hiding wins when both are
        // set.
        if (internalHubActionRef.hideContentIcon)
        {
            return;
        }

        if (internalHubActionRef.alwaysShowContentIcon)
        {
            _newContentStatusObject.SetActive(true);
            return;
        }

        // This override only ever turns the icon on, and only when the action reports new content.
        if (DoesActionHaveNewContent(internalHubActionRef))
        {            
            _newContentStatusObject.SetActive(true);
        }       
    }
}
