/*
 * Describes one configurable hub interaction and turns it into behaviour. GetAction returns a
 * delegate, chosen by actionType, that drives MainMenu, Game or GameDataManager when it is
 * invoked. GetActionState picks Hidden, Disabled or Enabled from the condition sets plus a usage
 * counter, and OnActionComplete moves that counter. The counter is the hub variable named by ID:
 * OnActionComplete writes it, while GetConversationID and GetActionState read it, so both a
 * conversation's text and an item's availability depend on how often the action has completed. The
 * completion callback is read from its field when the delegate runs, so SetOnCompleteCallback only
 * has to be called before invocation, not before GetAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HubAction
{
    /// <summary>
    /// Values are spaced by ten, and Unity stores enum fields by their integer value, so changing a
    /// number changes what already-configured actions do. None and BlockAction have no case in
    /// GetAction and get its default delegate, which only records completion.
    /// </summary>
    public enum ActionType {
        None = 0,
        Conversation = 10,
        Location = 20,
        Item = 30,
        BlockAction = 40,
        JobArchive = 50,
        ShopWeapons = 60,
        Money = 70,
        // specific actions
        ShopSidequests = 80,
        ContinueMission = 90,
        SidequestArchive = 100,
        InfoPopup = 110,
        SetOverrideObjective = 120,
        ClearOverrideObjective = 130,
        SetHubVariable = 140,
        ReturnToHUB = 150,
        ShowCountdown = 160,
        GlobalNeonScores = 170,
        ContinueMissionFromMenu = 180,
        ShowTitleCard = 190,
        ShowRelationshipStatus = 200,
        PlayMemorySidequest = 210,
    }

    /// <summary>
    /// GetActionState resolves conflicts in the order Hidden, then Disabled, then Enabled: a
    /// passing Hidden group stops the other groups from being checked at all.
    /// </summary>
    public enum ActionState
    {
        Hidden = 0,
        Disabled = 10,
        Enabled = 20,
    }

    [Tooltip("Every HubAction must have a unique ID")]
    public string ID;

    [Tooltip("This is the state of the Action if there are no goal states that match the current variables")]
    public ActionState defaultState = ActionState.Enabled;

    public bool hideContentIcon;
    public bool alwaysShowContentIcon;
    public bool showObjectiveMarker;
    public bool showObjectiveMarkerOnce;
    public bool confessionalUnlockFlag;
    public ActionType actionType = ActionType.None;

    [Tooltip("Conditions can change the state of the Action based on variables. Multiple conditions that share the same goal state must all be true. If more than one state is true, the game prioritizes Enabled, then Disabled, then Hidden")]
    public HubActionConditions[] conditions;

    [Tooltip("If this is a conversation, show this character's name & portrait on the button")]
    public ActorData conversationDisplayActor;
    [Tooltip("Custom display text for the conversation button, if specified.")]
    public string customActionText;
    [Tooltip("This is the path within the Ink file")]
    public string conversationID;

    [Tooltip("This int defines how many time the conversation repeats itself before it attempts to use the Alt conversation. Negative value means it repeats indefinitely")]
    public int conversationRepetitions = -1;

    [Tooltip("This conversation happens after the repetitions have run out. If the conversation ID is empty, the conversation becomes disabled")]
    public string conversationAfterRepetitionID;

    public LocationData locationData;

    public ItemData itemData;
    public PlayerCardData itemCardData;

    [Tooltip("This is for buying weapons. This is actually not used currently.")]
    public int moneyDelta;
    [Tooltip("This is for the main currency which allows players to buy sidequests")]
    public int moneySidequestDelta;
    [Tooltip("This is for the lore currency which allows the players to unlock more lore")]
    public int moneyLoreDelta;

    [Tooltip("The override objective string to display in the UI.")]
    public string overrideObjective = "";

    /// <summary>
    /// Used only by the SetHubVariable type, which assigns hubVariableValue to the variable named
    /// by hubVar.
    /// </summary>
    public string hubVar;
    public int hubVariableValue;
    [TextArea] public string popupMessage;
    /// <summary>
    /// Level ID passed to MainMenu.SelectLevel by the PlayMemorySidequest type.
    /// </summary>
    public string playLevelID = "";

    // this is an internal callback for the action to work
    private Action onCompleteCallback;

    /// <summary>
    /// Stores one callback per instance and overwrites any earlier one. Every delegate from
    /// GetAction reads this field when it runs. Some types call it only if it is non-null, while
    /// Item, InfoPopup, ShowCountdown and ShowTitleCard hand it unchecked to the screen they open.
    /// Location, JobArchive, SidequestArchive, both shop types, GlobalNeonScores, both continue
    /// types, ShowRelationshipStatus and the default never use it.
    /// </summary>
    public void SetOnCompleteCallback(Action callback)
    {
        onCompleteCallback = callback;
    }

    /// <summary>
    /// Builds the delegate without running it; nothing happens until the caller invokes the result.
    /// Each lambda captures this instance, so fields such as the conversation ID, the deltas and
    /// the callback are read at invocation time rather than when GetAction is called.
    /// </summary>
    public Action GetAction()
    {
        // default action
        Action returnAction = () => {OnActionComplete();};

        switch (actionType)
        {
            case ActionType.Conversation:
                // The conversation ID is resolved when the delegate runs, so it reflects the
                // counter at that moment. The counter is updated in the dialogue-end callback
                // before the completion callback runs, so a callback that re-reads the state sees
                // the new count. Without a callback, MainMenu.OnDialogueEnd is called instead.
                returnAction = () => {
                    if(onCompleteCallback != null) {
                        MainMenu.Instance().PlayDialogue(GetConversationID(), () => {OnActionComplete(); onCompleteCallback();});
                    } else {
                        MainMenu.Instance().PlayDialogue(GetConversationID(), () => {OnActionComplete(); MainMenu.Instance().OnDialogueEnd();});
                    }
                };
                break;
            case ActionType.Location:
                // Completion is recorded right after EnterLocation returns, not when the player
                // leaves the location.
                returnAction = () => {
                    MainMenu.Instance().EnterLocation(locationData, true, true);
                    OnActionComplete();
                };
                break;
            case ActionType.Item:
                // itemData takes precedence over itemCardData; if both are null, only the counter
                // moves. That increment is what GetActionState later uses to disable an Item
                // action after its first completion.
                returnAction = () => {
                    if(itemData != null) {
                        MainMenu.Instance().SetItemShowcaseData(itemData, onCompleteCallback, true);
                    } else if(itemCardData != null) {
                        MainMenu.Instance().SetItemShowcaseCard(itemCardData, onCompleteCallback);
                    }
                    OnActionComplete();
                };
                break;
            case ActionType.JobArchive:
                returnAction = () => {
                    // Opens campaign selection on a fixed campaign key; SidequestArchive below
                    // does the same with a different key.
                    MainMenu.Instance().SelectCampaign("C_MAINQUEST", true);
                    OnActionComplete();
                };
                break;
            case ActionType.SidequestArchive:
                returnAction = () => {
                    MainMenu.Instance().SelectCampaign("C_SIDEQUESTS", true);
                    OnActionComplete();
                };
                break;
            case ActionType.ShopWeapons:
                returnAction = () => {
                    MainMenu.Instance().SetState(MainMenu.State.Store);
                    OnActionComplete();
                };
                break;
            case ActionType.Money:
                // Each currency delta is applied only when it is non-zero, and it is passed as-is,
                // so a negative value subtracts. The counter is updated before the callback runs.
                returnAction = () => {
                    if(moneyDelta != 0) GameDataManager.saveData.ModifyMoney(moneyDelta);
                    if(moneyLoreDelta != 0) GameDataManager.saveData.ModifyMoneyLore(moneyLoreDelta);
                    if(moneySidequestDelta != 0) GameDataManager.saveData.ModifyMoneySidequest(moneySidequestDelta);
                    OnActionComplete();
                    if(onCompleteCallback != null) onCompleteCallback();
                };
                break;
            // Like ClearOverrideObjective, SetHubVariable and ReturnToHUB, this type never calls
            // OnActionComplete, so running it leaves its ID counter unchanged.
            case ActionType.SetOverrideObjective:
                returnAction = () => {
                    MainMenu.Instance()._resourcesDisplay.SetOverrideObjective(overrideObjective);
                    if(onCompleteCallback != null) onCompleteCallback();
                };
                break;
            case ActionType.ClearOverrideObjective:
                returnAction = () => {
                    MainMenu.Instance()._resourcesDisplay.ClearOverrideObjective();
                    if(onCompleteCallback != null) onCompleteCallback();
                };
                break;
            case ActionType.ShopSidequests:
                returnAction = () => {
                    MainMenu.Instance().SetState(MainMenu.State.StoreSidequest);
                    OnActionComplete();
                };
                break;
            case ActionType.GlobalNeonScores:
                returnAction = () => {
                    MainMenu.Instance().SetState(MainMenu.State.GlobalNeonScore);
                    OnActionComplete();
                };
                break;
            case ActionType.ContinueMission:
                // Unlike ContinueMissionFromMenu, this first ends the current dialogue, then
                // clears the location before resuming the level.
                returnAction = () => {
                    MainMenu.Instance().OnDialogueEnd();
                    MainMenu.Instance().ClearLocation();
                    Game.Instance.PlayCurrentLevelFromContinue();
                    OnActionComplete();
                };
                break;
            case ActionType.ContinueMissionFromMenu:
                returnAction = () => {
                    MainMenu.Instance().ClearLocation();
                    Game.Instance.PlayCurrentLevelFromContinue();
                    OnActionComplete();
                };
                break;
            case ActionType.InfoPopup:
                returnAction = () => {
                    MainMenu.Instance()._popup.SetPopup(popupMessage, onCompleteCallback, null);
                    OnActionComplete();
                };
                break;
            case ActionType.ShowCountdown:
                // The location background is switched off before the menu state changes, and the
                // callback is handed to the time-passage screen instead of being called here.
                // ShowTitleCard follows the same pattern with the title-card screen.
                returnAction = () => {
                    MainMenu.Instance()._screenLocation._bgManager.SetBGActive(false);
                    MainMenu.Instance().SetState(MainMenu.State.TimePassage);
                    MainMenu.Instance()._screenTimePassage.SetOnCompleteAction(onCompleteCallback);
                    OnActionComplete();
                };
                break;
            case ActionType.ShowTitleCard:
                returnAction = () => {
                    MainMenu.Instance()._screenLocation._bgManager.SetBGActive(false);
                    MainMenu.Instance().SetState(MainMenu.State.TitleCard);
                    MainMenu.Instance()._screenTitleCard.SetOnCompleteAction(onCompleteCallback);
                    OnActionComplete();
                };
                break;
            case ActionType.SetHubVariable:
                returnAction = () => {
                    GameDataManager.SetHubVariable(hubVar, hubVariableValue);
                    if(onCompleteCallback != null) onCompleteCallback();
                };
                break;
            case ActionType.ReturnToHUB:
                returnAction = () => {
                    MainMenu.Instance().GoToMap();
                    if(onCompleteCallback != null) onCompleteCallback();
                };
                break;
            case ActionType.ShowRelationshipStatus:
                returnAction = () => {
                    MainMenu.Instance().OnShowRelationshipStatus();
                    OnActionComplete();
                };
                break;
            case ActionType.PlayMemorySidequest:
                // Defers the work: only SelectLevel runs now, and the delegate stored in
                // Game.Instance.storedPlaylistAction runs whenever that field is invoked. When it
                // runs, it loads the dialogue scene, resets menu state, input and timescale, and
                // plays the current level's conversationAfterLevel.
                returnAction = () => {
                    // Go to the requested level
                    Game.Instance.storedPlaylistAction = () => {
                        Game.Instance.StartCoroutine(Game.Instance.LoadScene("DialogueScene", false, true, false, () => 
                        {
                            MainMenu.Instance().SetState(MainMenu.State.None);
                            RM.acceptInput = true;
                            RM.time.SetTargetTimescale(1f);
                            string memoryDialogue = Game.Instance.GetCurrentLevel().conversationAfterLevel;
                            // After the memory dialogue ends, conversationDisplayActor gains one
                            // relationship XP, so that field must be assigned for this type. Then
                            // the hub variable named after the dialogue ID is set to 1, and after
                            // that the counter and the callback run.
                            MainMenu.Instance().PlayDialogue(memoryDialogue, () => {
                                GameDataManager.ModifyRelationshipXP(conversationDisplayActor.ID, 1);
                                GameDataManager.SetHubVariable(memoryDialogue, 1);
                                OnActionComplete();
                                if(onCompleteCallback != null) onCompleteCallback();
                            });
                        }));
                    };
                    Debug.Log("Play Memory Sidequest");
                    MainMenu.Instance().SelectLevel(playLevelID);
                };
                break;
        }

        return returnAction;
    }

    public bool GetIsInfoPopup()
    {
        return actionType == ActionType.InfoPopup;
    }

    public bool GetIsSetHubVar()
    {
        return actionType == ActionType.SetHubVariable;
    }

    /// <summary>
    /// True only for a non-empty conversationID with a non-negative repetition limit, which is the
    /// case where GetConversationID may switch to the alternate ID.
    /// </summary>
    public bool GetRequiresAltConversationID()
    {
        return (conversationID != null && conversationID.Length > 0 && conversationRepetitions >= 0);
    }

    public bool GetIsConversation()
    {
        return actionType == ActionType.Conversation;
    }

    public bool GetIsLocation()
    {
        return actionType == ActionType.Location;
    }

    public bool GetIsItem()
    {
        return actionType == ActionType.Item;
    }

    public bool GetIsMoney()
    {
        return actionType == ActionType.Money;
    }

    public bool GetIsOverrideObjective()
    {
        return actionType == ActionType.SetOverrideObjective;
    }

    /// <summary>
    /// With conversationRepetitions = 2, counter values up to 2 return conversationID, and 3 or
    /// more return conversationAfterRepetitionID. Starting from a counter of 0, the main
    /// conversation therefore plays three times. A negative limit never consults the counter.
    /// </summary>
    public string GetConversationID()
    {
        if(conversationRepetitions >= 0) {
            if(GameDataManager.GetHubVariable(ID) <= conversationRepetitions) {
                return conversationID;
            } else {
                return conversationAfterRepetitionID;
            }
        } else {
            return conversationID;
        }
    }

    public bool GetIsPlayMemorySidequest()
    {
        return actionType == ActionType.PlayMemorySidequest;
    }

    /// <summary>
    /// Sorts every condition set by its goalState and evaluates each set once, whether or not its
    /// group is needed. A group passes only if all its sets pass. The first passing group, in the
    /// order Hidden, Disabled, Enabled, decides the state; otherwise defaultState stands.
    /// conditions must be non-null. Example: with default Enabled, one Hidden set false and two
    /// Disabled sets both true, the result is Disabled.
    /// </summary>
    public ActionState GetActionState()
    {
        ActionState returnState = defaultState;

        List<bool> validEnableConditionSets = new List<bool>();
        List<bool> validDisableConditionSets = new List<bool>();
        List<bool> validHideConditionSets = new List<bool>();

        for(int i = 0; i < conditions.Length; i++) {
            if(conditions[i].goalState == ActionState.Hidden) {
                validHideConditionSets.Add(conditions[i].GetAreConditionsMet());
            } else if(conditions[i].goalState == ActionState.Disabled) {
                validDisableConditionSets.Add(conditions[i].GetAreConditionsMet());
            } else if(conditions[i].goalState == ActionState.Enabled) {
                validEnableConditionSets.Add(conditions[i].GetAreConditionsMet());
            }
        }

        bool foundValidHidden = false;
        if(validHideConditionSets.Count > 0) {
            bool allConditionsPass = true;
            for(int i = 0; i < validHideConditionSets.Count; i++) {
                if(!validHideConditionSets[i]) {
                    allConditionsPass = false;
                    break;
                }
            }
            if(allConditionsPass) {
                foundValidHidden = true;
                returnState = ActionState.Hidden;
            }
        }

        bool foundValidDisabled = false;
        if(!foundValidHidden && validDisableConditionSets.Count > 0) {
            bool allConditionsPass = true;
            for(int i = 0; i < validDisableConditionSets.Count; i++) {
                if(!validDisableConditionSets[i]) {
                    allConditionsPass = false;
                    break;
                }
            }
            if(allConditionsPass) {
                foundValidDisabled = true;
                returnState = ActionState.Disabled;
            }
        }

        if(!foundValidHidden && !foundValidDisabled && validEnableConditionSets.Count > 0) {
            bool allConditionsPass = true;
            for(int i = 0; i < validEnableConditionSets.Count; i++) {
                if(!validEnableConditionSets[i]) {
                    allConditionsPass = false;
                    break;
                }
            }
            if(allConditionsPass) {
                returnState = ActionState.Enabled;
            }
        }

        // If the return state is enabled but the action has reached a max count of interaction, disable
        if(returnState == ActionState.Enabled) {
            // This check applies whether Enabled came from a condition group or from defaultState.
            // A conversation is disabled only when its limit is used up and
            // conversationAfterRepetitionID equals the empty string; with a limit of 2, that means
            // a counter of 3 or more. An Item is disabled as soon as its counter is above 0.
            if(actionType == ActionType.Conversation) {
                if(conversationRepetitions >= 0 && GameDataManager.GetHubVariable(ID) > conversationRepetitions && conversationAfterRepetitionID == "") {
                    returnState = ActionState.Disabled;
                }
            } else if(actionType == ActionType.Item) {
                if(GameDataManager.GetHubVariable(ID) > 0) {
                    returnState = ActionState.Disabled;
                }
            }
        }

        return returnState;
    }

    /// <summary>
    /// Moves the ID counter: a conversation with a negative limit subtracts 1 per completion, so
    /// its counter decreases, and every other case adds 1. GetConversationID and GetActionState
    /// read this same counter.
    /// </summary>
    public void OnActionComplete() 
    {
        if(actionType == ActionType.Conversation) {
            if(conversationRepetitions < 0) {
                GameDataManager.ModifyHubVariable(ID, -1);
            } else {
                GameDataManager.ModifyHubVariable(ID, 1);
            }
        } else {
            GameDataManager.ModifyHubVariable(ID, 1);
        }
    }
}
