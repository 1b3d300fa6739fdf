/*
 * Drives a resource bar that shows money, lore currency, gold medals, the neon rank and the
 * current main objective. The panel starts hidden and is initialised once the game has finished
 * initialising, either at once or through the completion event. Every frame while it is visible,
 * the shown money counts toward the saved sidequest balance, and the bar is re-parented to one of
 * two anchors depending on the menu state. An override objective key, when set, replaces the
 * objective worked out from story progress; it is also written into the current campaign's stats,
 * so Initialize can restore it later. RefreshInfo rebuilds the rank, resources and objectives
 * together.
 */
using UnityEngine;
using TMPro;

public class MenuResourcesDisplay : MonoBehaviour
{
	//CONVERSIONS
	private const string TEXT_MONEY      = "$";
    private const string TEXT_GOLD_MEDALS= "Collect Gold Medals: ";

	//LORE ICON SYNBOL
	private const string TEXT_LORE_MONEY = "";	
	private const string TEXT_BULLET	= "";
    private const string MikeyNeedsQuestHUBVar = "MIKEY_NEEDS_QUEST";



    public GameObject        panel;
    public TextMeshProUGUI   textMoney;
    public TextMeshProUGUI   textLore;
    public TextMeshProUGUI   textMedals;
    public RectTransform	 anchor_REF;
	public RectTransform 	 anchor_FULL;
	public RectTransform	 resourcesRect;

    public GameObject		 panelMainQuests;
    public TorvaBexLocalizedText  textMainQuests_Localized;
    public TextMeshProUGUI   textMainQuests;

    public GameObject        panelOptionalQuests;
	public TextMeshProUGUI   textOptionalQuests;

	public MenuNeonRankDisplay rankDisplay;
    public Color optionalCompletionTextColor;

    /// <summary>
    /// Money units the counter moves per second; at 50 fps a frame lasts 0.02 s, so it moves
    /// RoundToInt(0.02 × 300) = 6 per frame.
    /// </summary>
    float moneyUpdatePerSecond = 300f;



    /// <summary>
    /// Null means no override; otherwise it holds a localization key that RefreshMainObjective
    /// shows instead of the story objective.
    /// </summary>
    string overrideObjective;

	/// <summary>
	/// Animated value shown on screen, which trails the saved balance until UpdateMoneyDisplay
	/// catches it up.
	/// </summary>
	int moneyDisplayed;

	
    void Start()
    {
        SetVisible(false);

        if (!Game.Instance.Initialized)
        {
            // If initialisation is still running, Initialize is deferred to the completion event
            // so campaign data is available when it reads it.
            Game.Instance.OnInitializationComplete += Initialize;
        }
        else
        {
            Initialize();
        }

	}

    void Initialize()
    {
        // A saved override objective for the current campaign is restored before the first refresh
        // so the objective text shows it straight away.
        CampaignStats cs = GameDataManager.campaignStats[Game.Instance.GetGameData().GetCurrentCampaign().campaignID];
        if (cs.DoesOverrideObjectiveExist())
        {
            overrideObjective = cs.GetOverrideObjectiveString();
           
        }
        RefreshInfo();

    }

    void Update()
    {
        if (panel.activeSelf)
        {
            UpdateMoneyDisplay();

           
			// During LocationMapTransition the parent is left as it is; Map and Pause use the full
			// anchor and every other state uses the reference anchor, with localPosition zeroed so
			// the bar sits exactly on the chosen anchor.
			if (MainMenu.Instance().GetCurrentState() != MainMenu.State.LocationMapTransition)
			{
				if (MainMenu.Instance().GetCurrentState () == MainMenu.State.Map ||
		    	    MainMenu.Instance().GetCurrentState () == MainMenu.State.Pause)
				{
					resourcesRect.SetParent (anchor_FULL);
					resourcesRect.localPosition = Vector3.zero;
				}
			else
			{
				resourcesRect.SetParent (anchor_REF);
				resourcesRect.localPosition = Vector3.zero;
			}
		}


		}
    }
    
	//
	// SetVisible
	// ---------------------------------------------
	/// <summary>
	/// Sets the visible.
	/// </summary>
	/// <param name="visible">If set to <c>true</c> visible.</param>
	/// ---------------------------------------------
    public void SetVisible(bool visible)
    {
		// Info is rebuilt only when the panel becomes visible, and hiding it skips the refresh.
		panel.SetActive(visible);

		if (visible)
		{
			RefreshInfo();
		}
    }

	//
	// OnDataLoaded
	// ---------------------------------------------
	/// <summary>
	/// Raises the data loaded event.
	/// </summary>
	/// ---------------------------------------------
	public void OnDataLoaded()
	{
		// Snaps the counter to the loaded balance so it does not count up from a stale value after
		// loading.
		moneyDisplayed = GameDataManager.saveData.GetMoneySidequest ();
	}

	//
	// SetOverrideObjective
	// ---------------------------------------------
	/// <summary>
	/// Update objective UI with new objective strings
	/// </summary>
	/// <param name="newObjectiveString">New objective string.</param>
	/// ---------------------------------------------
	public void SetOverrideObjective(string newObjectiveString)
    {
        overrideObjective = newObjectiveString;
        RefreshInfo();
        // Stored in campaign stats as well as locally, so Initialize brings it back for this
        // campaign.
        GameDataManager.campaignStats[Game.Instance.GetGameData().GetCurrentCampaign().campaignID].SetOverrideObjective(newObjectiveString);
    }

