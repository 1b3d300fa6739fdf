// Stand-in for Steamworks.NET: an in-memory Steam client with one local user and no network.
// Call results and callbacks are queued and delivered only by SteamAPI.RunCallbacks(), as Steam does.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint id)
        {
            m_AppId = id;
        }

        public override string ToString() => m_AppId.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong handle)
        {
            m_SteamAPICall = handle;
        }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong handle)
        {
            m_SteamLeaderboard = handle;
        }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong handle)
        {
            m_SteamLeaderboardEntries = handle;
        }
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
        k_ELeaderboardDataRequestUsers = 3
    }

    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodNone = 0,
        k_ELeaderboardSortMethodAscending = 1,
        k_ELeaderboardSortMethodDescending = 2
    }

    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNone = 0,
        k_ELeaderboardDisplayTypeNumeric = 1,
        k_ELeaderboardDisplayTypeTimeSeconds = 2,
        k_ELeaderboardDisplayTypeTimeMilliSeconds = 3
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodNone = 0,
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }

    internal interface ISteamListener
    {
        void Deliver(object result);
    }

    public static class SteamAPI
    {
        private struct Pending
        {
            public ulong handle;
            public object result;
            public Action before;
        }

        private static bool _initialized;
        private static ulong _nextCall = 1;
        private static readonly List<Pending> _queue = new List<Pending>();
        private static readonly Dictionary<ulong, ISteamListener> _callResults = new Dictionary<ulong, ISteamListener>();
        private static readonly List<ISteamListener> _callbacks = new List<ISteamListener>();

        internal static bool IsInitialized => _initialized;

        /// <summary>
        /// Always succeeds in this stub, even with no Steam client; Steamworks.NET's SteamAPI.Init
        /// returns false when Steam is not running or the app cannot be identified.
        /// </summary>
        public static bool Init()
        {
            _initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            _initialized = false;
            _queue.Clear();
            _callResults.Clear();
        }

        public static void RunCallbacks()
        {
            if (_queue.Count == 0)
            {
                return;
            }
            List<Pending> due = new List<Pending>(_queue);
            _queue.Clear();
            foreach (Pending item in due)
            {
                item.before?.Invoke();
                if (item.handle != 0)
                {
                    if (_callResults.TryGetValue(item.handle, out ISteamListener target))
                    {
                        _callResults.Remove(item.handle);
                        target.Deliver(item.result);
                    }
                }
                else
                {
                    foreach (ISteamListener callback in new List<ISteamListener>(_callbacks))
                    {
                        callback.Deliver(item.result);
                    }
                }
            }
        }

        internal static SteamAPICall_t QueueCallResult(object result, Action before = null)
        {
            if (!_initialized)
            {
                return new SteamAPICall_t(0);
            }
            ulong handle = _nextCall++;
            _queue.Add(new Pending { handle = handle, result = result, before = before });
            return new SteamAPICall_t(handle);
        }

        internal static void QueueCallback(object result, Action before = null)
        {
            _queue.Add(new Pending { handle = 0, result = result, before = before });
        }

        internal static void WaitForCallResult(ulong handle, ISteamListener target)
        {
            _callResults[handle] = target;
        }

        internal static void ForgetCallResult(ulong handle, ISteamListener target)
        {
            if (_callResults.TryGetValue(handle, out ISteamListener current) && current == target)
            {
                _callResults.Remove(handle);
            }
        }

        internal static void AddCallback(ISteamListener target)
        {
            if (!_callbacks.Contains(target))
            {
                _callbacks.Add(target);
            }
        }

        internal static void RemoveCallback(ISteamListener target)
        {
            _callbacks.Remove(target);
        }

        internal static void ClearQueue()
        {
            _queue.Clear();
            _callResults.Clear();
        }
    }

    public sealed class CallResult<T> : ISteamListener
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _func;
        private ulong _handle;

        public CallResult(APIDispatchDelegate func = null)
        {
            _func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                _func = func;
            }
            Cancel();
            _handle = hAPICall.m_SteamAPICall;
            if (_handle != 0)
            {
                SteamAPI.WaitForCallResult(_handle, this);
            }
        }

        public bool IsActive()
        {
            return _handle != 0;
        }

        public void Cancel()
        {
            if (_handle != 0)
            {
                SteamAPI.ForgetCallResult(_handle, this);
                _handle = 0;
            }
        }

        void ISteamListener.Deliver(object result)
        {
            _handle = 0;
            if (result is T typed)
            {
                _func?.Invoke(typed, false);
            }
            else
            {
                _func?.Invoke(default(T), true);
            }
        }
    }

    public sealed class Callback<T> : ISteamListener
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate _func;

        public Callback(DispatchDelegate func)
        {
            Register(func);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Register(DispatchDelegate func)
        {
            _func = func;
            SteamAPI.AddCallback(this);
        }

        public void Unregister()
        {
            SteamAPI.RemoveCallback(this);
        }

        void ISteamListener.Deliver(object result)
        {
            if (result is T typed)
            {
                _func?.Invoke(typed);
            }
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// Always the one fixed local user here, whereas Steam returns the ID of whichever account
        /// is logged on.
        /// </summary>
        public static CSteamID GetSteamID()
        {
            return SteamStandIn.LocalUser;
        }

        /// <summary>
        /// True from Init until Shutdown in this stub; Steam reports whether the client actually
        /// has a live connection to the Steam servers, which can drop while the API stays
        /// initialised.
        /// </summary>
        public static bool BLoggedOn()
        {
            return SteamAPI.IsInitialized;
        }
    }

    public static class SteamFriends
    {
        private static readonly Dictionary<CSteamID, string> _names = new Dictionary<CSteamID, string>();
        private static readonly HashSet<CSteamID> _friends = new HashSet<CSteamID>();

        static SteamFriends()
        {
            ResetUsers();
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return _names.TryGetValue(steamIDFriend, out string name) ? name : "[unknown]";
        }

        // No user of this client has an avatar image: 0 is Steam's "no image" handle.
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        internal static bool IsFriendOrSelf(CSteamID user)
        {
            return user == SteamUser.GetSteamID() || _friends.Contains(user);
        }

        internal static void AddUser(CSteamID user, string personaName, bool isFriend)
        {
            _names[user] = personaName;
            if (isFriend)
            {
                _friends.Add(user);
            }
            else
            {
                _friends.Remove(user);
            }
        }

        internal static void ResetUsers()
        {
            _names.Clear();
            _friends.Clear();
            _names[SteamStandIn.LocalUser] = SteamStandIn.LocalPersonaName;
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// Always the fixed AppId of this stub, whereas Steam returns the App ID the running game
        /// was launched under.
        /// </summary>
        public static AppId_t GetAppID()
        {
            return new AppId_t(SteamStandIn.AppId);
        }

        // Images exist only for valid handles, and this client hands out none.
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }

    // Calls of this stand-in only (not in Steamworks.NET): the local user, other users, and resetting the store.
    public static class SteamStandIn
    {
        public const uint AppId = 480;
        public const string LocalPersonaName = "Player";
        public static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);

        public static void Reset()
        {
            SteamAPI.ClearQueue();
            SteamUserStats.ResetStore();
            SteamFriends.ResetUsers();
        }

        public static void AddUser(CSteamID user, string personaName, bool isFriend)
        {
            SteamFriends.AddUser(user, personaName, isFriend);
        }

        public static void SetLeaderboardScore(string leaderboardName, CSteamID user, int score, int[] details = null, ELeaderboardSortMethod sortMethodIfNew = ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending)
        {
            SteamUserStats.SetScoreOf(leaderboardName, sortMethodIfNew, user, score, details);
        }
    }
}
