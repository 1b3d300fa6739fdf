/*
 * Serializable record of achievement progress, held in the player save as playerAchievementData.
 * Booleans flag one-off events, a counter tracks vending machine uses against a threshold, and
 * fixed-size arrays hold one flag per index.
 */
using System;

[Serializable]
public class AchievementData
{
    public bool fistsCard;
    public bool offMapStomp;
    public bool tripwireKill;
    public bool deathByNoAmmo;
    public bool multiEnemyStomp;
    public bool earlyGreenKillClockTower;
    public bool earlyGreenKillTemple;
    public bool bonusEndingConversation;
    public bool bookOfLifeMimicDeath;
    public bool mimicDeath;
    public bool firstGift;
    public bool parry;
    public bool gotcoin;
    public bool greenBookOfLife;
    public bool greenBookOfDeath;
    public bool idiotIsland;
    public bool beatGame;

    /// <summary>
    /// Public, so it is serialized with the other fields and may differ from the default of 10;
    /// GetVendingMachineUseRequirement returns it.
    /// </summary>
    public int _vendingMachineUseRequirement = 10;
    public int vendingMachineUses;

    /// <summary>
    /// Lengths are fixed here: 3 boss kills, 3 quests, 3 first memories and 6 relationships; an
    /// index outside these throws.
    /// </summary>
    public bool[] bossKills = new bool[3];
    public bool[] quests = new bool[3];
    public bool[] firstMemory = new bool[3];
    public bool[] maxRelationship = new bool[6];

    public int GetVendingMachineUseRequirement()
    {
        return _vendingMachineUseRequirement;
    }
}
