/*
 * Serializable lore unlock entry pairing two IDs with a lore money cost, default 1.
 */
using UnityEngine;



[System.Serializable]
public class LoreUnlockInfo
{
    public string LORE_ID;
    public string LORE_ACTION_ID;
    public int requiredLoreMoney = 1;
}
