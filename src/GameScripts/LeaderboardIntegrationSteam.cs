/*
 * Drives Steam leaderboard reads and score uploads for per-level boards, level-rush boards and one
 * global-ranking board, using Steamworks async call results and reporting to a Leaderboards object
 * and a one-shot completion callback. A setup call finds or creates the board.
 * OnFoundLevelLeaderboardForInitalLevelSetup then starts two downloads at once, the user's own
 * entry and the friends list, and OnLoadComplete2 runs when the second of them sets its flag. The
 * kind of request lives in shared static fields that score decoding and uploads read later, so
 * those fields are set before the board lookup starts. A level-rush or global-ranking setup that
 * arrives mid-load is held and replayed by a coroutine after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public static class LeaderboardIntegrationSteam
{
    /// <summary>
    /// Receives whether the load or upload succeeded; offline is passed as true only on the paths
    /// where Steam is not initialized.
    /// </summary>
    public delegate void LeaderboardLoadedCallback(bool result, bool offline = false);

    /// <summary>
    /// Each setup or upload entry point replaces this, and it is cleared when it is invoked, so
    /// each stored callback fires at most once.
    /// </summary>
    public static LeaderboardLoadedCallback onLeaderboardLoadingCompleteCallback = null;
    /// <summary>
    /// True from the start of a setup or upload until OnLoadComplete2 or the upload result. While
    /// it is true, level-rush and global-ranking setups are queued instead of started.
    /// </summary>
    static bool loadingLeaderboard = false;

    /// <summary>
    /// Non-null while ProcessNextRequest is waiting. It is cleared before the queued request runs,
    /// so that request is not queued a second time.
    /// </summary>
    static Coroutine currentRequestRoutine = null;
    /// <summary>
    /// Holds only the latest pending request. A second queued request replaces the first, and the
    /// first one's callback is not kept anywhere else.
    /// </summary>
    static LeaderboardRequest? nextRequest = null;

    /// <summary>
    /// Non-null only for per-level boards; GetLevelScoreData uses it to decode scores and medals.
    /// </summary>
    private static LevelData currentLevelData = null;
    static bool globalNeonRankingsRequest = false;
    /// <summary>
    /// None unless a level-rush board is active. When entries are decoded it is checked before
    /// globalNeonRankingsRequest.
    /// </summary>
    static LevelRush.LevelRushType m_levelRushType = LevelRush.LevelRushType.None;
    static bool m_levelRushHeaven = false;

    /// <summary>
    /// These two flags join the two parallel downloads. The user-ranking callback sets the first
    /// and the friends callback sets the second, and each callback finishes the load only if the
    /// other flag is already set.
    /// </summary>
    static bool globalScoresLoaded = false;
    static bool friendsScoresLoaded = false;

    /// <summary>
    /// Seconds of real time that ProcessNextRequest waits before replaying a queued request.
    /// </summary>
    static float neededRequestDifferential = 1.0f;
    static float lastRequestTime = -1.0f;
    /// <summary>
    /// The user's global rank before the last upload that changed the score, or -1. It is shown
    /// only on the user's own row in global lists.
    /// </summary>
    static int previousUserRanking = -1;

    static string globalNeonRankingsLeaderboardName = "GlobalNeonRankings";
    /// <summary>
    /// Indexed by LevelRush.GetIndexFromRushType, and a suffix is appended to form the board name.
    /// For example, index 1 with heavenRush false gives RedRush_hell.
    /// </summary>
    static string[] levelRushLeaderboardNames = new string[]
    {
        "HeavenRush",
        "RedRush",
        "VioletRush",
        "YellowRush",
        "MikeyRush"
    };
    static string noLivesLevelRushLeaderboardName = "NoLivesLevelRush";

    /// <summary>
    /// Handle of the board found most recently by either the setup or the upload lookup; later
    /// range downloads and uploads use it.
    /// </summary>
    static SteamLeaderboard_t currentLeaderboard;
    /// <summary>
    /// Entry sets from the last global-range download and the last friends download.
    /// GetScoreDataAtGlobalRank reads rows from them by zero-based index.
    /// </summary>
    static SteamLeaderboardEntries_t currentLeaderboardEntriesGlobal;
    static SteamLeaderboardEntries_t currentLeaderboardEntriesFriends;
    /// <summary>
    /// Each CallResult routes a completed Steam async call to the handler it is created with in
    /// Initialize.
    /// </summary>
    static CallResult<LeaderboardScoresDownloaded_t> leaderboardScoreDownloadFriendsResult = null;
    static CallResult<LeaderboardScoresDownloaded_t> userRankingFoundIntialLevelSetupResult = null;
    static CallResult<LeaderboardFindResult_t> foundLevelLeaderboardForInitalLevelSetupResult = null;
    static CallResult<LeaderboardScoresDownloaded_t> leaderboardScoreDownloadGlobalResult2 = null;
    static CallResult<LeaderboardFindResult_t> findLeaderboardForUpload = null;
    static CallResult<LeaderboardScoreUploaded_t> leaderboardScoreUploadedResult2 = null;

    static CallResult<LeaderboardScoresDownloaded_t> levelrush_LeaderboardScoreDownloadFriendsResult = null;
    static CallResult<LeaderboardScoresDownloaded_t> levelrush_UserRankingFoundIntialLevelSetupResult = null;
    static CallResult<LeaderboardFindResult_t> levelrush_FoundLevelLeaderboardForInitalLevelSetupResult = null;
    static CallResult<LeaderboardScoresDownloaded_t> levelrush_LeaderboardScoreDownloadGlobalResult2 = null;


    static bool initialized = false;
    /// <summary>
    /// Creates the six CallResults on first use. The setup and upload entry points call it before
    /// issuing any Steam call, so the handlers exist before Set is called on them.
    /// </summary>
    static void Initialize()
    {
        initialized = true;

        leaderboardScoreDownloadFriendsResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresFriendsDownloaded);
        foundLevelLeaderboardForInitalLevelSetupResult = CallResult<LeaderboardFindResult_t>.Create(OnFoundLevelLeaderboardForInitalLevelSetup);
        userRankingFoundIntialLevelSetupResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnUserRankingFoundIntialLevelSetup);
        leaderboardScoreDownloadGlobalResult2 = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoreDownloadGlobalResult2);
        findLeaderboardForUpload = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboardForUpload);
        leaderboardScoreUploadedResult2 = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded2);
    }

    /// <summary>
    /// Resets the user's Steam stats; the false argument leaves achievements alone. It does nothing
    /// when Steam is not initialized.
    /// </summary>
    public static void ClearAllScores()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        SteamUserStats.ResetAllStats(false);
    }

    /// <summary>
    /// Returns false with an empty name when Steam is not initialized; otherwise it returns the
    /// persona name of the signed-in user.
    /// </summary>
    public static bool GetUsername(out string userName)
    {
        userName = "";

        if (!SteamManager.Initialized)
        {
            return false;
        }

        userName = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
        return true;
    }

    /// <summary>
    /// Reads one row from the last downloaded global or friends entry set. globalRank is one-based,
    /// so rank 1 reads index 0. In friends mode the row's position in the friends list is reported
    /// as its rank; otherwise Steam's global rank is used. readValue, the result of the read, is
    /// passed as the last ScoreData argument.
    /// </summary>
    public static ScoreData GetScoreDataAtGlobalRank(int globalRank, bool friendsOnly, bool globalNeonRanking)
    {
        if (!SteamManager.Initialized)
        {
            return new ScoreData();
        }

        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();
        // A single detail slot. For rush and global boards it returns the value that
        // OnFindLeaderboardForUpload sent as the entry's detail.
        int[] details = new int[1];
        bool readValue = false;
        if (friendsOnly)
        {
            readValue = SteamUserStats.GetDownloadedLeaderboardEntry(
                currentLeaderboardEntriesFriends, globalRank - 1, out leaderboardEntry, details, details.Length);
        }
        else
        {
            readValue = SteamUserStats.GetDownloadedLeaderboardEntry(
                currentLeaderboardEntriesGlobal, globalRank - 1, out leaderboardEntry, details, details.Length);
        }

        int scoreMilliseconds = 0;
        int mins = -1;
        int secs = -1;
        int medalToDisplay = -1;

        // The decode order matters: a rush type wins over the global flag. Only per-level boards
        // produce a medal, so medalToDisplay stays -1 for the other kinds.
        if (m_levelRushType != LevelRush.LevelRushType.None)
        {
            LeaderboardScoreCalculation.GetLevelRushScoreData(leaderboardEntry.m_nScore, details[0], out scoreMilliseconds);
        }
        else if (globalNeonRanking)
        {
            LeaderboardScoreCalculation.GetGlobalNeonScoreData(leaderboardEntry.m_nScore, details[0], out scoreMilliseconds);
            // The global-ranking value is multiplied by ten before display; for example, 4567
            // becomes 45670.
            scoreMilliseconds *= 10;
        }
        else
        {
            LeaderboardScoreCalculation.GetLevelScoreData(leaderboardEntry.m_nScore, currentLevelData, out scoreMilliseconds, out medalToDisplay);
        }

        // The avatar is fetched from Steam for each row. GetSteamImageAsTexture2D returns null
        // when the image size cannot be read.
        Texture2D friendTexture = GetSteamImageAsTexture2D(SteamFriends.GetMediumFriendAvatar(leaderboardEntry.m_steamIDUser));

        // A row counts as the user's when its global rank equals the rank stored by
        // OnUserRankingFoundIntialLevelSetup. The previous rank is attached only in global lists.
        bool isUser = leaderboardEntry.m_nGlobalRank == leaderboardsRef.GetUserRanking();
        return new ScoreData(
            friendsOnly ? globalRank : leaderboardEntry.m_nGlobalRank,
            isUser && !friendsOnly ? previousUserRanking : -1,
            friendTexture,
            SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser),
            scoreMilliseconds,
            medalToDisplay,
            isUser,
            -1,
            readValue);
    }




    /// <summary>
    /// The UI object of the current request. Each setup or upload replaces it, and the Steam
    /// handlers write rankings, counts and score rows into it.
    /// </summary>
    private static Leaderboards leaderboardsRef = null;




    /// <summary>
    /// Loads a level-rush board. If a load is in progress or a replay is pending, the request goes
    /// into nextRequest instead and the method returns at once.
    /// </summary>
    public static void SetupLeaderboardForLevelRush(
        Leaderboards newRef,
        LevelRush.LevelRushType levelRushType,
        bool heavenRush,
        LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        if (loadingLeaderboard || currentRequestRoutine != null)
        {
            nextRequest = new LeaderboardRequest(
                null,
                newRef,
                newCallback,
                levelRushType,
                heavenRush,
                false);
            return;
        }

        Debug.LogWarning("Loading Level Rush Leaderboard");
        // The flags, target and callback are stored before the Steam check, so OnLoadComplete2
        // reports to this request's callback even when Steam is offline.
        loadingLeaderboard = true;
        globalScoresLoaded = false;
        friendsScoresLoaded = false;

        // Clearing the level makes the logging and decode paths treat this as a board that is not
        // per-level.
        currentLevelData = null;
        leaderboardsRef = newRef;
        onLeaderboardLoadingCompleteCallback = newCallback;

        if (!SteamManager.Initialized)
        {
            OnLoadComplete2(false, true);
            Debug.LogWarning("SteamManager not Initialized. Cannot fetch leaderboards.");
            return;
        }

        globalNeonRankingsRequest = false;

        m_levelRushType = levelRushType;

        string leaderboardName = levelRushLeaderboardNames[LevelRush.GetIndexFromRushType(m_levelRushType)] + (heavenRush ? "_heaven" : "_hell");
        Debug.LogWarning("getting  " + leaderboardName);
        // Ascending sort with millisecond display, so lower times rank higher. The find result
        // arrives at OnFoundLevelLeaderboardForInitalLevelSetup.
        SteamAPICall_t newLeaderboard = SteamUserStats.FindOrCreateLeaderboard(
            leaderboardName,
            ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending,
            ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);

        foundLevelLeaderboardForInitalLevelSetupResult.Set(newLeaderboard);
    }


    /// <summary>
    /// Same flow as the level-rush setup, but for the single global-ranking board. The rush type is
    /// cleared and globalNeonRankingsRequest is set, so entries decode through
    /// GetGlobalNeonScoreData.
    /// </summary>
    public static void SetupLeaderboardForGlobalRankings(Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        if (loadingLeaderboard || currentRequestRoutine != null)
        {
            nextRequest = new LeaderboardRequest(
                null,
                newRef,
                newCallback, LevelRush.LevelRushType.None, false, false);
            return;
        }


        Debug.LogWarning("Loading Global Neon Ranking Leaderboard");
        loadingLeaderboard = true;
        globalScoresLoaded = false;
        friendsScoresLoaded = false;

        currentLevelData = null;
        leaderboardsRef = newRef;
        onLeaderboardLoadingCompleteCallback = newCallback;

        m_levelRushType = LevelRush.LevelRushType.None;

        // Set before the Steam check so that an offline failure logs as a global-ranking load;
        // SetLeaderboardNull then clears it.
        globalNeonRankingsRequest = true;
        if (!SteamManager.Initialized)
        {
            OnLoadComplete2(false, true);
            Debug.LogWarning("SteamManager not Initialized. Cannot fetch leaderboards.");
            return;
        }

        SteamAPICall_t newLeaderboard = SteamUserStats.FindOrCreateLeaderboard(
            globalNeonRankingsLeaderboardName,
            ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending,
            ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);

        foundLevelLeaderboardForInitalLevelSetupResult.Set(newLeaderboard);
    }

    /// <summary>
    /// Loads a per-level board. Unlike the other two setups, it does not check loadingLeaderboard
    /// or currentRequestRoutine, so it starts at once and overwrites the shared request state.
    /// </summary>
    public static void SetupLeaderboardForLevel(
        LevelData newData, 
        Leaderboards newRef,
        LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        loadingLeaderboard = true;
        globalScoresLoaded = false;
        friendsScoresLoaded = false;

        currentLevelData = newData;
        leaderboardsRef = newRef;
        onLeaderboardLoadingCompleteCallback = newCallback;

        if (!SteamManager.Initialized)
        {
            OnLoadComplete2(false, true);
            Debug.LogWarning("SteamManager not Initialized. Cannot fetch leaderboards.");
            return;
        }

        // A null level reports failure with offline false, and this happens after the null has
        // already been stored in currentLevelData.
        if (currentLevelData == null)
        {
            OnLoadComplete2(false);
            Debug.LogError("Invalid attempt to grab user data for unassigned level.");
            return;
        }

        SteamAPICall_t newLeaderboard = SteamUserStats.FindOrCreateLeaderboard(
            Leaderboards.GetLeaderboardNameForLevelData(currentLevelData), 
            ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, 
            ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);

        foundLevelLeaderboardForInitalLevelSetupResult.Set(newLeaderboard);
    }

    /// <summary>
    /// Shared by all three setups. On success it records the board handle and its total entry
    /// count, then issues two downloads together: the signed-in user's own entry and the friends
    /// list. The load completes only when both handlers have run.
    /// </summary>
    public static void OnFoundLevelLeaderboardForInitalLevelSetup(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        // A found flag of 1 means success. Any other value, or an IO failure, ends the load as
        // failed, and OnLoadComplete2 then clears the state through SetLeaderboardNull.
        if (pCallback.m_bLeaderboardFound != 1 || bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("No leaderboard fetched!");
            return;
        }

        currentLeaderboard = pCallback.m_hSteamLeaderboard;
        leaderboardsRef.SetScoreCountGlobal(SteamUserStats.GetLeaderboardEntryCount(currentLeaderboard));

        CSteamID[] users = new CSteamID[] { SteamUser.GetSteamID() };
        SteamAPICall_t newLeaderboard = SteamUserStats.DownloadLeaderboardEntriesForUsers(
            currentLeaderboard,
            users,
            users.Length);

        userRankingFoundIntialLevelSetupResult.Set(newLeaderboard);

        DownloadFriendScores();
    }

    /// <summary>
    /// Reads index 0 of a download made for the signed-in user alone. It stores the global rank
    /// that GetScoreDataAtGlobalRank later compares against to mark the user's row.
    /// </summary>
    public static void OnUserRankingFoundIntialLevelSetup(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("Failure grabbing user ranking.");
            return;
        }

        LeaderboardEntry_t entry;
        SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out entry, null, 0);

        if (leaderboardsRef == null)
        {
            OnLoadComplete2(false);
            return;
        }

        leaderboardsRef.SetUserRanking(entry.m_nGlobalRank);
        leaderboardsRef.SetUsername(SteamFriends.GetFriendPersonaName(entry.m_steamIDUser));

        // This flag marks the user-ranking half of the pair as done. The load completes here only
        // if the friends half has already arrived.
        globalScoresLoaded = true;
        if (friendsScoresLoaded == true)
            OnLoadComplete2(true);
    }
    /// <summary>
    /// Stores the friends entry set and scans every row for the user's SteamID to record the user's
    /// zero-based position, which stays 0 if the user is absent. For example, with five friends'
    /// entries and the user in third place, friendUserRanking is 2.
    /// </summary>
    static void OnLeaderboardScoresFriendsDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("Failure downloading leaderboard scores.");
            return;
        }

        leaderboardsRef.SetScoreCountFriends(pCallback.m_cEntryCount);
        currentLeaderboardEntriesFriends = pCallback.m_hSteamLeaderboardEntries;

        CSteamID userID = SteamUser.GetSteamID();
        LeaderboardEntry_t[] entries = new LeaderboardEntry_t[1];
        int friendUserRanking = 0;
        int[] details = new int[1];
        for (int i = 0; i < pCallback.m_cEntryCount; i++)
        {
            SteamUserStats.GetDownloadedLeaderboardEntry(currentLeaderboardEntriesFriends, i, out entries[0], details, 1);

            if (entries[0].m_steamIDUser == userID)
            {
                friendUserRanking = i;
            }
        }

        leaderboardsRef.SetFriendUserRanking(friendUserRanking);
        leaderboardsRef.SetScoreCountFriends(pCallback.m_cEntryCount);

        friendsScoresLoaded = true;
        if (globalScoresLoaded == true)
            OnLoadComplete2(true);
    }

    /// <summary>
    /// The single exit for every read path and for failures. On failure it clears state first. It
    /// then stamps the time, clears loadingLeaderboard, fires and clears the callback, and starts a
    /// replay if a request is queued and none is already running.
    /// </summary>
    static void OnLoadComplete2(bool result, bool offline = false)
    {
        if (globalNeonRankingsRequest)
        {
            Debug.LogWarning("Finished loading global neon rankings");
        }
        else if (m_levelRushType != LevelRush.LevelRushType.None)
        {
            Debug.LogWarning("Finished loading level rush leaderboard");
        }
        else if (currentLevelData != null)
        {
            Debug.LogWarning("Finished loading leaderboard: " + currentLevelData.levelDisplayName);
        }
        else
        {
            Debug.LogWarning("Finished loading leaderboard");
        }

        if (!result)
        {
            SetLeaderboardNull();
        }

        lastRequestTime = Time.time;
        loadingLeaderboard = false;

        if (onLeaderboardLoadingCompleteCallback != null)
        {
            onLeaderboardLoadingCompleteCallback(result, offline);
            onLeaderboardLoadingCompleteCallback = null;
        }

        // The replay coroutine runs on the MainMenu instance. While it waits,
        // currentRequestRoutine makes further level-rush and global-ranking setups queue.
        if (nextRequest != null && currentRequestRoutine == null)
        {
            if (leaderboardsRef == null)
            {
                Debug.LogWarning("If you see this, please let Alex know if the game got infinitely stuck or if everything worked fine!");
            }
            currentRequestRoutine = MainMenu.Instance().StartCoroutine(ProcessNextRequest());
        }
    }

    /// <summary>
    /// Requests global rows rangeMin through rangeMax by rank from the current board; the rows
    /// become display data in OnLeaderboardScoreDownloadGlobalResult2.
    /// </summary>
    static void DownloadScoresGlobalRange(int rangeMin, int rangeMax)
    {
        SteamAPICall_t newLeaderboard = SteamUserStats.DownloadLeaderboardEntries(
            currentLeaderboard,
            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal,
            rangeMin,
            rangeMax);


        Debug.LogError("loading");
        leaderboardScoreDownloadGlobalResult2.Set(newLeaderboard);
    }

    /// <summary>
    /// Builds ten display rows from indexes 0 to 9 of the new entry set, whatever range was
    /// requested. It reports the set as loaded if any row has _init set, then passes the result to
    /// DisplayScores_AsyncRecieve. On success it does not call OnLoadComplete2.
    /// </summary>
    public static void OnLeaderboardScoreDownloadGlobalResult2(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("Failure downloading leaderboard scores.");
            return;
        }

        currentLeaderboardEntriesGlobal = pCallback.m_hSteamLeaderboardEntries;

        ScoreData[] newData = new ScoreData[10];
        for(int i = 0; i < newData.Length; i++)
        {
            newData[i] = GetScoreDataAtGlobalRank(i + 1, false, globalNeonRankingsRequest);
        }

        bool globalLoaded = false;
        for(int i = 0; i < newData.Length; i++)
        {
            if(newData[i]._init)
            {
                globalLoaded = true;
            }
        }

        Debug.LogError("loaded");
        leaderboardsRef.DisplayScores_AsyncRecieve(newData, globalLoaded);
    }

    /// <summary>
    /// Global pages are fetched from Steam asynchronously. Friend pages are read at once from the
    /// friends set downloaded during setup, always the first ten rows, so start and end are not
    /// used for friends, and the result is always reported as loaded.
    /// </summary>
    public static void DownloadEntries(int start, int end, bool friend, bool globalNeonRankings)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        if (!friend)
        {
            DownloadScoresGlobalRange(start, end);
        }
        else
        {
            ScoreData[] newData = new ScoreData[10];
            for (int i = 0; i < newData.Length; i++)
            {
                newData[i] = GetScoreDataAtGlobalRank(i + 1, true, globalNeonRankings);
            }
            leaderboardsRef.DisplayScores_AsyncRecieve(newData, true);
        }
    }

    /// <summary>
    /// Marks the request as global-ranking before entering the shared upload path, so
    /// OnFindLeaderboardForUpload chooses the global payload.
    /// </summary>
    public static void UploadScore_GlobalNeonRank(Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        globalNeonRankingsRequest = true;
        m_levelRushType = LevelRush.LevelRushType.None;

        currentLevelData = null;

        UploadScore_Internal(globalNeonRankingsLeaderboardName, newRef, newCallback);
    }

    /// <summary>
    /// The board name is built the same way as in the level-rush setup, and the rush type set here
    /// decides the upload payload.
    /// </summary>
    public static void UploadScore_LevelRush(LevelRush.LevelRushType levelRushType, bool heavenRush, Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        currentLevelData = null;
        m_levelRushType = levelRushType;
        globalNeonRankingsRequest = false;

        string leaderboardName = levelRushLeaderboardNames[LevelRush.GetIndexFromRushType(m_levelRushType)] + (heavenRush ? "_heaven" : "_hell");
        Debug.Log("submitting to " + leaderboardName);
        UploadScore_Internal(leaderboardName, newRef, newCallback);
    }

    /// <summary>
    /// Per-level upload: the level's data selects both the board name and, later, the uploaded
    /// value.
    /// </summary>
    public static void UploadScore(LevelData newData, Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        if (initialized == false)
            Initialize();

        m_levelRushType = LevelRush.LevelRushType.None;
        globalNeonRankingsRequest = false;

        currentLevelData = newData;

        UploadScore_Internal(Leaderboards.GetLeaderboardNameForLevelData(currentLevelData), newRef, newCallback);
    }

    /// <summary>
    /// Shared start of every upload. It resets the load flags, stores the target and callback, and
    /// finds the board, whose result arrives at OnFindLeaderboardForUpload. Callers must set the
    /// request-kind fields first, because both the check below and the payload depend on them. It
    /// does not check whether a load is in progress.
    /// </summary>
    public static void UploadScore_Internal(string boardName, Leaderboards newRef, LeaderboardLoadedCallback newCallback = null)
    {
        loadingLeaderboard = true;
        globalScoresLoaded = false;
        friendsScoresLoaded = false;

        leaderboardsRef = newRef;
        onLeaderboardLoadingCompleteCallback = newCallback;

        if (!SteamManager.Initialized)
        {
            OnLoadComplete2(false, true);
            Debug.LogWarning("SteamManager not Initialized. Cannot fetch leaderboards.");
            return;
        }

        // A request with no level, no rush type and no global flag has nothing to upload.
        if (currentLevelData == null && m_levelRushType == LevelRush.LevelRushType.None && !globalNeonRankingsRequest)
        {
            OnLoadComplete2(false);
            Debug.LogError("Invalid attempt to grab user data for unassigned level.");
            return;
        }

        // The lookup goes ahead unless both the no-upload preference and the trainer preference
        // are set.
        if (!GameDataManager.powerPrefs.DMG_dontUploadToLeaderboards || !GameDataManager.powerPrefs.DMG_enableTrainer)
        {
            SteamAPICall_t newLeaderboard = SteamUserStats.FindOrCreateLeaderboard(
                boardName,
                ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending,
                ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);

            findLeaderboardForUpload.Set(newLeaderboard);
        }
    }

    /// <summary>
    /// Chooses the score and detail array by request kind, checking the global flag first, then the
    /// rush type, then the level. Per-level uploads send no details, so details stays null and the
    /// count stays 0. ForceUpdate makes Steam store this score even if it is worse than the
    /// existing one.
    /// </summary>
    public static void OnFindLeaderboardForUpload(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        if (pCallback.m_bLeaderboardFound != 1 || bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("No leaderboard fetched!");
            return;
        }

        currentLeaderboard = pCallback.m_hSteamLeaderboard;

        int valueToPost = 0;
        int valueCount = 0;
        int[] details = null;

        if (globalNeonRankingsRequest)
        {
            int val_param0 = 0;
            LeaderboardScoreCalculation.GetGlobalNeonScoreUploadData(out valueToPost, out val_param0);

            details = new int[] { val_param0 };
            valueCount = details.Length;
        }
        else if (m_levelRushType != LevelRush.LevelRushType.None)
        {
            LevelRushCompletedData levelRushData = LevelRush.GetCompletedLevelRushStats();

            LevelRush.LevelRushType rushType = levelRushData.levelRushType;

            int numIncompleteLevels = 0;
            LeaderboardScoreCalculation.GetLevelRushScoreUploadData(out valueToPost, out numIncompleteLevels);

            details = new int[] { numIncompleteLevels };
            valueCount = details.Length;
        }
        else
        {
            LeaderboardScoreCalculation.GetLevelScoreUploadData(currentLevelData, out valueToPost);
        }

        SteamAPICall_t newLeaderboard = SteamUserStats.UploadLeaderboardScore(
            currentLeaderboard,
            ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate,
            valueToPost,
            details,
            valueCount);

        leaderboardScoreUploadedResult2.Set(newLeaderboard);
    }
    /// <summary>
    /// Ends an upload. On success it does not go through OnLoadComplete2, so no queued request is
    /// replayed from here. previousUserRanking keeps the prior global rank only when Steam reports
    /// that the score changed; otherwise it is -1. The callback is cleared before it runs, so a
    /// request started inside the callback keeps its own callback.
    /// </summary>
    static void OnLeaderboardScoreUploaded2(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        loadingLeaderboard = false;
        if (bIOFailure)
        {
            OnLoadComplete2(false);
            Debug.LogError("Failure uploading score.");
            return;
        }

        if (pCallback.m_bScoreChanged == 1)
        {
            previousUserRanking = pCallback.m_nGlobalRankPrevious;
        }
        else
        {
            previousUserRanking = -1;
        }

        if (onLeaderboardLoadingCompleteCallback != null)
        {
            LeaderboardLoadedCallback temp = onLeaderboardLoadingCompleteCallback;
            onLeaderboardLoadingCompleteCallback = null;
            temp(true);
        }
    }
    /// <summary>
    /// Downloads the friends' entries of the current board; the result feeds
    /// OnLeaderboardScoresFriendsDownloaded.
    /// </summary>
    static void DownloadFriendScores()
    {
        SteamAPICall_t newLeaderboard = SteamUserStats.DownloadLeaderboardEntries(
            currentLeaderboard,
            ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends,
            1,
            10000);

        leaderboardScoreDownloadFriendsResult.Set(newLeaderboard);
    }

    /// <summary>
    /// Cleanup after a failure. It clears the request-kind fields, the level and the entry handles,
    /// and sets the UI's user rank and both counts to -1.
    /// </summary>
    static void SetLeaderboardNull()
    {
        globalScoresLoaded = false;
        friendsScoresLoaded = false;
        globalNeonRankingsRequest = false;
        m_levelRushType = LevelRush.LevelRushType.None;

        if (leaderboardsRef != null)
        {
            leaderboardsRef.SetUserRanking(-1);
            leaderboardsRef.SetScoreCountGlobal(-1);
            leaderboardsRef.SetScoreCountFriends(-1);
        }
        currentLevelData = null;
        currentLeaderboardEntriesGlobal = new SteamLeaderboardEntries_t();
        currentLeaderboardEntriesFriends = new SteamLeaderboardEntries_t();
    }


    /// <summary>
    /// Replays the queued request after the delay. Queued requests carry no level, so a rush type
    /// other than None selects the rush setup and anything else selects the global-ranking setup.
    /// If another load has started in the meantime, the setup queues the request again.
    /// </summary>
    static IEnumerator ProcessNextRequest()
    {
        yield return new WaitForSecondsRealtime(neededRequestDifferential);
        currentRequestRoutine = null;


        if (nextRequest != null)
        {
            LeaderboardRequest request = nextRequest.Value;
            nextRequest = null;
            if (request._levelRushType != LevelRush.LevelRushType.None)
                SetupLeaderboardForLevelRush(request._leaderboardsRef, request._levelRushType, request._heavenRush, request._newCallback);
            else
                SetupLeaderboardForGlobalRankings(request._leaderboardsRef, request._newCallback);
        }
    }

    /// <summary>
    /// Turns a Steam avatar handle into a texture. The size query gives the dimensions, the RGBA
    /// bytes load as RGBA32 with no mipmaps and linear color, and the result is flipped vertically,
    /// since Steam image rows start at the top and Unity texture rows start at the bottom.
    /// </summary>
    static Texture2D GetSteamImageAsTexture2D(int iImage)
    {
        uint width;
        uint height;
        bool ret = SteamUtils.GetImageSize(iImage, out width, out height);

        if (!ret)
        {
            // failed
            return null;
        }

        Texture2D texture = null;
        // create the final buffer and convert the image
        int bufferSize = (int)width * (int)height * 4 * 2;
        byte[] image = new byte[bufferSize];
        ret = SteamUtils.GetImageRGBA(iImage, image, bufferSize);

        if (ret)
        {
            texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
            texture.LoadRawTextureData(image);
            texture.Apply();
        }

        if (texture == null)
        {
            return null;
        }

        return FlipTexture(texture);
    }

    /// <summary>
    /// Copies the image pixel by pixel into a new texture with Unity's default format, writing
    /// source row y to row height-1-y; for example, with a height of 64, row 0 goes to row 63.
    /// </summary>
    static Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);
        int widthA = original.width;
        int heightA = original.height;

        for (int x = 0; x < widthA; x++)
        {
            for (int y = 0; y < heightA; y++)
            {
                flipped.SetPixel(x, heightA - y - 1, original.GetPixel(x, y));
            }
        }
        flipped.Apply();
        return flipped;
    }
}
