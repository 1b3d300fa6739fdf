/*
 * Fills a completion and stats screen. The static CalculateStats reads GameData and actor
 * relationship levels into shared static fields, which LoadStats and GetGlobalCompletionPercentage
 * then read, so it must run before they are used. LoadStats writes each text field only if it is
 * assigned. The player's leaderboard rank arrives later through LeaderboardPlayerStatsCallback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenGlobalNeonScore : MenuScreen
{
	/// <summary>
	/// The stats callback is registered before SetModeGlobalNeonScore is called; the ranking text
	/// stays empty until that callback runs.
	/// </summary>
	public override void OnSetVisible(bool animate)
	{
		this._firstNavElement = Singleton<BackButtonAccessor>.Instance.BackButton.gameObject;
		base.OnSetVisible(animate);
		this.LoadStats();
		Achievements.Sync100PercentAchievement(true);
		this._leaderboardsRef.SetLeaderboardStatsCallback(new Leaderboards.LeaderboardStats(this.LeaderboardPlayerStatsCallback));
		this._leaderboardsRef.SetModeGlobalNeonScore(false);
	}

	/// <summary>
	/// Recomputes on every call, so the result always reflects the current save data.
	/// </summary>
	public static float GetGlobalCompletionPercentage()
	{
		MenuScreenGlobalNeonScore.CalculateStats();
		return MenuScreenGlobalNeonScore.globalCompletionPercentage;
	}

	private void LoadStats()
	{
		MenuScreenGlobalNeonScore.CalculateStats();
		GameData gameData = Singleton<Game>.Instance.GetGameData();
		if (this.aceMedalCount != null)
		{
			int[] medalData = gameData.GetMedalData();
			// Counts are cumulative: index 4 counts aces, so gold is [3]+[4], silver adds [2], and
			// bronze adds [1]. For example, with medalData [_,2,3,1,4], the labels read 4, 5, 8
			// and 10 over the level count.
			this.aceMedalCount.text = medalData[4].ToString() + "/" + Singleton<Game>.Instance.GetGameData().GetNumLevels(true, false).ToString();
			this.goldMedalCount.text = (medalData[3] + medalData[4]).ToString() + "/" + Singleton<Game>.Instance.GetGameData().GetNumLevels(true, false).ToString();
			this.silverMedalCount.text = (medalData[2] + medalData[3] + medalData[4]).ToString() + "/" + Singleton<Game>.Instance.GetGameData().GetNumLevels(true, false).ToString();
			this.bronzeMedalCount.text = (medalData[1] + medalData[2] + medalData[3] + medalData[4]).ToString() + "/" + Singleton<Game>.Instance.GetGameData().GetNumLevels(true, false).ToString();
		}
		if (this.redRelationshipLevel != null && this.redActorDisplay != null)
		{
			ActorData redActor = Singleton<Game>.Instance.GetDialogueData().GetActor("Red");
			// The maximum level is the length of the XP table minus one; for example, 6 entries
			// give "/5". The current level uses the display's forced actor ID, while the maximum
			// uses the actor looked up by name.
			this.redRelationshipLevel.text = GameDataManager.GetRelationshipLevel(this.redActorDisplay.forceDisplayActor.ID).ToString() + "/" + (redActor.relationshipData.relationshipXP.Length - 1).ToString();
		}
		if (this.yellowRelationshipLevel != null && this.yellowActorDisplay != null)
		{
			ActorData yellowActor = Singleton<Game>.Instance.GetDialogueData().GetActor("Yellow");
			this.yellowRelationshipLevel.text = GameDataManager.GetRelationshipLevel(this.yellowActorDisplay.forceDisplayActor.ID).ToString() + "/" + (yellowActor.relationshipData.relationshipXP.Length - 1).ToString();
		}
		if (this.violetRelationshipLevel != null && this.violetActorDisplay != null)
		{
			ActorData violetActor = Singleton<Game>.Instance.GetDialogueData().GetActor("Violet");
			this.violetRelationshipLevel.text = GameDataManager.GetRelationshipLevel(this.violetActorDisplay.forceDisplayActor.ID).ToString() + "/" + (violetActor.relationshipData.relationshipXP.Length - 1).ToString();
		}
		if (this.razRelationshipLevel != null && this.razActorDisplay != null)
		{
			ActorData razActor = Singleton<Game>.Instance.GetDialogueData().GetActor("Raz");
			this.razRelationshipLevel.text = GameDataManager.GetRelationshipLevel(this.razActorDisplay.forceDisplayActor.ID).ToString() + "/" + (razActor.relationshipData.relationshipXP.Length - 1).ToString();
		}
		if (this.mikeyRelationshipLevel != null && this.mikeyActorDisplay != null)
		{
			ActorData mikeyActor = Singleton<Game>.Instance.GetDialogueData().GetActor("Mikey");
			this.mikeyRelationshipLevel.text = GameDataManager.GetRelationshipLevel(this.mikeyActorDisplay.forceDisplayActor.ID).ToString() + "/" + (mikeyActor.relationshipData.relationshipXP.Length - 1).ToString();
		}
		if (this.crystalsCount != null)
		{
			int[] collectibleData = gameData.GetCollectibleData();
			// Index 0 is the number collected and index 1 the total.
			this.crystalsCount.text = collectibleData[0].ToString() + "/" + collectibleData[1].ToString();
		}
		if (this.aggregateTimer != null)
		{
			// The aggregate is stored in centiseconds and converted to microseconds before
			// formatting.
			this.aggregateTimer.text = Game.GetTimerFormatted(Utils.ConvertCentisecondsToMicroseconds(MenuScreenGlobalNeonScore.parsedAggregateTimeCentiseconds));
		}
		if (this.levelsCompletionPercentage != null)
		{
			// Despite the field name, this shows completed over total levels rather than a
			// percentage. It uses different GetNumLevels arguments from those in the medal labels.
			this.levelsCompletionPercentage.text = Singleton<Game>.Instance.GetGameData().GetNumLevelsCompeleted(false).ToString() + "/" + Singleton<Game>.Instance.GetGameData().GetNumLevels(true, true).ToString();
		}
		if (this.ranking != null)
		{
			// The rank starts empty, with the loading text shown. The username starts as the
			// default and is replaced only when the leaderboard returns one.
			this.ranking.text = "";
			this.ranking.transform.parent.gameObject.SetActive(true);
			this.loadingRankText.gameObject.SetActive(true);
			this.userName.text = MenuScreenGlobalNeonScore.defaultUsername;
			string username;
			if (this._leaderboardsRef.GetUsername(out username))
			{
				this.userName.text = username;
			}
		}
		if (this.gameCompletionPercentage != null)
		{
			// "F2" keeps two decimals, so 70 shows as "70.00%".
			this.gameCompletionPercentage.text = MenuScreenGlobalNeonScore.globalCompletionPercentage.ToString("F2") + "%";
		}
		this.SetupNavigation();
	}

	private void SetupNavigation()
	{
		// Navigation is a struct, so it is copied, changed and assigned back; each listed button's
		// Down goes to the back button.
		foreach (Button button in this._buttonsToSetupNav)
		{
			Selectable selectable = button;
			Navigation navigation = selectable.navigation;
			navigation.selectOnDown = Singleton<BackButtonAccessor>.Instance.BackButton;
			selectable.navigation = navigation;
		}
	}

	/// <summary>
	/// Weights are levels 0.5, collectibles 0.15, relationships 0.15 and medals 0.2, summing to 1,
	/// clamped and scaled to 100. For example, 0.8, 0.5, 0.6 and 0.675 give 0.4 + 0.075 + 0.09 +
	/// 0.135 = 0.7, shown as 70.
	/// </summary>
	public static void CalculateStats()
	{
		GameData gameData = Singleton<Game>.Instance.GetGameData();
		int[] medalData = gameData.GetMedalData();
		int[] collectibleData = gameData.GetCollectibleData();
		int scoreLevelCount;
		int globalNeonScore = gameData.GetGlobalNeonScore(out scoreLevelCount);
		MenuScreenGlobalNeonScore.parsedAggregateTimeCentiseconds = gameData.GetParsedGlobalNeonScore(globalNeonScore, scoreLevelCount);
		float numLevels = (float)gameData.GetNumLevels(true, false);
		MenuScreenGlobalNeonScore.levelCompletionPercentage = (float)gameData.GetNumLevelsCompeleted(true) / numLevels;
		float collectiblePercentage = 0f;
		// With no collectibles in total, this part counts as 0 instead of dividing by zero.
		if (collectibleData[1] > 0)
		{
			collectiblePercentage = (float)collectibleData[0] / (float)collectibleData[1];
		}
		// Medals score bronze 1 up to ace 4, with a maximum of 4 per level. For example, 10 levels
		// with medalData [_,2,3,1,4] give (2+6+3+16)/40 = 0.675.
		int maxMedalPoints = gameData.GetNumLevels(true, false) * 4;
		MenuScreenGlobalNeonScore.medalCompletionPercentage = (float)(medalData[1] + medalData[2] * 2 + medalData[3] * 3 + medalData[4] * 4) / (float)maxMedalPoints;
		int relationshipLevels = 0;
		int maxRelationshipLevels = 0;
		// A running sum over six actors, including Green, which has no label in LoadStats. Each
		// actor adds its level, and its XP table length minus one, to the maximum.
		ActorData actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Red");
		int levelsWithRed = relationshipLevels + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Yellow");
		int levelsWithYellow = levelsWithRed + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Violet");
		int levelsWithViolet = levelsWithYellow + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Raz");
		int levelsWithRaz = levelsWithViolet + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Mikey");
		int levelsWithMikey = levelsWithRaz + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		actor = Singleton<Game>.Instance.GetDialogueData().GetActor("Green");
		int levelsWithGreen = levelsWithMikey + GameDataManager.GetRelationshipLevel(actor.ID);
		maxRelationshipLevels += actor.relationshipData.relationshipXP.Length - 1;
		float relationshipPercentage = (float)levelsWithGreen / (float)maxRelationshipLevels;
		MenuScreenGlobalNeonScore.globalCompletionPercentage = Mathf.Clamp01(MenuScreenGlobalNeonScore.levelCompletionPercentage * 0.5f + collectiblePercentage * 0.15f + relationshipPercentage * 0.15f + MenuScreenGlobalNeonScore.medalCompletionPercentage * 0.2f) * 100f;
	}

	/// <summary>
	/// On success, shows "#" and the rank and hides the loading text. On failure, hides the rank's
	/// parent and keeps the loading text shown.
	/// </summary>
	public void LeaderboardPlayerStatsCallback(bool success, int rankingValue)
	{
		if (success)
		{
			this.ranking.text = "#" + rankingValue.ToString();
			this.loadingRankText.gameObject.SetActive(false);
			return;
		}
		this.ranking.transform.parent.gameObject.SetActive(false);
		this.loadingRankText.gameObject.SetActive(true);
	}

	public Leaderboards _leaderboardsRef;

	public TextMeshProUGUI userName;

	public TextMeshProUGUI ranking;

	public TextMeshProUGUI loadingRankText;

	public TextMeshProUGUI gameCompletionPercentage;

	public TextMeshProUGUI levelsCompletionPercentage;

	public TextMeshProUGUI aggregateTimer;

	public TextMeshProUGUI aceMedalCount;

	public TextMeshProUGUI goldMedalCount;

	public TextMeshProUGUI silverMedalCount;

	public TextMeshProUGUI bronzeMedalCount;

	public TextMeshProUGUI crystalsCount;

	public MenuActorDisplay yellowActorDisplay;

	public TextMeshProUGUI yellowRelationshipLevel;

	public MenuActorDisplay redActorDisplay;

	public TextMeshProUGUI redRelationshipLevel;

	public MenuActorDisplay violetActorDisplay;

	public TextMeshProUGUI violetRelationshipLevel;

	public MenuActorDisplay razActorDisplay;

	public TextMeshProUGUI razRelationshipLevel;

	public MenuActorDisplay mikeyActorDisplay;

	public TextMeshProUGUI mikeyRelationshipLevel;

	/// <summary>
	/// Shared results written by CalculateStats and read by LoadStats and
	/// GetGlobalCompletionPercentage.
	/// </summary>
	private static float globalCompletionPercentage = 0f;

	private static float levelCompletionPercentage = 0f;

	private static float medalCompletionPercentage = 0f;

	/// <summary>
	/// Aggregate time in centiseconds, from GetParsedGlobalNeonScore.
	/// </summary>
	private static int parsedAggregateTimeCentiseconds = 0;

	private static float globalCompletion_levels = 0.5f;

	private static float globalCompletion_medals = 0.25f;

	private static float globalCompletion_collectibles = 0.25f;

	/// <summary>
	/// Shown until the leaderboard provides a username.
	/// </summary>
	private static string defaultUsername = "Neon White";

	/// <summary>
	/// Buttons whose Down navigation SetupNavigation points at the back button.
	/// </summary>
	public List<Button> _buttonsToSetupNav;
}