    public void ClearOverrideObjective()
    {
        overrideObjective = null;
        RefreshInfo();
        GameDataManager.campaignStats[Game.Instance.GetGameData().GetCurrentCampaign().campaignID].ClearOverrideObjective();
    }

	//
	// UpdateInfo
	// ---------------------------------------------
	/// <summary>
	/// Updates the info.
	/// </summary>
	/// ---------------------------------------------
#pragma warning disable 618
    public void RefreshInfo()
	{
        rankDisplay.Refresh();
		RefreshResources();
		RefreshMainObjective();
		RefreshOptionalObjective();
	}

	//
	// UpdateMoneyDisplay
	// ---------------------------------------------
	/// <summary>
	/// Updates the money display based on MoneyUpdatePerSecond
	/// </summary>
	/// ---------------------------------------------
	private void UpdateMoneyDisplay()
	{
		//CHECK FOR UPDATES
		int realMoney = GameDataManager.saveData.GetMoneySidequest ();

		// When the values already match, nothing is redrawn.
		if (moneyDisplayed == realMoney)
		{
			return;
		}

		//UPDATE	
		if (moneyDisplayed < realMoney)
		{		
			//ADD
			moneyDisplayed += Mathf.RoundToInt (Time.deltaTime * moneyUpdatePerSecond);

			// The step is clamped so the counter never overshoots: shown 1000, real 1003, a step
			// of 6 gives 1006, which is cut back to 1003.
			if (moneyDisplayed > realMoney)
			{
				moneyDisplayed = realMoney;
			}		
		}
		else if (moneyDisplayed > realMoney)
		{
			//SUBTRACT
			moneyDisplayed -= Mathf.RoundToInt (Time.deltaTime * moneyUpdatePerSecond);

			// The same clamp applies when counting down, so spending money ends exactly on the new
			// balance.
			if (moneyDisplayed < realMoney)
			{
				moneyDisplayed = realMoney;
			}	
		}

		//REFRESH
		RefreshResources ();


	}

	//
	// RefreshResources
	// ---------------------------------------------
	/// <summary>
	/// Refreshes the resources.
	/// </summary>
	/// ---------------------------------------------
	private void RefreshResources()
	{
		// The one string is reused for the money, lore and medal texts in turn.
		string _text = "";

		//MONEY
        _text += TEXT_MONEY + moneyDisplayed.ToString();
        textMoney.text = _text;

		//LORE
		_text = GameDataManager.saveData.GetMoneyLore().ToString() ?? "";


        textLore.text = _text;

		//MEDALS
        GameData game = Game.Instance.GetGameData();
        _text = game.GetGoldMedals().ToString();

        textMedals.text = _text;
	}


    private void RefreshMainObjective()
    {
        // Once the game is completed, the main objective panel is hidden and no objective is
        // worked out.
        if (GameDataManager.saveData.gameCompleted)
        {
            panelMainQuests.SetActive(false);
            return;
        }
        panelMainQuests.SetActive(true);
        GameData game = Game.Instance.GetGameData();
        StoryStatus storyStat = game.GetStoryStatus();
        // An override objective takes precedence over every story status.
        if (overrideObjective != null)
        {
            textMainQuests_Localized.SetKey(overrideObjective);
            return;
        }
        
        
        if (storyStat == StoryStatus.MissionInProgress)
        {
            textMainQuests_Localized.SetKey("Interface/OBJECTIVE_COMPELTEMISSION");
        }
        else if (storyStat == StoryStatus.NoMission)
        {
            int medalsNeeded = GameDataManager.GetMedalsRequiredForNextMission();
            
            // On M_MISSION2, while the hub variable for the completed Gabby mission is still 0,
            // the player is sent to talk to Mikey before any medal goal is shown.
            if (game.GetCurrentStoryMission(false) == "M_MISSION2" && GameDataManager.GetHubVariable("main.HCA_gabby_mission_completed_repeating") == 0)
            {
                Debug.Log("Special objective, go to mikey the first time!");
                textMainQuests_Localized.SetKey("Interface/OBJECTIVE_TALKTOMIKEY");
            }
            else if (medalsNeeded > 0)
            {
                // The "[{0}]" placeholder is replaced with the medal count, for example 3 when
                // three more gold medals are needed.
                textMainQuests_Localized.SetKey("Interface/OBJECTIVE_RANK", new TorvaBexReplacementPair("[{0}]", medalsNeeded));

            }
			else
			{
                textMainQuests_Localized.SetKey("Interface/OBJECTIVE_TALKTOMIKEY");
            }
        }
        else if (storyStat == StoryStatus.MissionComplete)
        {
            textMainQuests_Localized.SetKey("Interface/OBJECTIVE_TALKTOMIKEY");
        }
        else
        {
            // For any other status the objective key is left as it was and only an error is
            // logged.
            Debug.LogError("ERROR NO QUEST");
        }
    }
	
	private void RefreshOptionalObjective()
	{
		string _text = "";
        GameData game = Game.Instance.GetGameData();
        StoryStatus storyStat = game.GetStoryStatus();
        // Whichever way this condition goes, the optional quest panel ends up hidden and its text
        // empty.
        if (overrideObjective == null && storyStat == StoryStatus.NoMission && game.IsArchiveUnlockedForPreviousMission() && game.GetMission(game.GetCurrentStoryMission(false)).medalsRequired > 0 && GameDataManager.GetHubVariable(MikeyNeedsQuestHUBVar) == 0)
        {
            panelOptionalQuests.SetActive(false);
        }
        else
        {
            //NO OPTIONAL HINTS ATM
            panelOptionalQuests.SetActive(false);
        }

        textOptionalQuests.text = _text;

	}
}
