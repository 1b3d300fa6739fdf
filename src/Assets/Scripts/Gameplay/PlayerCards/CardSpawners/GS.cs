/*
 * Static debug commands and flags: public fields that other gameplay code reads, and commands that
 * read and rewrite save data, preferences, hub variables, relationship progress and live scene
 * objects. Most commands reach shared state through GameDataManager, Singleton<Game>.Instance, RM
 * and MainMenu.Instance(), so they assume those are loaded. Several commands that need a running
 * level check RM.mechController first and close the GameConsole before acting. Commands that
 * change progress mostly end with GameDataManager.SaveGame, and preference changes are saved
 * before they are applied or reloaded. GenerateGiftReportActor is the one routine with real logic:
 * it checks an actor's gift supply against the relationship XP table and replays the campaign to
 * show when each reward would unlock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public static class GS
{
	/// <summary>
	/// Plain static fields read elsewhere at runtime; setter commands below, such as SetCrits,
	/// SetMedalCount and SetUnlockArchive, only assign them.
	/// </summary>
	public static bool playIntroAnimation = true;
	public static bool critsEnabled = false;
	public static int critHealthBuff = 1;

	public static bool cardsCanOverstockAmmo = true;
	public static bool bulletParrySpeedBoost = true;
	public static bool katanaParrySpeedBoost = true;
	public static bool ammoCardsPrioritizeGuns = true;
	public static bool showFireballAttitudeIndicator = true;
	public static bool showFPSCounter = true;

	public static bool unlockLevels = false;
	public static bool replayDialogues = false;
	public static bool replayCardShowcases = false;
	public static bool showCardShowcasesInEditor = true;
	/// <summary>
	/// Starts at -1; SetMedalCount stores whatever value it is given, with no range check.
	/// </summary>
	public static int forceMedalCount = -1;
	public static bool savingAllowed = true;
	public static bool levelRushUnlockedOverride = false;
	public static bool debugPlayLevelFromArchive = true;
	public static bool forceUnlockArchive = false;
	public static bool recordMode = false;
	public static bool simulateSwitch = false;
	public static bool dialogueDebug = false;

	public static void PlayCredits()
	{
		MainMenu.Instance().SetState(MainMenu.State.Credits);
		GameConsole.CloseConsole();
	}

	public static void SetPerformanceMode(int mode)
	{

	}

	public static void GenerateGiftReport()
	{
		// Runs the per-actor report for six fixed actor IDs, and each run logs its own lines and
		// errors.
		GenerateGiftReportActor("RED");
		GenerateGiftReportActor("YELLOW");
		GenerateGiftReportActor("VIOLET");
		GenerateGiftReportActor("GREEN");
		GenerateGiftReportActor("MIKEY");
		GenerateGiftReportActor("RAZ");
	}

	public static void LockOn(bool enable)
	{
		// The order is set, save, then apply, and Sauce follows the same three steps.
		GameDataManager.prefs.lockOnEnabled = enable;
		GameDataManager.SavePrefs();
		GameDataManager.ApplyPrefs();
	}

	public static void Sauce(bool enable)
	{
		GameDataManager.prefs.secretSauce = enable;
		GameDataManager.SavePrefs();
		GameDataManager.ApplyPrefs();
	}

	public static void GenerateGiftReportActor(string actorID)
	{
		// The relationship data supplies the sidequest count, the XP thresholds (relationshipXP)
		// and the rewards used below.
		RelationshipData pData = Singleton<Game>.Instance.GetDialogueData().GetActor(actorID).relationshipData;

		// First pass: counts levels in the C_MAINQUEST campaign whose collectible gift belongs to
		// this actor, skipping levels whose gift is null.
		int numCollectibles = 0;
		CampaignData pCamData = Singleton<Game>.Instance.GetGameData().GetCampaign("C_MAINQUEST");
		for (int k = 0; k < pCamData.missionData.Count; k++)
		{
			for (int i = 0; i < pCamData.missionData[k].levels.Count; i++)
			{
				if(pCamData.missionData[k].levels[i].collectibleGiftForCharacter != null && pCamData.missionData[k].levels[i].collectibleGiftForCharacter.ID == actorID)
				{
					numCollectibles++;
				}
			}
		}
		Debug.Log(string.Format("{0}: Collectible gifts: {1}", actorID, numCollectibles));
		// Only the first element of the array from GetSidequestCount is used as the sidequest gift
		// count.
		int numSides = pData.GetSidequestCount()[0];
		int numGifts = numSides + numCollectibles;
		Debug.Log(string.Format("{0}: Sidequest gifts: {1}", actorID, numSides));
		Debug.Log(string.Format("{0}: Total gifts: {1}", actorID, numGifts));
		// The last relationshipXP entry is taken as the XP for a full relationship, at one XP per
		// gift. A mismatch with the gift total is logged as an error: for example, 12 needed
		// against 10 gifts gives "Not enough gifts!".
		int numXPNeeded = pData.relationshipXP[pData.relationshipXP.Length-1];
		Debug.Log(string.Format("{0}: Total XP Needed: {1}", actorID, numXPNeeded));
		if(numXPNeeded != numGifts)
		{
			if(numXPNeeded > numGifts)
			{
				Debug.LogError(string.Format("{0}: Not enough gifts!", actorID));
			}
			else
			{
				Debug.LogError(string.Format("{0}: Too many gifts!", actorID));
			}
		}

		// Second pass replays the campaign mission by mission. Each mission's collectible gifts
		// are added and then spent at one XP each, and reward numRewards-1 unlocks once gainedXP
		// reaches relationshipXP[numRewards]. Because numRewards starts at 1, relationshipXP[0] is
		// never compared.
		int gifts = 0;
		int gainedXP = 0;
		int numRewards = 1;
		for (int k = 0; k < pCamData.missionData.Count; k++)
		{
			for (int i = 0; i < pCamData.missionData[k].levels.Count; i++)
			{
				if (pCamData.missionData[k].levels[i].collectibleGiftForCharacter != null && pCamData.missionData[k].levels[i].collectibleGiftForCharacter.ID == actorID)
				{
					gifts++;
				}
			}
			// Trace with relationshipXP {0, 2, 5}: two gifts in mission index 0 give gainedXP 1,
			// which is below 2, and then 2, which unlocks reward 0 and moves numRewards to 2. If
			// that reward is a sidequest, one more gift is queued and gainedXP reaches 3, still
			// below 5.
			while(gifts > 0)
			{
				gifts--;
				gainedXP++;
				// The length check stops comparisons once every threshold has been passed; later
				// gifts still add XP but unlock nothing.
				if(pData.relationshipXP.Length > numRewards && pData.relationshipXP[numRewards] <= gainedXP)
				{
					RelationshipReward reward = pData.relationshipRewards[numRewards-1];
					if(reward != null)
					{
						// Mission indexes 0 and 1 both print as Mission 2, and from index 2 on the
						// printed number is the index plus one.
						int missionNumber = Mathf.Max(2,k+1);

						string rewardString = "";
						// Only the reward fields that match the reward's type are read; a type
						// outside these cases leaves the label empty.
						switch(reward.reward)
						{
							case RelationshipReward.RewardType.Dialogue:
								rewardString = "Dialogue [" + reward.rewardDialogue + "]";
								break;
							case RelationshipReward.RewardType.Sidequest:
								rewardString = "Sidequest [" + reward.rewardSidequest.levelID + "]";
								break;
							case RelationshipReward.RewardType.RazReward:
								rewardString = "RazReward [" + reward.razRewardItem.id + "]";
								break;
							case RelationshipReward.RewardType.MikeyReward:
								rewardString = "MikeyReward [" + reward.mikeyRewardItem.id + "]";
								break;
							case RelationshipReward.RewardType.Memory:
								rewardString = "Memory [" + reward.rewardDialogue + "]";
								break;
						}
						Debug.Log(string.Format("{0}: {2}: Unlocked {1}", actorID, rewardString, "Mission " + missionNumber));
						numRewards++;
						// An unlocked sidequest reward adds one more gift to spend within the same
						// mission, matching the sidequest gifts counted in the first pass.
						if(reward.IsSidequest())
						{
							gifts++;
						}
					}
				}
			}
		}
	}

	public static void SetDebugPlayFromArchive(bool archive)
	{
		debugPlayLevelFromArchive = archive;
	}

	public static void SetLanguage(string language)
	{
		// The language switches only if LocalizationManager reports it as available, but
		// OnLanguageSet runs either way. With an unknown name, the current language stays and
		// OnLanguageSet is still called.
		if(LocalizationManager.HasLanguage(language, true, true, true))
		{
			LocalizationManager.CurrentLanguage = language;
		}
		TorvaBexLocalizedTextLord.GetInstance().OnLanguageSet();
	}

	public static void AdvanceRed2()
	{
		Debug.Log("Red RElationship almost maxx");
		// Writes 32 into RED's relationship XP directly, without ModifyRelationshipXP, and then
		// saves.
		GameDataManager.relationships["RED"].relationshipXP = 32;
		GameDataManager.SaveGame();
	}

	public static void CheatUnlockLevelRush()
	{
		// Assumes levelRushes has at least five entries, because indexes 0 to 4 are set one by
		// one.
		GameDataManager.saveData.levelRushes[0].unlocked = true;
		GameDataManager.saveData.levelRushes[1].unlocked = true;
		GameDataManager.saveData.levelRushes[2].unlocked = true;
		GameDataManager.saveData.levelRushes[3].unlocked = true;
		GameDataManager.saveData.levelRushes[4].unlocked = true;
		GameDataManager.SaveGame();
		Debug.Log("Unlock Level Rush");
	}

	public static void CheatUnlockWhiteRush()
	{
		// Unlocks only entry 0, the first of the five entries that CheatUnlockLevelRush sets.
		GameDataManager.saveData.levelRushes[0].unlocked = true;
		GameDataManager.SaveGame();
		Debug.Log("Unlock White Rush");
	}

	public static void CheatUnlockHellRush()
	{
		LevelRush.UnlockHellRush();
		Debug.Log("Unlock Hell Rush");
	}

	public static void ModifyTopPerformerTickets(int delta)
	{
		GameDataManager.saveData.ModifyTopPerformerTickets(delta, true);
	}

	public static void ShowRelationshipStatus()
	{
		MainMenu.Instance().OnShowRelationshipStatus(null, false);
	}

	public static void DialogueDebug(bool show)
	{
		dialogueDebug = show;
		// The flag changes even when no MenuDialogueDebugDisplay exists in the loaded scenes; only
		// the display update is skipped.
		MenuDialogueDebugDisplay findObjectOfType = UnityEngine.Object.FindObjectOfType<MenuDialogueDebugDisplay>();
		if (findObjectOfType)
		{
			findObjectOfType.ShowDebugDisplay(show);
		}
	}

	public static void ToggleFramerateCap()
	{
		// In Unity, a targetFrameRate of zero or below means no cap, so this switches between
		// uncapped and 60. A cap of 30, for example, becomes -1 rather than 60.
		if(Application.targetFrameRate <= 0)
		{
			Debug.Log("Framerate cap set to 60");
			Application.targetFrameRate = 60;
		}
		else
		{
			Debug.Log("Framerate cap disabled");
			Application.targetFrameRate = -1;
		}
	}

	public static void ToggleRecordMode()
	{
		recordMode = !recordMode;
		// Without a PlayerUI the flag still flips, but nothing on screen changes. Turning record
		// mode on hides a visible FPS counter through ToggleFPSCounter, and turning it off does
		// not bring the counter back.
		if(RM.ui != null)
		{ 
			RM.ui.SetRecordMode(recordMode);
			if (recordMode && showFPSCounter)
			{
				ToggleFPSCounter();
			}
		}
	}

	public static void CollectGift(string actorID, int numGifts)
	{
		// At least one gift is collected, so both 0 and -3 become 1. The game is saved once after
		// the loop, not once per gift.
		numGifts = Mathf.Max(numGifts, 1);
		for(int i = 0; i < numGifts; i++)
		{
			GameDataManager.OnGiftCollect(actorID);
		}
		GameDataManager.SaveGame();
	}

	public static void CollectAllGifts()
	{
		string[] arr = new string[6] { "RED", "YELLOW", "VIOLET", "MIKEY", "RAZ", "GREEN" };
		for (int j = 0; j < arr.Length; j++)
		{
			// Makes 100 collect calls per actor, then a single save at the end.
			for (int i = 0; i < 100; i++)
			{
				GameDataManager.OnGiftCollect(arr[j]);
			}
		}
		GameDataManager.SaveGame();
	}

	public static void ToggleFPSCounter()
	{
		showFPSCounter = !showFPSCounter;
		// The flag flips even when no FPSCounter is found; only the on-screen update is skipped.
		FPSCounter findObjectOfType = UnityEngine.Object.FindObjectOfType<FPSCounter>();
		if (findObjectOfType)
		{
			findObjectOfType.SetShowCounter(showFPSCounter);
		}
	}

	public static void UnlockAllMemories()
	{
		// Each memory variable goes through SetHubVar, so every change is logged and a missing
		// name only gives a warning.
		SetHubVar("main.memory_1", -1);
		SetHubVar("main.memory_2", -1);
		SetHubVar("main.memory_3", -1);
		SetHubVar("main.memory_4", -1);
		SetHubVar("main.memory_5", -1);
		SetHubVar("main.memory_6", -1);
		SetHubVar("main.memory_7", -1);
		SetHubVar("main.memory_8", -1);
		SetHubVar("main.memory_9", -1);
		SetHubVar("main.memory_10", -1);
		SetHubVar("main.memory_11", -1);
		Debug.Log("Unlocked all memories");
	}

	public static void MaxRelationships()
	{
		// For every actor with relationship data, XP is raised by 9999999 and each reward is
		// applied directly according to its type.
		for (int i = 0; i < Singleton<Game>.Instance.GetDialogueData().actorData.Count; i++)
		{
			ActorData actorData = Singleton<Game>.Instance.GetDialogueData().actorData[i];
			if (actorData.relationshipData != null)
			{
				GameDataManager.ModifyRelationshipXP(actorData.ID, 9999999, true);
				for (int j = 0; j < actorData.relationshipData.relationshipRewards.Count; j++)
				{
					RelationshipReward reward = actorData.relationshipData.relationshipRewards[j];
					if (reward.IsDialogue())
					{
						// Dialogue and memory rewards set the same "main."-prefixed hub variable
						// to -1, while Raz and Mikey rewards use the item id with no prefix.
						GameDataManager.ModifyHubVariable("main." + reward.rewardDialogue, -1, true);
					}
					else if (reward.IsMemory())
					{
						GameDataManager.ModifyHubVariable("main." + reward.rewardDialogue, -1, true);
					}
					else if (reward.IsSidequest())
					{
						// A sidequest reward force-unlocks the level stats entry for the
						// sidequest's levelID.
						GameDataManager.levelStats[reward.rewardSidequest.levelID].SetForceUnlocked(true, true);
					}
					else if(reward.IsRazReward())
					{
						GameDataManager.ModifyHubVariable(reward.razRewardItem.id, -1, true);
					}
					else if(reward.IsMikeyReward())
					{
						GameDataManager.ModifyHubVariable(reward.mikeyRewardItem.id, -1, true);
					}
				}
			}
		}
	}

	public static void TestAlert(bool test)
	{
		if (RM.alertManager != null)
		{
			if (test)
			{
				// Does nothing when RM.alertManager is null.
				RM.alertManager.SetAlert(PlayerUIAlertManager.AlertType.Restart);
			} 
			else
			{
				RM.alertManager.ClearAlert();
			}
		}
	}

	public static void SetUnlockArchive(bool val)
	{
		forceUnlockArchive = val;
	}

	public static void SetActiveScene(int index)
	{
		Singleton<Game>.Instance.SetActiveScene(index);
	}

	public static void SetMedalCount(int newMedalCount)
	{
		forceMedalCount = newMedalCount;
	}

	public static void SetOverrideObjective(string newObjective)
	{
		MainMenu.Instance()._resourcesDisplay.SetOverrideObjective(newObjective);
	}

	public static void ClearOverrideObjective()
	{
		MainMenu.Instance()._resourcesDisplay.ClearOverrideObjective();
	}

	public static void SetHubVar(string varName, int value)
	{
		// A missing name only logs a warning; the old value is still read and the new one is still
		// set.
		if (!GameDataManager.hubVariables.ContainsKey(varName))
		{
			Debug.LogWarning("Var doesn't exist: " + varName);
		}
		string oldValue = GameDataManager.GetHubVariable(varName).ToString();
		GameDataManager.SetHubVariable(varName, value);
		Debug.Log("Setting Hub Var " + varName + " from " + oldValue  + " to " + value);
	}

	public static void GetHubVar(string varName)
	{
		// A missing name logs an error, but GetHubVariable is still called and its result is
		// logged.
		if (!GameDataManager.hubVariables.ContainsKey(varName))
		{
			Debug.LogError("Couldn't find hub var " + varName);
		}
		Debug.Log("Hub Var " + varName + ": " + GameDataManager.GetHubVariable(varName));
	}

	public static void SetRespawnerDelay(float delay)
	{
		// Assigns the static CardPickupRespawner.CARD_RESPAWN_DELAY, which is one value shared by
		// every respawner.
		CardPickupRespawner.CARD_RESPAWN_DELAY = delay;
	}

	public static void SetCritHealthBuff(int buff)
	{
		critHealthBuff = buff;
	}

	public static void SetCrits(bool crits)
	{
		critsEnabled = crits;
	}

	public static void SetShowCardShowcases(bool show)
	{
		showCardShowcasesInEditor = show;
	}

	public static void SetHud(bool show)
	{
		PlayerUI ui = RM.ui;
		if(ui)
		{
			// A far clip plane of 0 leaves the HUD camera no depth range to draw in, and 15 is the
			// distance restored when the HUD is shown.
			ui.hudCam.farClipPlane = show ? 15 : 0;
		}
	}

	public static void ListDialogues()
	{
		Debug.Log(Singleton<Game>.Instance.GetDialogueIDs());
	}

	public static void PlayDebugDialogue(string id)
	{
		// Dialogue ids get the "main." prefix, and the console closes only if PlayDialogue returns
		// true.
		if (MainMenu.Instance().PlayDialogue("main." + id, null))
		{
			GameConsole.CloseConsole();
		}
	}

	public static void SetReplayCardShowcases(bool replay)
	{
		replayCardShowcases = replay;
	}

	public static void SetReplayDialogues(bool replay)
	{
		replayDialogues = replay;
	}

	public static void Damage(int dmg)
	{
		// The console closes before the hit is applied. RM.mechController must be set, because
		// there is no null check here.
		GameConsole.CloseConsole();
		RM.mechController.OnHit(dmg, RM.playerPosition);
	}

	public static void GetStoryStatus()
	{
		Debug.Log("Status: " + Singleton<Game>.Instance.GetGameData().GetStoryStatus().ToString() 
		+ "\nCurrent Mission: " + Singleton<Game>.Instance.GetGameData().GetCurrentStoryMission() 
		+ "\nCurrent Level: " + Singleton<Game>.Instance.GetGameData().GetCurrentStoryLevel());
	}

	public static void StartMission()
	{
		Singleton<Game>.Instance.PlayCurrentMission();
	}

	public static void AcceptNewMission()
	{
		Singleton<Game>.Instance.AcceptCurrentMission();
	}

	public static void EquipSidearm(string newSidearm)
	{
		Debug.Log("Hello " + newSidearm);
		RM.mechController.ChangeSidearm(newSidearm, true);
	}

	public static void SetMoney(int newMoney) 
	{
		// Negative amounts are clamped to 0, so -50 stores 0; the sidequest and lore balances
		// below use the same clamp.
		GameDataManager.saveData.SetMoney(Mathf.Max(0, newMoney));
	}

	public static void SetMoneySidequest(int newMoney)
	{
		GameDataManager.saveData.SetMoneySidequest(Mathf.Max(0, newMoney));
	}

	public static void SetMoneyLore(int newMoney)
	{
		GameDataManager.saveData.SetMoneyLore(Mathf.Max(0, newMoney));
	}

	public static void SetCurrentSidearm(string cardID)
	{
		PlayerCardData card = Singleton<Game>.Instance.GetGameData().GetCard(cardID);
		// An unknown card ID leaves currentSidearm unchanged, but the game is still saved.
		if(card != null)
		{
			GameDataManager.saveData.currentSidearm = card.cardID;
		}
		GameDataManager.SaveGame();
	}

	public static void CardList()
	{
		for(int i = 0; i < Singleton<Game>.Instance.GetGameData().cards.Count; i++)
		{
			Debug.Log(Singleton<Game>.Instance.GetGameData().cards[i].cardID);
		}
	}

	public static void AddCard(string cardID)
	{
		PlayerCardData card = Singleton<Game>.Instance.GetGameData().GetCard(cardID);
		if (card != null)
		{
			RM.mechController.OnPickupCard(card);
		}
		else
		{
			Debug.LogError("Card ID '" + cardID + "' could not be found.");
		}
	}

	public static void Save()
	{
		GameDataManager.SaveGame();
	}

	public static void SetCurrentMission(string idCampaign, string idMission)
	{
		GameDataManager.saveData.currentCampaign = idCampaign;
		int currMission = 0;
		CampaignData selectedCampaign = Singleton<Game>.Instance.GetGameData().GetCampaign(idCampaign);
		// Finds idMission's index in the campaign, keeping the last match; an unknown ID leaves
		// the index at 0.
		for (int i = 0; i < selectedCampaign.missionData.Count; i++)
		{
			if (selectedCampaign.missionData[i].missionID == idMission)
			{
				currMission = i;
				Debug.Log("Mission: " + i + ": " + idMission);
			}
		}
		// The farthest mission is set one below the found index, with a floor of -1: index 3 gives
		// 2, and index 0 or no match gives -1.
		GameDataManager.campaignStats[idCampaign].SetFarthestMission(Mathf.Max(-1, currMission - 1), true);
		Debug.Log("Farthest Mission: " + GameDataManager.campaignStats[idCampaign].GetFarthestMission());
		GameDataManager.SaveGame();
	}

	public static void UnlockLevels(bool unlock)
	{
		// If the menu is on a level, mission or campaign screen, it is sent back to Title.
		unlockLevels = unlock;
		MainMenu.State menuState = MainMenu.Instance().GetCurrentState();
		if (menuState == MainMenu.State.Level || menuState == MainMenu.State.Mission || menuState == MainMenu.State.Campaign)
		{
			MainMenu.Instance().SetState(MainMenu.State.Title);
		}
	}

	public static void UnlockAll(bool saveGame)
	{
		// Each level ID from GetLevelDataIDsList(false) gets a recorded time of 300000000
		// microseconds (300 seconds), a gold medal, maximum insight XP with _insightXpLastValue
		// set to match, and its collectible marked as found.
		List<string> levelIDs = Singleton<Game>.Instance.GetGameData().GetLevelDataIDsList(false);
		for (int i = 0; i < levelIDs.Count; i++)
		{
			LevelStats stats = GameDataManager.GetLevelStats(levelIDs[i]);
			stats.UpdateTimeMicroseconds(300000000L);
			stats.SetMedalAchieved(LevelStats.TimeMedal.MedalGold);
			stats._insightXp = LevelStats.MAX_INSIGHT_LEVEL * LevelStats.TRYS_PERLEVEL;
			stats._insightXpLastValue = stats._insightXp;
			stats.SetCollectibleFound();
		}

		GameData gameData = Singleton<Game>.Instance.GetGameData();

		for (int j = 0; j < gameData.campaigns.Count; j++)
		{
			// Campaign and mission stats change only where an entry exists for the ID. Farthest
			// mission and farthest level are set to the last index, so a campaign with 5 missions
			// gets 4.
			if (GameDataManager.campaignStats.ContainsKey(gameData.campaigns[j].campaignID))
			{
				GameDataManager.campaignStats[gameData.campaigns[j].campaignID]._campaignUnlocked = true;
				GameDataManager.campaignStats[gameData.campaigns[j].campaignID].SetFarthestMission(gameData.campaigns[j].missionData.Count - 1, true);
			}
			for (int i = 0; i < gameData.campaigns[j].missionData.Count; i++)
			{
				if (GameDataManager.missionStats.ContainsKey(gameData.campaigns[j].missionData[i].missionID))
				{
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].UnlockArchive();
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].SetMissionInProgress(false);
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].SetFarthestLevel(gameData.campaigns[j].missionData[i].levels.Count - 1, false);
				}
			}
		}
		GameDataManager.saveData.gameCompleted = true;
		if (saveGame)
		{
			GameDataManager.SaveGame();
		}
	}

	/// <summary>
	/// Takes the same steps as UnlockAll, except that the level loop starts at index 1. The first
	/// ID in the level list keeps its stats, while campaigns and missions are still unlocked in
	/// full.
	/// </summary>
	public static void UnlockAllmostAll(bool saveGame)
	{
		List<string> levelIDs = Singleton<Game>.Instance.GetGameData().GetLevelDataIDsList(false);
		for (int i = 1; i < levelIDs.Count; i++)
		{
			LevelStats stats = GameDataManager.GetLevelStats(levelIDs[i]);
			stats.UpdateTimeMicroseconds(300000000L);
			stats.SetMedalAchieved(LevelStats.TimeMedal.MedalGold);
			stats._insightXp = LevelStats.MAX_INSIGHT_LEVEL * LevelStats.TRYS_PERLEVEL;
			stats._insightXpLastValue = stats._insightXp;
			stats.SetCollectibleFound();
		}

		GameData gameData = Singleton<Game>.Instance.GetGameData();

		for (int j = 0; j < gameData.campaigns.Count; j++)
		{
			if (GameDataManager.campaignStats.ContainsKey(gameData.campaigns[j].campaignID))
			{
				GameDataManager.campaignStats[gameData.campaigns[j].campaignID]._campaignUnlocked = true;
				GameDataManager.campaignStats[gameData.campaigns[j].campaignID].SetFarthestMission(gameData.campaigns[j].missionData.Count - 1, true);
			}
			for (int i = 0; i < gameData.campaigns[j].missionData.Count; i++)
			{
				if (GameDataManager.missionStats.ContainsKey(gameData.campaigns[j].missionData[i].missionID))
				{
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].UnlockArchive();
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].SetMissionInProgress(false);
					GameDataManager.missionStats[gameData.campaigns[j].missionData[i].missionID].SetFarthestLevel(gameData.campaigns[j].missionData[i].levels.Count - 1, false);
				}
			}
		}
		GameDataManager.saveData.gameCompleted = true;
		if (saveGame)
		{
			GameDataManager.SaveGame();
		}
	}

	public static void DeleteSave()
	{
		GameDataManager.DeleteSaveGameData(true);
	}

	public static void DeleteSaveAndLevelRush()
	{
		GameDataManager.DeleteSaveAndLevelRushData();
	}

	public static void WinLevel()
	{
		// A null RM.mechController is treated as not being in a level, and all three win commands
		// share this check.
		if (RM.mechController != null)
		{
			GameConsole.CloseConsole();
			// The bool selects between the two debug win calls: false here and true in
			// WinLevelDev.
			Singleton<Game>.Instance.OnLevelWin_FROMDEBUG(false);
		}
		else
		{
			Debug.LogError("Not ingame, can't win level");
		}
	}

	public static void WinLevelDev()
	{
		if (RM.mechController != null)
		{
			GameConsole.CloseConsole();
			Singleton<Game>.Instance.OnLevelWin_FROMDEBUG(true);
		}
		else
		{
			Debug.LogError("Not ingame, can't win level");
		}
	}

	public static void WinLevelMedal(int medal)
	{
		if (RM.mechController != null)
		{
			GameConsole.CloseConsole();
			// Calls the regular OnLevelWin rather than OnLevelWin_FROMDEBUG.
			Singleton<Game>.Instance.OnLevelWin();
		}
		else
		{
			Debug.LogError("Not ingame, can't win level");
		}
	}

	public static void TeleportPlayer(string teleportGoal)
	{
		PlayerTeleport.TeleportToID(teleportGoal, false);
	}

	public static void Level(string levelID)
	{
		Singleton<Game>.Instance.PlayLevel(levelID, false);
	}

	public static void LevelList()
	{
		Debug.Log(Singleton<Game>.Instance.GetGameData().GetLevelDataIDs());
	}

	public static void ToggleSavingAllowed(bool newVal)
	{
		savingAllowed = newVal;
		Debug.Log("Saving Allowed: " + newVal);
	}

	public static void MouseSensitivity(float sensitivity)
	{
		// Preferences are saved first, and then every MouseLook found in the loaded scenes calls
		// LoadPrefs.
		GameDataManager.prefs.mouseSensitivity = sensitivity;
		GameDataManager.SavePrefs();
		MouseLook[] allLook = GameObject.FindObjectsOfType<MouseLook>();
		for (int i = 0; i < allLook.Length; i++)
		{
			allLook[i].LoadPrefs();
		}
	}

	public static void JoystickSensitivity(float sensitivity)
	{
	}

	public static void Kill()
	{
		// Outside a level, when there is no mechController, nothing happens and nothing is logged.
		if (RM.mechController != null)
		{
			GameConsole.CloseConsole();
			RM.mechController.Die();
		}
	}
}
