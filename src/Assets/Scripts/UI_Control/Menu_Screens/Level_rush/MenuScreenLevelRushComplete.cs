/*
 * Shows the end of a level rush. Failed must be called before the screen is shown to get the
 * failure layout. Otherwise OnSetVisible records completion, then shows the time, rush name and
 * leaderboard from the completed stats. The flag is cleared after each showing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MenuScreenLevelRushComplete : MenuScreen 
{
	public Leaderboards _leaderboardsRef;

	public TorvaBexLocalizedText _rushName;

	public TextMeshProUGUI timeText;
	public TextMeshProUGUI bestTimeText;
	public GameObject clearedText;

	bool failed;

	public void Failed()
	{
		failed = true;
	}

	public override void OnSetVisible(bool animate)
	{
		base.OnSetVisible(animate);

		if (!failed)
		{ 
			// Called before the completed stats and stored rush data are read below.
			LevelRush.OnLevelRushComplete();
			clearedText.SetActive(true);

			LevelRushStats stats = LevelRush.GetCompletedLevelRushStats();
			LevelRushData data = LevelRush.GetLevelRushDataByType(stats.levelRushType);

			// Shown when the stored best for the played mode is not greater than the current time.
			// For example, a best of 50,000,000 µs with a current time of 60,000,000 shows it, and
			// a best of 70,000,000 hides it.
			bestTimeText.gameObject.SetActive(!((stats.heavenRush ? data.bestTime_HeavenMicroseconds : data.bestTime_HellMicroseconds) > stats.currentTimerMicroseconds));

			timeText.gameObject.SetActive(true);
			timeText.text = Game.GetTimerFormatted(stats.currentTimerMicroseconds);

			_rushName.gameObject.SetActive(true);
			if (stats.levelRushType == LevelRush.LevelRushType.WhiteRush)
			{
				_rushName.SetKey(stats.heavenRush ? "Interface/LEVELRUSH_14_WHITE_TITLE_HEAVEN" : "Interface/LEVELRUSH_13_WHITE_TITLE_HELL");
			}
			else if (stats.levelRushType == LevelRush.LevelRushType.RedRush)
			{
				_rushName.SetKey(stats.heavenRush ? "Interface/LEVELRUSH_10_RED_TITLE_HEAVEN" : "Interface/LEVELRUSH_09_RED_TITLE_HELL");
			}
			else if (stats.levelRushType == LevelRush.LevelRushType.VioletRush)
			{
				_rushName.SetKey(stats.heavenRush ? "Interface/LEVELRUSH_22_VIOLET_TITLE_HEAVEN" : "Interface/LEVELRUSH_21_VIOLET_TITLE_HELL");
			}
			else if (stats.levelRushType == LevelRush.LevelRushType.YellowRush)
			{
				_rushName.SetKey(stats.heavenRush ? "Interface/LEVELRUSH_18_YELLOW_TITLE_HEAVEN" : "Interface/LEVELRUSH_17_YELLOW_TITLE_HELL");
			}
			else if (stats.levelRushType == LevelRush.LevelRushType.MikeyRush)
			{
				_rushName.SetKey(stats.heavenRush ? "Interface/LEVELRUSH_26_MIKEY_TITLE_HEAVEN" : "Interface/LEVELRUSH_25_MIKEY_TITLE_HELL");
			}

			Achievements.SyncLevelRushAchievements(true);

			_leaderboardsRef.gameObject.SetActive(true);
			_leaderboardsRef.SetModeLevelRush(LevelRush.GetCurrentLevelRushType(), false, !LevelRush.IsHellRush(), false);
		}
		else
		{
			clearedText.SetActive(false);
			bestTimeText.gameObject.SetActive(false);
			_leaderboardsRef.gameObject.SetActive(false);
			_rushName.gameObject.SetActive(false);
			timeText.gameObject.SetActive(false);
		}
		failed = false;
	}

	public void OnBackButtonPressed()
	{
		// Unpauses without a state change and ends the rush, then quits to the title with the
		// level rush menu state.
		MainMenu.Instance().PauseGameNoStateChange(false);
		LevelRush.OnQuitLevelRush();
		Singleton<Game>.Instance.QuitToTitle(MainMenu.State.LevelRush);
	}

	public void OnRestartButtonPressed()
	{
		// Restarts the same rush. Unlike the selection screen it skips SetLevelRush, reusing the
		// type and mode already set.
		Singleton<Audio>.Instance.StopMusic();
		LevelRush.ClearLevelRushStats();
		LevelRush.PlayCurrentLevelRushMission();
	}

}
