/*
 * A serializable per-rush-type save record holding unlock and hint flags plus best heaven and hell
 * times in microseconds, both of which start at -1.
 */
using Unity.Collections;
using UnityEngine;

[System.Serializable]
public class LevelRushData
{
    public LevelRush.LevelRushType levelRushType;

    public bool unlocked;
    public bool seenHellRushHint;
    public bool unlockedHellRush;
    public long bestTime_HeavenMicroseconds = -1;
    public long bestTime_HellMicroseconds = -1;

    public LevelRushData(LevelRush.LevelRushType levelRushType_INPUT)
    {
        levelRushType = levelRushType_INPUT;
    }
}
