/*
 * Declares a dialogue entry keyed by level index and timing, and an empty LevelDatabase asset
 * type.
 */
using UnityEngine;

[System.Serializable]
public class MissionDialogue
{
    public int levelIndex;
    public bool playBeforeLevel;
    public string dialogueID = "";
}

[CreateAssetMenu(menuName = "Alice/Level Database", order = 1000)]
public class LevelDatabase : ScriptableObject
{
}
