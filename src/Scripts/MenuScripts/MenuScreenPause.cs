/*
 * Chooses which pause-menu buttons appear for the current level, and handles the
 * mission-completion path. OnSetVisible resets two buttons and then branches on hub, level rush,
 * no-quit levels, and the remaining story, standalone and archive cases. Only after that does it
 * call the base show. CompleteMission loads the dialogue scene and plays the after-level
 * conversation. When that ends, OnEndingDialogueComplete records mission progress and loads the
 * mission-complete scene. Both paths resolve the after-level dialogue the same way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using ATL;
using I2.Loc;

public class MenuScreenPause : MenuScreen
{
	public GameObject _buttonReturnToHub;
	public GameObject _buttonRestartLevel;
	public GameObject _buttonArchive;
	public GameObject _buttonShop;
	public GameObject _buttonRestartLevelRush;
	public GameObject _buttonPlayNextLevel;
	public GameObject _buttonCompleteMission;
	

	public override void OnSetVisible( bool animate )
	{
		// reset all buttons
		_buttonRestartLevelRush.SetActive(false);
		_buttonPlayNextLevel.SetActive(false);

		// special case for returning to hub from hub
		if ( Game.Instance.GetCurrentLevelType() == LevelData.LevelType.Hub )
		{
			_buttonShop.SetActive(false);
			_buttonArchive.SetActive(false);
			_buttonReturnToHub.SetActive(false);
			_buttonRestartLevel.SetActive(false);
			_buttonCompleteMission.SetActive(false);
		}
		else
		{
			// special case for level rush
			if ( LevelRush.IsLevelRush() )
			{
				_buttonShop.SetActive(false);
				_buttonArchive.SetActive(false);
				_buttonReturnToHub.SetActive(false);
				// During hell rush only the rush restart is offered; the single-level restart
				// stays hidden.
				_buttonRestartLevel.SetActive(!LevelRush.IsHellRush());
				_buttonCompleteMission.SetActive(false);
				_buttonRestartLevelRush.SetActive(true);
			}
			// special case for levels where the player can't quit
			else if ( Game.Instance.GetCurrentLevel() != null && Game.Instance.GetCurrentLevel().preventsPlayerFromQuitting )
			{
				_buttonShop.SetActive(false);
				_buttonArchive.SetActive(false);
				_buttonReturnToHub.SetActive(false);
				_buttonRestartLevel.SetActive(true);
				_buttonCompleteMission.SetActive(false);
			}
			else
			{
				_buttonCompleteMission.SetActive(false);
				// default show settings
				_buttonRestartLevel.SetActive(true);

				// visibility for returning to hub
				if ( GameDataManager.GetFarthestMission() > -1 )
				{
					_buttonReturnToHub.SetActive(true);
				}
				else
				{
					_buttonReturnToHub.SetActive(false);
				}

				LevelData currentLevel = Game.Instance.GetCurrentLevel();
				
				// special case for last level
				if ( currentLevel != null && (currentLevel.isFinalLevel || currentLevel.levelID == "TUT_ORIGIN") && !Game.Instance.IsLevelPlayedFromArchive() )
				{
					_buttonPlayNextLevel.SetActive(false);
					_buttonCompleteMission.SetActive(false);
					_buttonShop.SetActive(false);
					_buttonArchive.SetActive(false);

				}
				// show correct buttons if the player has come here from the archive
				else if ( Game.Instance.GetIsCurrentLevelStandalone() )
				{
					if ( Game.Instance.GetCurrentLevel() != null && Game.Instance.GetCurrentLevel().isSidequest )
					{
						_buttonShop.SetActive(true);
						_buttonArchive.SetActive(false);
					}
					else
					{
						_buttonShop.SetActive(false);
						_buttonArchive.SetActive(true);
						_buttonPlayNextLevel.SetActive(Game.Instance.GetIsNextArchiveLevelUnlocked());
					}
				}
				// normal case where the player is in this level from the main game, so advancing to the next mission consists not of going to the hub but actually playing the next level
				else if ( !Game.Instance.IsLevelPlayedFromArchive() )
				{

					// find the dialogue after this level and determine if it has been completed
					GameData gameData = Game.Instance.GetGameData();
					LevelStats levelStats = gameData.GetLevelStats( Game.Instance.GetCurrentLevel().levelID );

					bool completeMissionButtonShown = false;


					// find the after level dialogue
					var levelData = Game.Instance.GetCurrentLevel();
					var levelInformation = gameData.GetLevelInformation(levelData);
					string afterLevelDialogue = levelData.conversationAfterLevel;
					if(levelInformation != null)
					{
						var missionData = gameData.GetMission( levelInformation.missionID );
						// The first mission dialogue for this level index that plays after the
						// level overrides the level's own conversationAfterLevel. If none matches,
						// the level's value stays.
						for(int i = 0; i < missionData.missionDialogues.Count; ++i)
						{
							if(missionData.missionDialogues[i].levelIndex == levelInformation.levelIndex && missionData.missionDialogues[i].playBeforeLevel == false)
							{
								afterLevelDialogue = missionData.missionDialogues[i].dialogueID;
								break;
							}
						}
					}

					// Complete Mission appears only for the last level of its mission. The level
					// must be completed, an after-level dialogue must exist, and that conversation
					// must not yet be completed.
					if ( !LevelRush.IsLevelRush() && afterLevelDialogue != "" && levelInformation != null && levelInformation.order == LevelInformation.Order.LastLevel && levelStats.GetCompleted() && !levelStats.HasCompletedConversationAfter() )
					{
						completeMissionButtonShown = true;
						_buttonCompleteMission.SetActive(true);
					}
					// Otherwise a completed level offers Play Next, so the two buttons are never
					// shown together in this branch.
					if (!completeMissionButtonShown)
					{
						// show button for playing the next level
						if ( GameDataManager.GetLevelStats( Game.Instance.GetCurrentLevel().levelID ).GetCompleted() )
						{
							Debug.Log("Story level. Showing Play Next button.");
							_buttonPlayNextLevel.SetActive(true);
						}
					}

					_buttonShop.SetActive(false);
					_buttonArchive.SetActive(false);
				}
				else
				{
					_buttonShop.SetActive(false);
					_buttonArchive.SetActive(false);
				}		
			}
		}

		// execute base code
		base.OnSetVisible(animate);
	}


	public void CompleteMission()
	{
		StartCoroutine(CompleteMission_Co());
	}

	public IEnumerator CompleteMission_Co()
	{
		GameData gameData = Game.Instance.GetGameData();

		var levelData = Game.Instance.GetCurrentLevel();
		var levelInformation = gameData.GetLevelInformation(levelData);
		string afterLevelDialogue = levelData.conversationAfterLevel;
		if(levelInformation != null)
		{
			var missionData = gameData.GetMission( levelInformation.missionID );
			for(int i = 0; i < missionData.missionDialogues.Count; ++i)
			{
				if(missionData.missionDialogues[i].levelIndex == levelInformation.levelIndex && missionData.missionDialogues[i].playBeforeLevel == false)
				{
					afterLevelDialogue = missionData.missionDialogues[i].dialogueID;
					break;
				}
			}
		}

		// The dialogue ID is resolved from the current level before the scene switch. The yield
		// gives LoadScene a frame to take effect before the dialogue is started.
		SceneManager.LoadScene("DialogueScene");
		yield return 0;

		Debug.Log("This level has a conversation after you play: " + afterLevelDialogue);


		// Input and a timescale of 1 are restored before the dialogue plays.
		// OnEndingDialogueComplete is the callback run when the dialogue ends.
		RM.acceptInput = true;
		RM.time.SetTargetTimescale(1.0f, true);
		MainMenu.Instance().PlayDialogue(afterLevelDialogue, OnEndingDialogueComplete);

	}

	/// <summary>
	/// Marks the level's after-conversation as completed and advances the campaign's farthest
	/// mission. It also clears the in-progress hub variable and mission flag, sets the farthest
	/// level and unlocks the mission archive. Finally it stops music, clears the menu state and
	/// loads the mission-complete scene.
	/// </summary>
	public void OnEndingDialogueComplete()
	{
		MainMenu.Instance().OnDialogueEnd();

		LevelData levelData = Game.Instance.GetCurrentLevel();
		var levelStatsAfter = GameDataManager.GetLevelStats( levelData.levelID );
		levelStatsAfter.SetHasCompletedConversationAfter(true);
		LevelInformation levelInformation = Game.Instance.GetGameData().GetLevelInformation(levelData);
		GameDataManager.campaignStats[levelInformation.campaignID].SetFarthestMission(levelInformation.mission, true);
		GameDataManager.SetHubVariable("MISSION_IN_PROGRESS", 0);
		GameDataManager.missionStats[levelInformation.missionID].SetMissionInProgress(false);
		GameDataManager.missionStats[levelInformation.missionID].SetFarthestLevel(levelInformation.levelIndex, false);
		GameDataManager.missionStats[levelInformation.missionID].UnlockArchive();
		Audio.Instance.StopMusic();

		MainMenu.Instance().SetState(MainMenu.State.None, true, true);
		SceneManager.LoadScene("MissionCompleteScene");
	}
}
