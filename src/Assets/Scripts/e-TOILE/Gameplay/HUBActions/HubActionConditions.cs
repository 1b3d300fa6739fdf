/*
 * Evaluates condition sets for HubAction: each HubActionConditions combines its HubActionCondition
 * entries with And or Or, and each entry compares one hub variable against a threshold.
 * HubActionPlaylist bundles an array of actions with a completion callback.
 */
using System;
using UnityEngine;

[System.Serializable]
public class HubActionConditions 
{
    public enum Operation 
    {
        And = 0,
        Or = 10,
    }

    public HubAction.ActionState goalState;

    public HubActionCondition[] conditions;
    public Operation operation;


    public bool HasConditions()
    {
        return (conditions != null && conditions.Length > 0); 
    }

    /// <summary>
    /// And stops at the first failing entry and returns true for an empty array. Or stops at the
    /// first passing entry and returns false for an empty array. The conditions array must be
    /// non-null here.
    /// </summary>
    public bool GetAreConditionsMet()
    {
        bool returnValue = true;

        if(operation == Operation.And) {
            returnValue = true;
            for(int j = 0; j < conditions.Length; j++ ) {
                if(!conditions[j].GetIsConditionMet()) {
                    returnValue = false;
                    break;
                }
            }
        } else if(operation == Operation.Or) {
            returnValue = false;
            for(int j = 0; j < conditions.Length; j++ ) {
                if(conditions[j].GetIsConditionMet()) {
                    returnValue = true;
                    break;
                }
            }
        }

        return returnValue;
    }

}

[System.Serializable]
public struct HubActionCondition 
{
    public string variableID;
    public int value;

    // variable validation
    private bool ValidateID(string id)
    {
        GameDataManager.EditorUpdateHubVariables();
        return GameDataManager.editorHubVariables.ContainsKey(id) || GameDataManager.HasGameVariable(id);
    }

    private void SelectIDOrigin()
    {
    }

    /// <summary>
    /// The sign of value picks the test. Zero means the variable must be exactly 0. A positive
    /// value means at least that value, so value 3 passes for 3, 4 and up. A negative value means
    /// at most that value, so value -2 passes for -2, -3 and down.
    /// </summary>
    public bool GetIsConditionMet()
    {
        int hubVariableValue = GameDataManager.GetHubVariable(variableID);

        if(value == 0) {
            return hubVariableValue == 0;
        } else if(value < 0) {
            return hubVariableValue <= value;
        } else {
            return hubVariableValue >= value;
        }
    }
}

[System.Serializable]
public struct HubActionPlaylist
{
    public HubAction[] actionPlaylist;
    public Action onComplete;

    public HubActionPlaylist(HubAction[] hubActions, Action onCompleteAction)
    {
        actionPlaylist = hubActions;
        onComplete = onCompleteAction;
    }
}
