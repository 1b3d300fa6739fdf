/*
 * Starts the already configured level rush by stopping music, clearing stats, then playing its
 * current mission.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MenuScreenLevelRushTutorial : MenuScreen
{
	public void OnPressStart()
	{
		StartLevelRush();
	}

	void StartLevelRush()
	{
		Singleton<Audio>.Instance.StopMusic();
		LevelRush.ClearLevelRushStats();
		LevelRush.PlayCurrentLevelRushMission();
	}
}
