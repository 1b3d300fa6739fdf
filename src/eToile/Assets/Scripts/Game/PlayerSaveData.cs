/*
 * Holds the whole player save. SaveFile pairs it with a file name, and PlayerSaveData keeps
 * string-keyed campaign, mission, level and relationship stats, hub variables, achievements, three
 * currencies and the sidearm inventory. Setters write a field and then usually call
 * GameDataManager.SaveGame, some behind an optional saveGame flag so callers can batch changes.
 * Currency changes go through the Modify methods, which play a sound, refuse any result below
 * zero, refresh the main menu resource display and save. Memory unlocks spend lore money and set
 * the next lore ID's hub variable to 1.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveFile
{
    public PlayerSaveData data;
    public string fileName = "null";
}

[Serializable]
public class PlayerSaveData
{
    public SerializableDictionary<string, CampaignStats> campaignStats = new SerializableDictionary<string, CampaignStats>(new Dictionary<string, CampaignStats>());
    public SerializableDictionary<string, MissionStats> missionStats = new SerializableDictionary<string, MissionStats>(new Dictionary<string, MissionStats>());
    public SerializableDictionary<string, LevelStats> levelStats = new SerializableDictionary<string, LevelStats>(new Dictionary<string, LevelStats>());
    public SerializableDictionary<string, bool> cardShowcase = new SerializableDictionary<string, bool>(new Dictionary<string, bool>());
    public SerializableDictionary<string, int> hubVariables = new SerializableDictionary<string, int>(new Dictionary<string, int>());
    public SerializableDictionary<string, RelationshipStats> relationships = new SerializableDictionary<string, RelationshipStats>(new Dictionary<string, RelationshipStats>());
    /// <summary>
    /// Fixed at five slots.
    /// </summary>
    public LevelRushData[] levelRushes = new LevelRushData[5];

    public bool freshFile = true;

    public bool gameCompleted;

    public AchievementData playerAchievementData = new AchievementData();

    public string currentCampaign = "C_MAINQUEST";
    public string currentSidearm = "KATANA";
    /// <summary>
    /// The default inventory includes the default currentSidearm, "KATANA".
    /// </summary>
    public string[] sidearmInventory = new string[]
    {
        "FISTS",
        "KATANA"
    };

    public int nextLoreUnlockIndex;

    public int _money;

    public int _moneyLore;

    public int _moneySidequest;

    public bool _seeGhosts = true;
    public bool _seeHints = true;
    public bool _defaultFriendsList = true;
    public bool _barLocationUnlocked;
    public bool _memoriesLocationUnlocked;
    public bool _confessionalPasswordKnown;
    public bool _hasBoughtSidequest;
    public int _topPerformerTickets;
    public bool _lastWroteInBookOfLife;
    public long _playTime;

    /// <summary>
    /// Checks lore money against the cost from the game data before changing anything. On success
    /// it sets the next lore ID's hub variable to 1 without saving, advances nextLoreUnlockIndex,
    /// deducts the cost (which saves), and then saves once more. Both the cost and the ID are read
    /// before the index is incremented.
    /// </summary>
    public bool UnlockNextMemory()
    {
        int requiredMoney = Game.Instance.GetGameData().GetRequiredLoreMoneyForNextUnlock();
        if (_moneyLore < requiredMoney)
        {
            UnityEngine.Debug.LogError("Attempting to unlock lore without having the cash for it!");
            return false;
        }
        GameDataManager.SetHubVariable(Game.Instance.GetGameData().GetNextLoreUnlockID(), 1, false);
        nextLoreUnlockIndex++;
        ModifyMoneyLore(-requiredMoney, true);
        GameDataManager.SaveGame();
        return true;
    }

    public void DebugUnlockAllMemories()
    {
        // Loops until GameDataManager reports that all the lore is held, setting each next ID and
        // advancing the index. It spends no lore money and does not save.
        while (!GameDataManager.GetHasAllTheLore())
        {
            GameDataManager.SetHubVariable(Game.Instance.GetGameData().GetNextLoreUnlockID(), 1, false);
            nextLoreUnlockIndex++;
        }
    }

    public bool GetHasBoughtSidequest()
    {
        return _hasBoughtSidequest;
    }

    public void SetHasBoughtSidequest(bool hasBoughtSidequest)
    {
        _hasBoughtSidequest = hasBoughtSidequest;
        GameDataManager.SaveGame();
    }

    public bool GetConfessionalPasswordKnown()
    {
        return _confessionalPasswordKnown;
    }

    public void SetConfessionalPasswordKnown(bool val)
    {
        _confessionalPasswordKnown = val;
        GameDataManager.SaveGame();
    }

    public bool IsMemoriesLocationUnlocked()
    {
        return _memoriesLocationUnlocked;
    }

    public void SetMemoriesLocationUnlocked(bool val)
    {
        _memoriesLocationUnlocked = val;
        GameDataManager.SaveGame();
    }

    public bool IsBarLocationUnlocked()
    {
        return _barLocationUnlocked;
    }

    public void SetBarLocationUnlocked(bool val)
    {
        _barLocationUnlocked = val;
        GameDataManager.SaveGame();
    }

    public int GetMoney()
    {
        return _money;
    }

    public int GetMoneyLore()
    {
        return _moneyLore;
    }

    public int GetMoneySidequest()
    {
        return _moneySidequest;
    }

    /// <summary>
    /// Converts an absolute value into a delta so it shares ModifyMoney's check, sound and save;
    /// for example, _money 50 and newValue 30 give a delta of -20.
    /// </summary>
    public bool SetMoney(int newValue)
    {
        return ModifyMoney(newValue - _money);
    }

    public int GetNumTopPerformerTickets()
    {
        return _topPerformerTickets;
    }

    /// <summary>
    /// Adds the delta with no lower bound, and saves only if saveGame is true.
    /// </summary>
    public void ModifyTopPerformerTickets(int delta, bool saveGame = true)
    {
        int farthestLevel = _topPerformerTickets + delta;
        _topPerformerTickets = farthestLevel;

        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }

    public bool ModifyMoney(int moneyDelta, bool saveGame = true)
    {
        // The sound plays before the check, so it also plays when the change is refused. With
        // _money 10, a delta of -15 gives -5 and returns false, leaving money unchanged; a delta
        // of -10 reaches 0 and succeeds.
        AudioController.Play("MONEY_COLLECT");
        int newValue = _money + moneyDelta;

        if (newValue < 0)
        {
            return false;
        }
        _money = newValue;
        // Requires MainMenu.Instance() to provide a resources display. The refresh runs on every
        // successful change, even when saveGame is false.
        MainMenu.Instance()._resourcesDisplay.RefreshInfo();
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }

        return true;
    }

    public bool SetMoneySidequest(int newValue)
    {
        return ModifyMoneySidequest(newValue - _moneySidequest);
    }

    /// <summary>
    /// Applies ModifyMoney's rules to the sidequest balance.
    /// </summary>
    public bool ModifyMoneySidequest(int moneySidequestDelta, bool saveGame = true)
    {
        AudioController.Play("MONEY_COLLECT");
        int newValue = _moneySidequest + moneySidequestDelta;

        if (newValue < 0)
        {
            return false;
        }
        _moneySidequest = newValue;
        MainMenu.Instance()._resourcesDisplay.RefreshInfo();
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }

        return true;
    }

    public bool SetMoneyLore(int newValue)
    {
        return ModifyMoneyLore(newValue - _moneyLore);
    }

    /// <summary>
    /// Applies ModifyMoney's rules to lore money; UnlockNextMemory calls it with the negated cost.
    /// </summary>
    public bool ModifyMoneyLore(int moneyLoreDelta, bool saveGame = true)
    {
        AudioController.Play("MONEY_COLLECT");
        int newValue = _moneyLore + moneyLoreDelta;

        if (newValue < 0)
        {
            return false;
        }
        _moneyLore = newValue;
        MainMenu.Instance()._resourcesDisplay.RefreshInfo();
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }

        return true;
    }


    /// <summary>
    /// Copies the array into a list and rejects a duplicate with a warning and false. Otherwise it
    /// writes back a new array with the ID appended, keeping the order of acquisition.
    /// </summary>
    public bool AddToInventory(string newInventory, bool saveGame = true)
    {
        List<string> bojoTemp = new List<string>(sidearmInventory);
        if (bojoTemp.Contains(newInventory))
        {
            UnityEngine.Debug.LogWarning("Already have " + newInventory + " in save inventory");
            return false;
        }

        bojoTemp.Add(newInventory);
        sidearmInventory = bojoTemp.ToArray();

        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
        return true;
    }

    /// <summary>
    /// Removes only the first matching entry. An unknown ID logs a warning and returns false
    /// without touching the array or saving.
    /// </summary>
    public bool RemoveFromInventory(string removeInventory, bool saveGame = true)
    {
        List<string> bojoTemp = new List<string>(sidearmInventory);
        if (bojoTemp.Contains(removeInventory))
        {
            bojoTemp.Remove(removeInventory);
            bojoTemp.TrimExcess();
        }
        else
        {
            UnityEngine.Debug.LogWarning("No instance of " + removeInventory + " in save inventory");
            return false;
        }

        sidearmInventory = bojoTemp.ToArray();

        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
        return true;
    }


    /// <summary>
    /// Uses exact string equality, so the match is case-sensitive.
    /// </summary>
    public bool InventoryContains(string inventoryID)
    {
        for (int i = 0; i < sidearmInventory.Length; i++)
        {
            if (sidearmInventory[i] == inventoryID)
            {
                return true;
            }
        }
        return false;
    }
}
