/*
 * Runs a leaderboard panel. A mode setter (SetLevel, SetModeLevelRush or SetModeGlobalNeonScore)
 * clears the shown rows, disables navigation and shows a loading message. It then either uploads a
 * score first or goes straight to setting up the board through LeaderboardIntegrationSteam. The
 * setup callback (OnLeaderboardFound or OnLeaderboardLoaded) either shows a message or requests a
 * page centred on the user's rank, and rows come back later through DisplayScores_AsyncRecieve.
 * Public setters supply the rankings and counts that paging depends on, while friendsFilter and
 * highestRanking decide which count applies and which page the arrows move from.
 */
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Leaderboards : MonoBehaviour
{
	/// <summary>
	/// Signature of the one-shot callback fired when a board finishes setting up: the success flag
	/// and the value of userRanking at that moment.
	/// </summary>
	public delegate void LeaderboardStats(bool success, int rankingValue);
	
    public GameObject scoreObject;
    public Transform scoreHolderTransform;
    /// <summary>
    /// Row objects for the current page; ClearScores destroys every one of them before a new page
    /// or a message is shown.
    /// </summary>
    private List<GameObject> createdScores = new List<GameObject>();
    /// <summary>
    /// Page size, also used for centring on the user and as the step for the arrow buttons.
    /// </summary>
    public int simultaneousScoreCount = 10;
    /// <summary>
    /// Both rankings stay -1 until set from outside; a -1 centre still works because the start rank
    /// is clamped to 1.
    /// </summary>
    private int userRanking = -1;
    private int userFriendRanking = -1;
    private string userName = "";
    /// <summary>
    /// Rank of the first row of the last received page, or -1 before any page arrives;
    /// UpdateButtons disables all navigation while it is negative.
    /// </summary>
    private int highestRanking = -1;
    /// <summary>
    /// Counts stay 10000 until set; they clamp start ranks and decide when the end and right-arrow
    /// buttons turn off.
    /// </summary>
    private int scoreCountGlobal = 10000;
    private int scoreCountFriends = 10000;
    public Image bg;
    public Sprite bgGlobal;
    public Sprite bgFriends;
    public Button startButton;
    public Button leftArrowButton;
    public Button userButton;
    public Button rightArrowButton;
    public Button endButton;
    public Button globalButton;
    public TorvaBexLocalizedText globalButtonTextLocalised;
    public Button friendsButton;
    public TorvaBexLocalizedText friendsButtonTextLocalised;
    public GameObject messageHolder;
    public TextMeshProUGUI messageText;
    public TorvaBexLocalizedText messageText_Localized;
    public string loadingMessage = "Interface/LEADERBOARD_LOADING";
    public string offlineMessage = "Interface/LEADERBOARD_NOTCONNECTED";
    public string errorMessage = "Interface/LEADERBOARD_ERROR";
    public string noscoresMessage = "Interface/LEADERBOARD_NOSCORES";
    public string belowInsightLevel = "Interface/LEADERBOARD_GLOBALINSIGHT";
    public string connectionRequiresInputMessage = "Interface/LEADERBOARDS_CONNECT_PROMPT";
    public string globalButtonMessage = "Interface/LEADERBOARD_GLOBAL";
    public string friendsButtonMessage = "Interface/LEADERBOARD_FRIENDS";
    /// <summary>
    /// True shows the friends board; the setup callbacks force it true when the default friends
    /// list is saved, when there are no level stats, or when insight is below 4.
    /// </summary>
    private bool friendsFilter = false;
    /// <summary>
    /// Together with currentLevelData and m_levelRushType this records which board is active, so
    /// OnConnectToLeaderboardsPressed can repeat the request.
    /// </summary>
    private bool globalNeonRankings = false;
    private LevelRush.LevelRushType m_levelRushType;
    private bool m_levelRushIsHeavenRush;
    /// <summary>
    /// Set by Refresh so that OnGUI runs UpdateButtons one more time.
    /// </summary>
    private bool needsGUIRefresh = false;
    private LeaderboardStats LeaderboardStatsCallback;
	/// <summary>
	/// Kept so a connection retry repeats the same upload-or-just-fetch choice.
	/// </summary>
	private bool lastSetLevelJustRequestingScores = true;
	private LevelData currentLevelData = null;
	/// <summary>
	/// True only after a setup callback reports success; while false, OnGUI and
	/// DisplayScores_AsyncMakeRequest keep the controls disabled.
	/// </summary>
	private bool leaderboardsLoaded = false;
	private bool _connectionRequiresInput;
	private TorvaBexReplacementPair _connectionRequiresInputReplacementPair;
    
	private void OnGUI()
	{
		// Deferred second refresh, run once and then cleared.
		if (needsGUIRefresh)
		{
			UpdateButtons();
			needsGUIRefresh = false;
		}
		
		// While no board has loaded, any filter tab that became interactable is switched off
		// again, along with the nav buttons.
		if (globalButton.interactable || friendsButton.interactable) {
			if (!leaderboardsLoaded) {
				DisableAllButtons();
				return;				
			}
		}
	}
	
    void OnEnable()
    {
        // The button text is localised first and then read back, so the input glyph returned by
        // GameInput is prefixed to the freshly localised label. The glyph is sized to the font
        // size truncated to int.
        Refresh();
        
        globalButtonTextLocalised.SetKey(globalButtonMessage);
		string globalButtonText = globalButtonTextLocalised.textMeshProUGUI.text;
		globalButtonTextLocalised.textMeshProUGUI.text = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.MenuTabLeft, (int) globalButtonTextLocalised.textMeshProUGUI.fontSize) + " " + globalButtonText;

        friendsButtonTextLocalised.SetKey(friendsButtonMessage);
		string friendsButtonText = friendsButtonTextLocalised.textMeshProUGUI.text;
		friendsButtonTextLocalised.textMeshProUGUI.text = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.MenuTabRight, (int) friendsButtonTextLocalised.textMeshProUGUI.fontSize) + " " + friendsButtonText;
    }
	
	public void Refresh()
	{
		// Updates the buttons now and flags OnGUI to update them again.
		UpdateButtons();
		needsGUIRefresh = true;
	}

    //Ranking
    public int GetUserRanking()
    {
        return userRanking;
    }

    public void SetUserRanking(int newRanking)
    {
        userRanking = newRanking;
    }

    public void SetFriendUserRanking(int newRanking)
    {
        userFriendRanking = newRanking;
    }

    public void SetUsername(string newName)
    {
        userName = newName;
    }

    public int GetScoreCountGlobal()
    {
        return scoreCountGlobal;
    }

    public void SetScoreCountGlobal(int newCount)
    {
        scoreCountGlobal = newCount;
    }
    
    public int GetScoreCountFriends()
    {
        return scoreCountFriends;
    }

    public void SetScoreCountFriends(int newCount)
    {
        scoreCountFriends = newCount;
    }

    public void SetLeaderboardStatsCallback(LeaderboardStats newCallback)
    {
    	// A second set logs an error but still replaces the callback.
    	if (LeaderboardStatsCallback != null) {
    		Debug.LogError("Attempting to double-set LeaderboardStatsCallback");
    	}
        LeaderboardStatsCallback = newCallback;
    }

    public bool GetUsername(out string userName)
    {
        // The out value is cleared, then filled by the integration, whose return value is passed
        // on.
        userName = "";
        return LeaderboardIntegrationSteam.GetUsername(out userName);        
    }
    
    public void SetModeLevelRush(LevelRush.LevelRushType levelRushType, bool justRequestingScores, bool heavenRush, bool isResultOfConnectionInput = false)
    {
    	// Clearing currentLevelData and globalNeonRankings makes the retry logic and the row
    	// marking treat this request as level rush.
    	currentLevelData = null;
    	globalNeonRankings = false;
    	ClearScores();
        DisableAllButtons(true);

        ShowMessage(loadingMessage);
        m_levelRushType = levelRushType;
        m_levelRushIsHeavenRush = heavenRush;
        leaderboardsLoaded = false;
        // When scores must be uploaded first, the upload callback performs the setup; either way,
        // setup completion lands in OnLeaderboardLoaded.
        if (!justRequestingScores)
     	{
	        //Do initial `score upload` for the levelrush score, on completion download scores
	        LeaderboardIntegrationSteam.UploadScore_LevelRush(levelRushType, heavenRush, this, OnLeaderboard_LevelRush_Uploaded);
     	} else {
	        LeaderboardIntegrationSteam.SetupLeaderboardForLevelRush(this, levelRushType, heavenRush, OnLeaderboardLoaded);
     	}
    }

    private void OnLeaderboard_LevelRush_Uploaded(bool result, bool offline = false)
    {
        // Ignores the upload result and offline flag, so the board is always set up even after a
        // failed upload.
        LeaderboardIntegrationSteam.SetupLeaderboardForLevelRush(this, m_levelRushType, m_levelRushIsHeavenRush, OnLeaderboardLoaded);
    }
    
    public void SetModeGlobalNeonScore(bool isResultOfConnectionInput = false)
    {
    	currentLevelData = null;
    	m_levelRushType = LevelRush.LevelRushType.None;
        globalNeonRankings = true;
    	ClearScores();
        DisableAllButtons(true);

        ShowMessage(loadingMessage);

        leaderboardsLoaded = false;
        // This mode always uploads before fetching, and completion goes through
        // OnLeaderboardFound.
        LeaderboardIntegrationSteam.UploadScore_GlobalNeonRank(this, OnLeaderboard_NeonRanking_Uploaded);
    }

    private void OnLeaderboard_NeonRanking_Uploaded(bool result, bool offline = false)
    {
        LeaderboardIntegrationSteam.SetupLeaderboardForGlobalRankings(this, OnLeaderboardFound);
    }

    public void SetLevel(LevelData newData, bool justRequestingScores, bool isResultOfConnectionInput = false)
    {
        // Both the level and the request kind are stored so OnConnectToLeaderboardsPressed can
        // replay them.
        currentLevelData = newData;
        lastSetLevelJustRequestingScores = justRequestingScores;
        LevelStats currentLevelStats = null;
        if (currentLevelData != null)
        {
            currentLevelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(currentLevelData.levelID);
        }
        if (currentLevelStats != null)
        {
            // An insight level below 4 switches to the friends board before anything is requested.
            if (currentLevelStats.GetInsightLevel() < 4)
            {
                friendsFilter = true;
            }
        }
        ClearScores();
        DisableAllButtons(true);

        ShowMessage(loadingMessage);
        globalNeonRankings = false;
		m_levelRushType = LevelRush.LevelRushType.None;
    	
    	leaderboardsLoaded = false;
        if (!justRequestingScores)
     	{
	        //Do initial `score upload` for the level, on completion download scores
	        LeaderboardIntegrationSteam.UploadScore(newData, this, OnLeaderboardUploaded);
     	} else {
     		LeaderboardIntegrationSteam.SetupLeaderboardForLevel(newData,this, OnLeaderboardFound);
     	}
    }

    private void OnLeaderboardUploaded(bool result, bool offline = false)
    {
        // Setup runs whatever the upload result was.
        LeaderboardIntegrationSteam.SetupLeaderboardForLevel(currentLevelData, this, OnLeaderboardFound);
    }

    private void OnLeaderboardFound(bool result, bool offline = false)
    {
        // Leaderboards count as loaded only on success; a failure keeps paging requests from being
        // sent.
        leaderboardsLoaded = result;
        if (LeaderboardStatsCallback != null) {
            // The callback is cleared after its first call, so it reports only the first completed
            // setup.
            LeaderboardStatsCallback(result, userRanking);
            // Only call this once!
            LeaderboardStatsCallback = null;
        }
        
        LevelStats currentLevelStats = null;
        if (currentLevelData != null)
        {
            currentLevelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(currentLevelData.levelID);
        }
        bool currentLevelStatsFound = currentLevelStats != null;

        // In global neon mode currentLevelData is null, so currentLevelStats is null and this mode
        // always ends up on the friends board.
        if (GameDataManager.saveData._defaultFriendsList || currentLevelStats == null || currentLevelStats.GetInsightLevel() < 4)
        {
            friendsFilter = true;
        }
        
        // Failure, or an empty friends board, ends in a message with no rows instead of a page
        // request.
        if (result == false || (friendsFilter && scoreCountFriends == 0) || (!friendsFilter && currentLevelStatsFound && currentLevelStats.GetInsightLevel() < 4))
        {
            ClearScores();
            globalNeonRankings = false;
            
            if (!friendsFilter && currentLevelStatsFound && currentLevelStats.GetInsightLevel() < 4)
            {
                ShowMessage(belowInsightLevel);
            } else {
                // A successful setup with nothing to show gives the no-scores message; a failure
                // shows the offline or error message depending on the flag.
                if (result)
                {
                    ShowMessage(noscoresMessage);
                } else
                {
                    ShowMessage(offline ? offlineMessage : errorMessage);                    
                }
            }
		
            DisableAllButtons(true);
            // Filter tabs are refreshed only after a successful setup.
            if (result)
            {
            	UpdateFilterButtons();
            }
        } else
        {
            DisplayNearbyScores2();
        }
    }
    
    private void DisplayNearbyScores2()
    {
        // Example: rank 37 with a page of 10 gives 37 - (11 / 2) = 37 - 5 = 32, so ranks 32 to 41
        // are requested and the user is the sixth row.
        int centeringScore = friendsFilter ? userFriendRanking : userRanking;
        int downloadStart = centeringScore - ((simultaneousScoreCount + 1) / 2);
        DisplayScores_AsyncMakeRequest(downloadStart);
    }

    private void DisplayScores_AsyncMakeRequest(int startRank)
    {
        // Without a loaded board, only the buttons are refreshed; because leaderboardsLoaded is
        // false, that disables them.
        if (!leaderboardsLoaded) {
            UpdateButtons();
            return;
        }
        int scoreCount = friendsFilter ? scoreCountFriends : scoreCountGlobal;
        // The lower clamp runs before the upper one, so with a count of 0 the start ends at 0.
        // Example: a count of 25 and a start of 30 becomes 25, then asks for 25 to 34.
        if (startRank <= 0)
        {
            startRank = 1;
        }
        if (startRank > scoreCount)
        {
            startRank = scoreCount;
        }

        // Inclusive end rank, so exactly simultaneousScoreCount ranks are asked for.
        int endRank = startRank + (simultaneousScoreCount - 1);

        ShowMessage(loadingMessage);
        UpdateButtons();
        // No result here; the rows arrive later through DisplayScores_AsyncRecieve.
        LeaderboardIntegrationSteam.DownloadEntries(startRank, endRank, friendsFilter, globalNeonRankings);
    }
    
    //Recieve scores
    public void DisplayScores_AsyncRecieve(ScoreData[] scoreDatas, bool atleastOneEntry = true)
    {
        // With no entries, the previous rows and highestRanking are left as they were and only the
        // message is hidden.
        if (atleastOneEntry == false)
        {
            HideMessage();
            UpdateButtons();
            return;
        }

        // The first entry's rank becomes the page anchor that the arrow buttons and the edge
        // checks use.
        highestRanking = scoreDatas[0]._ranking;

        HideMessage();
        ClearScores();
        for (int i = 0; i < scoreDatas.Length; i++)
        {
            // Uninitialised entries are skipped, so a page can hold fewer rows than requested.
            if (scoreDatas[i]._init)
            {
                GameObject obj = Instantiate(scoreObject, scoreHolderTransform);
                var scoreScript = obj.GetComponent<LeaderboardScore>();
                scoreScript.SetScore(scoreDatas[i]);

                // The new-best marker applies only on per-level boards, where currentLevelData is
                // set and indexes GameDataManager.levelStats.
                if (scoreDatas[i]._userScore && !globalNeonRankings && m_levelRushType == LevelRush.LevelRushType.None)
                {
                	if (GameDataManager.levelStats[currentLevelData.levelID].IsNewBest())
                	{
                    	scoreScript.SetNewBestScore(scoreDatas[i]);
                	}
                }

                createdScores.Add(obj);
            }
        }

        UpdateButtons();
    }

    private void OnLeaderboardLoaded(bool result, bool offline = false)
    {
    	// Level rush completion path: the same as OnLeaderboardFound except that it checks the
    	// active filter's count, so an empty global board also gets the no-scores message.
    	leaderboardsLoaded = result;
        if (LeaderboardStatsCallback != null) {
            LeaderboardStatsCallback(result, userRanking);
            // Only call this once!
            LeaderboardStatsCallback = null;
        }

        LevelStats currentLevelStats = null;
        if (currentLevelData != null)
        {
            currentLevelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(currentLevelData.levelID);
        }
        bool currentLevelStatsFound = currentLevelStats != null;

        // Level rush leaves currentLevelData null, so this also always selects the friends board.
        if (GameDataManager.saveData._defaultFriendsList || currentLevelStats == null || currentLevelStats.GetInsightLevel() < 4)
        {
            friendsFilter = true;
        }
        
        int scoreCount = (friendsFilter ? scoreCountFriends : scoreCountGlobal);
        if (result == false || scoreCount == 0 || (!friendsFilter && currentLevelStatsFound && currentLevelStats.GetInsightLevel() < 4))
        {
            ClearScores();
            if (!friendsFilter && currentLevelStatsFound && currentLevelStats.GetInsightLevel() < 4)
            {
                ShowMessage(belowInsightLevel);
            } else {
                if (result)
                {
                    ShowMessage(noscoresMessage);
                } else
                {
                    ShowMessage(offline ? offlineMessage : errorMessage);                    
                }
            }
		
            DisableAllButtons(true);
            if (result)
            {
            	UpdateFilterButtons();
            }
        } else
        {
            // The message is hidden before the request, which then shows the loading message
            // again.
            HideMessage();
            DisplayNearbyScores2();
        }
    }

    //Message
    public void ShowMessage(string message)
    {
        messageHolder.SetActive(true);
        // The argument is a localisation key, not display text.
        messageText_Localized.SetKey(message);
    }
	
    public void ShowMessage(string message, params TorvaBexReplacementPair[] replacementPairs)
    {
        messageHolder.SetActive(true);
        messageText_Localized.SetKey(message, replacementPairs);
    }

    public void HideMessage()
    {
        messageHolder.SetActive(false);
        // The text is cleared directly as well as hiding the holder.
        messageText.text = "";
    }

    public static string GetLeaderboardNameForLevelData(LevelData dataRef)
    {
        // A level's board name is its levelID unchanged.
        return dataRef.levelID;
    }
    
    //GUI
    public void OnGlobalButtonPressed()
    {
    	// Does nothing when the global board is already shown. The saved preference and the filter
    	// change before the checks below, so a blocked switch still leaves the global tab
    	// selected, with a message and no rows.
    	if (!friendsFilter) {
    		return;
    	}
    	GameDataManager.saveData._defaultFriendsList = false;
        friendsFilter = false;
        LevelStats currentLevelStats = null;
        if (currentLevelData != null)
        {
            currentLevelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(currentLevelData.levelID);
        }
        if (currentLevelStats != null)
        {
            // Global rankings of a level need insight 4 or more.
            if (currentLevelStats.GetInsightLevel() < 4)
            {
                ShowMessage(belowInsightLevel);
                DisableAllButtons(true);
                UpdateFilterButtons();
                ClearScores();
                return;
            }
        }
        
        if (scoreCountGlobal <= 0)
        {
            ShowMessage(noscoresMessage);
            DisableAllButtons(true);
            UpdateFilterButtons();
            ClearScores();
            return;
        }

        HideMessage();
        DisplayNearbyScores2();
    }

    public void OnFriendsButtonPressed()
    {
    	// Does nothing when the friends board is already shown; otherwise it saves friends as the
    	// default board.
    	if (friendsFilter) {
    		return;
    	}
    	GameDataManager.saveData._defaultFriendsList = true;
        friendsFilter = true;
        if (scoreCountFriends <= 0)
        {
            ShowMessage(noscoresMessage);
            DisableAllButtons(true);
            UpdateFilterButtons();
            ClearScores();
            return;
        }
        HideMessage();
        DisplayNearbyScores2();
    }

    public void OnLeftArrowPressed()
    {
        // Example: from a page starting at 32 with 10 rows it requests 22; from 5 it requests -5,
        // which is clamped to 1.
        DisplayScores_AsyncMakeRequest(highestRanking - simultaneousScoreCount);
    }

    public void OnRightArrowPressed()
    {
        // Example: 32 becomes 42; a start beyond the count is clamped to the count.
        DisplayScores_AsyncMakeRequest(highestRanking + simultaneousScoreCount);
    }

    public void OnUserButtonPressed()
    {
        DisplayNearbyScores2();
    }

    public void OnFirstPageButtonPressed()
    {
        DisplayScores_AsyncMakeRequest(1);
    }

    public void OnLastPageButtonPressed()
    {
        int scoreCount = (friendsFilter ? scoreCountFriends : scoreCountGlobal);
        // Example: a count of 25 and a page of 10 give 16, which shows 16 to 25. A count of 4
        // gives -5, which is clamped to 1.
        int downloadStart = (scoreCount-simultaneousScoreCount)+1; // last onscreen code index = first onscreen code index + simultaneousScoreCount - 1
        DisplayScores_AsyncMakeRequest(downloadStart);
    }

	public void OnConnectToLeaderboardsPressed()
	{
		// Only acts while connection input is required; then it replays the last request, with a
		// level taking priority over neon and level rush modes.
		if (!_connectionRequiresInput) {
			return;
		}
		
		if (currentLevelData != null)
		{
			SetLevel(currentLevelData, lastSetLevelJustRequestingScores, true);
			return;
		}
    	if (globalNeonRankings) {
			SetModeGlobalNeonScore(true);
			return;
		}
		if (!(m_levelRushType == LevelRush.LevelRushType.None)) {
			SetModeLevelRush(m_levelRushType, m_levelRushIsHeavenRush, true);
			return;
		}
	}

	private ScoreData GetScoreDataAtRank(int ranking) {
		return LeaderboardIntegrationSteam.GetScoreDataAtGlobalRank(ranking, friendsFilter, globalNeonRankings);
	}
	
	/// <summary>
	/// Ordered left-to-right list of the nav buttons that are currently interactable, rebuilt by
	/// UpdateButtons.
	/// </summary>
	private List<Button> _activeLeaderboardNavButtons = new List<Button>();

	//GUI Helpers
    private void UpdateButtons()
    {
        // Everything is enabled first, then the first-page and last-page edges turn off the
        // buttons that would leave the range.
        endButton.interactable = true;
        startButton.interactable = true;
        leftArrowButton.interactable = true;
        rightArrowButton.interactable = true;
        int scoreCount = (friendsFilter ? scoreCountFriends : scoreCountGlobal);
        userButton.interactable = scoreCount > 0;
        
        var selectedObj = EventSystem.current.currentSelectedGameObject;
        if (highestRanking <= 1)
        {
            // Focus moves to the user button before the buttons are disabled, so a controller
            // selection is not left on a disabled button.
            if (selectedObj == startButton.gameObject || selectedObj == leftArrowButton.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(userButton.gameObject);
            }
            startButton.interactable = false;
            leftArrowButton.interactable = false;
        }
        // Example: a page starting at 16 with 10 rows and a count of 25 gives 16 + 9 = 25, which
        // reaches the end, so end and right turn off.
        if (highestRanking + simultaneousScoreCount - 1 >= scoreCount)
        {
            if (selectedObj == endButton.gameObject || selectedObj == rightArrowButton.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(userButton.gameObject);
            }
            endButton.interactable = false;
            rightArrowButton.interactable = false;
        }
		
		//Nav Setup	        
        UpdateFilterButtons();
        // Before any page has arrived, or while unloaded, every nav button is off;
        // DisableAllButtons also redoes the filter tabs.
        if (highestRanking < 0 || !leaderboardsLoaded)
        {
            DisableAllButtons(true);
        }
		_activeLeaderboardNavButtons.Clear();
		if (startButton.interactable)
	    {
			_activeLeaderboardNavButtons.Add(startButton);
		}
		if (leftArrowButton.interactable)
	    {
			_activeLeaderboardNavButtons.Add(leftArrowButton);
		}
		if (userButton.interactable)
	    {
			_activeLeaderboardNavButtons.Add(userButton);
		}
		if (rightArrowButton.interactable)
	    {
		    _activeLeaderboardNavButtons.Add(rightArrowButton);
	    }
	    if (endButton.interactable)
	    {
		    _activeLeaderboardNavButtons.Add(endButton);
		}
		
		RefreshButtonNavigation();
    }
    
    private void RefreshButtonNavigation() {
		// Links neighbouring active buttons left and right. The first one's left target is copied
		// from startButton's, and the last one's right is null. Buttons that are not active keep
		// their old links.
		int leaderboardNavButtonCount = _activeLeaderboardNavButtons.Count;
		for (int i = 0; i < leaderboardNavButtonCount; i++) {			
			Button navButton = _activeLeaderboardNavButtons[i];			
			var navigation = navButton.navigation;
			if (i == 0) {
				navigation.selectOnLeft  = startButton.navigation.selectOnLeft;
				navigation.selectOnRight = (i > leaderboardNavButtonCount-2) ? null : _activeLeaderboardNavButtons[i + 1];
			} else {
				navigation.selectOnLeft  = (i <= 0) ? null : _activeLeaderboardNavButtons[i - 1];
				navigation.selectOnRight = (i > leaderboardNavButtonCount-2) ? null : _activeLeaderboardNavButtons[i + 1];
			}
			
			navButton.navigation = navigation;
		}
    }

    private void UpdateFilterButtons()
    {
        // The tab of the board being shown is disabled and the other is enabled. Both colour
        // blocks come from globalButton's, and the background sprite follows the filter.
        if (friendsFilter)
        {
            globalButton.interactable = true;
            friendsButton.interactable = false;
            ColorBlock cb = globalButton.colors;
            cb.normalColor = Color.black;
            globalButton.colors = cb;
            cb.normalColor = Color.white;
            cb.disabledColor = Color.white;
            friendsButton.colors = cb;
            bg.sprite = bgFriends;
        }
        else
        {
            globalButton.interactable = false;
            friendsButton.interactable = true;
            ColorBlock cb = globalButton.colors;
            cb.normalColor = Color.white;
            cb.disabledColor = Color.white;
            globalButton.colors = cb;
            cb.normalColor = Color.black;
            friendsButton.colors = cb;
            bg.sprite = bgGlobal;
        }
    }

    private void DisableAllButtons(bool disableModeTabs = true)
    {
        EventSystem eventSys = EventSystem.current;

        // If focus is on any nav button, or on the tab about to be disabled, it moves to the tab
        // that stays enabled.
        bool isClear = false;
        isClear |= eventSys.currentSelectedGameObject == endButton.gameObject;
        isClear |= eventSys.currentSelectedGameObject == userButton.gameObject;
        isClear |= eventSys.currentSelectedGameObject == startButton.gameObject;
        isClear |= eventSys.currentSelectedGameObject == leftArrowButton.gameObject;
        isClear |= eventSys.currentSelectedGameObject == rightArrowButton.gameObject;

        endButton.interactable = false;
        userButton.interactable = false;
        startButton.interactable = false;
        leftArrowButton.interactable = false;
        rightArrowButton.interactable = false;
        if (friendsFilter)
        {
            isClear |= eventSys.currentSelectedGameObject == friendsButton.gameObject;
            globalButton.interactable = true;
            friendsButton.interactable = false;
            if (isClear)
            {
                eventSys.SetSelectedGameObject(globalButton.gameObject);
            }            
            ColorBlock cb = globalButton.colors;
            cb.normalColor = Color.black;
            globalButton.colors = cb;
            cb.normalColor = Color.white;
            cb.disabledColor = Color.white;
            friendsButton.colors = cb;
            bg.sprite = bgFriends;
        }
        else
        {
            isClear |= eventSys.currentSelectedGameObject == globalButton.gameObject;
            globalButton.interactable = false;
            friendsButton.interactable = true;
            if (isClear)
            {
                eventSys.SetSelectedGameObject(friendsButton.gameObject);
            }            
            ColorBlock cb = globalButton.colors;
            cb.normalColor = Color.white;
            cb.disabledColor = Color.white;
            globalButton.colors = cb;
            cb.normalColor = Color.black;
            friendsButton.colors = cb;
            bg.sprite = bgGlobal;
        }
    }

    private void ClearScores()
    {
        for (int i = 0; i < createdScores.Count; i++)
        {
            // Destroy is deferred by Unity, so the objects go at the end of the frame while the
            // list is emptied at once.
            Object.Destroy(createdScores[i]);
        }
        createdScores.Clear();
    }
	
	void Update() {
		// The leaderboard action retries the connection only while input is required.
		if (_connectionRequiresInput && Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Leaderboards, GameInput.InputType.Menu)) {
			OnConnectToLeaderboardsPressed();
		}
		
		if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.MenuTabLeft, GameInput.InputType.Menu)) {
			// If focus is on the tab about to be disabled, it moves to the other tab before
			// switching.
			if (EventSystem.current.currentSelectedGameObject == globalButton.gameObject) {
				EventSystem.current.SetSelectedGameObject(friendsButton.gameObject);
			}
			OnGlobalButtonPressed();
			// Returning here stops both tab inputs from acting in the same frame.
			return;
		}
		
		if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.MenuTabRight, GameInput.InputType.Menu)) {
			if (EventSystem.current.currentSelectedGameObject == friendsButton.gameObject) {
				EventSystem.current.SetSelectedGameObject(globalButton.gameObject);
			}
			OnFriendsButtonPressed();
		}
	}
}
