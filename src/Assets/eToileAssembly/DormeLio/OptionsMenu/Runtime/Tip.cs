using System;
using UnityEngine;

/// <summary>
/// A list in each entry because we may edit the condition structure any time
/// </summary>
[Serializable]
public class Tip 
{
    [Tooltip("Make sure every tip has a unique ID in CAPS that starts with TIP_ID_")]
    public string tipID = "TIP_ID_";
    [Tooltip("This is what the tip will say")]
    public string tipText = "Example tip text";
    public TipCondition[] tipConditions;

    /// <summary>
    /// Every condition must pass. An empty array always passes.
    /// </summary>
    public bool Evaluate()
    {
        for (int i = 0; i < tipConditions.Length; i++)
        {
            if (tipConditions[i].Evaluate() == false)
            {
                return false;
            }
        }
        return true;
    }
};
