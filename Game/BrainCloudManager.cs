/*
 * Wraps the BrainCloud client as a scene singleton. Init authenticates with the saved player ID,
 * retries on failure, and polls reachability every five real-time seconds to raise OnReadyUpdated.
 * After authentication succeeds, the static PlayerID, PlayerCountry, ServerTime and IsReady fields
 * are filled. From then on, static helpers use the shared BCRef wrapper to build leaderboard
 * codes, post times, fetch ranks and run marathon and mail cloud scripts. Posting a high score
 * uploads the replay first, and the matching score waits in a FIFO queue until the upload callback
 * pairs the two and sends the time with its download URL. Level IDs are sent with '-' swapped for
 * '_' and swapped back on rank replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrainCloud;
using BrainCloud.LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(BrainCloudWrapper))]
public class BrainCloudManager
    : GenericSingleton<BrainCloudManager>
{
    /// <summary>
    /// Cloud folder that every replay upload from SendHighScore goes into; GetReplayDataName builds
    /// the file name for each level.
    /// </summary>
    private const string ReplayUserPath_Normal = "Replays/Normal/";
    private BrainCloudWrapper _BCRef_Instance;
    /// <summary>
    /// Static handle to the wrapper, set in Init; every static service call goes through it, so
    /// none of them can run before this instance has initialised.
    /// </summary>
    public static BrainCloudWrapper BCRef;

    #region LB DOWN
    //Important values

    //This is where every leaderboard is defined
    // - Local - 1 per level per country
    // - Global - 1 per level
    // - Marathon Global / Country - 1 per marathon

    #region New LB
    private const string LB_Code_Country = "CH_Country_{0}_{1}";
    private const string LB_Code_Global = "CH_Global_{0}";

    private const string Marathon_LB_Code_Global = "CH_Marathon_{0}";
    private const string Marathon_LB_Code_Country = "CH_Marathon_Country_{0}_{1}";
    
    #endregion

    /// <summary>
    /// Returns "1.0" outside a marathon and the marathon's own version string while one is active.
    /// </summary>
    public static string GetLBVersion()
    {
        if (!MarathonManager.MARATHON_ACTIVE)
        {
            return "1.0";
        }

        return MarathonManager.MarathonVersion;
    }

    #endregion

    /// <summary>
    /// Last result of the reachability poll; TestInternetCo(true) reads it, and it can only be true
    /// once authentication has set IsReady.
    /// </summary>
    private static bool _internetAvailability = false;
    private static bool _nintendoAccountAvailability = false;
    /// <summary>
    /// Copy of the last OnReadyUpdated value, kept by the handler that Init subscribes and exposed
    /// as ReadyValueStatic for listeners that subscribe late.
    /// </summary>
    private static bool _staticReadyValue = false;

    #region BC properties/fields

    public static DateTime ServerTime;
    public static bool ServerTimeIsUpdated;
    public static Action<DateTime> OnServerTimeUpdated;
    public static Action<bool> OnReadyUpdated;
    public static Action<string> OnPlayerCountryUpdated;
    public static string PlayerID;
    /// <summary>
    /// Stays "US" until authentication replaces it with the server's country code;
    /// RegisterNewDemoPlayer clears it to an empty string.
    /// </summary>
    public static string PlayerCountry = "US";
    /// <summary>
    /// Active player name during convention mode
    /// </summary>
    public static string ActiveConvPlayerName;

    /// <summary>
    /// Raised with rank data after a replay upload finishes or after the SendTime overload without
    /// a callback posts a time; the subscribers present when the post starts are the ones called.
    /// </summary>
    public static event Action<LevelRankStruct> OnHighScoreEvent;

    /// <summary>
    /// Set true by a successful authentication and not cleared on connection loss, which is
    /// reported through OnReadyUpdated instead.
    /// </summary>
    public static bool IsReady;

    /// <summary>
    /// Handle of the pending authentication coroutine, so TryAuthentification can stop it before
    /// starting another.
    /// </summary>
    private Coroutine AuthCoroutine;
    #endregion

    #region LB

    /// <summary>
    /// Formats the code, then swaps '-' for '_': CH_Country_{0}_{1} with "lvl-03" and "FR" gives
    /// CH_Country_lvl_03_FR.
    /// </summary>
    private static string GetGenericLBCode(string CodeFormat, params string[] elements)
    {
        string lb_code = string.Format(CodeFormat, elements);

        return BC_LevelID_Sanitize(lb_code);
    }

    /// <summary>
    /// for now, Format is ** CH_Global_(levelID) **
    /// </summary>
    public static string GetLBGlobalCode(string levelUniqueID)
    {
        if (GenericSingleton<BrainCloudManager>.IsInstantiated == false)
        {
            Debug.LogError("BrainCloudManager is not instantiated");
            return "";
        }

        return GetGenericLBCode(LB_Code_Global, levelUniqueID);
    }

    /// <summary>
    /// for now, Format is ** CH_Country_(levelID)_(countryCode) **
    /// </summary>
    public static string GetLBCountryCode(string levelUniqueID)
    {
        if (GenericSingleton<BrainCloudManager>.IsInstantiated == false)
        {
            Debug.LogError("BrainCloudManager is not instantiated");
            return "";
        }

        // The country part is only used after authentication, because before then PlayerCountry
        // still holds the "US" default; an empty string is returned instead.
        if (IsReady == false)
        {
            Debug.LogError("BrainCloudManager is not ready, can't retrieve country Code");
            return "";
        }
        
        return GetGenericLBCode(LB_Code_Country, levelUniqueID, PlayerCountry);
    }

    /// <summary>
    /// Format is ** CH_Marathon_(marathonSeed) **
    /// </summary>
    public static string GetMarathonGlobalLB_Code(string marathonSeed = "")
    {
        if (GenericSingleton<BrainCloudManager>.IsInstantiated == false)
        {
            Debug.LogError("BrainCloudManager is not instantiated");
            return "";
        }

        // An empty argument falls back to the active marathon seed; when neither is set, the error
        // is logged but the code is still built from an empty seed.
        marathonSeed = string.IsNullOrWhiteSpace(marathonSeed) ? MarathonManager.MarathonSeed : marathonSeed;
        if (string.IsNullOrWhiteSpace( marathonSeed ) )
        {
            Debug.LogError("Marathon seed is empty, this will return nothing");
        }
        return GetGenericLBCode(Marathon_LB_Code_Global, marathonSeed);
    }
    /// <summary>
    /// Format is ** CH_Marathon_Country_(marathonSeed)_(countryCode) **
    /// </summary>
    public static string GetMarathonCountryLB_Code(string marathonSeed = "")
    {
        if (GenericSingleton<BrainCloudManager>.IsInstantiated == false)
        {
            Debug.LogError("BrainCloudManager is not instantiated");
            return "";
        }

        if (IsReady == false)
        {
            Debug.LogError("BrainCloudManager is not ready, can't retrieve country Code");
            return "";
        }

        // Same seed fallback as the global code, but here a missing seed returns an empty string
        // instead of a code.
        marathonSeed = string.IsNullOrWhiteSpace(marathonSeed) ? MarathonManager.MarathonSeed : marathonSeed;
        if (string.IsNullOrWhiteSpace(marathonSeed))
        {
            Debug.LogError("Marathon seed is empty, this will return nothing");
            return "";
        }

        return GetGenericLBCode(Marathon_LB_Code_Country, marathonSeed, PlayerCountry);
    }

    #endregion LB


    public static bool ReadyValueStatic => _staticReadyValue;

    //Add new values/marathon type for the game or manually through the braincloud UI
    [Serializable]
    public struct BCMarathonData
    {
        public string date;
        public string seed;
        public string levelList;
        public string type;

        /// <summary>
        /// Used by CreateNewMarathon to describe the marathon to create; date and seed start empty.
        /// </summary>
        public BCMarathonData(string Type, string LevelList)
        {
            this.date = "";
            this.seed = "";
            this.levelList = LevelList;
            this.type = Type;
        }

        public BCMarathonData(JsonData marathonDataJson)
        {
            this.date = marathonDataJson.TryGet("date")?.ToString();
            this.seed = marathonDataJson.TryGet("seed")?.ToString();
            this.levelList = marathonDataJson.TryGet("levelList")?.ToString();
            this.type = marathonDataJson.TryGet("type")?.ToString();
        }
    }
    [Serializable]
    public struct BCLeaderboardEntry
    {
        public string playerName;
        public string playerId;
        public string replayURL;
        public float score;
        public int rank;
        public string country;

        /// <summary>
        /// Scores are stored in milliseconds, so 12345 becomes 12.345 seconds. Name, URL and
        /// country keep their defaults when the entry has no data block, and the name stays
        /// "Unnamed" when that block lacks a playerName key.
        /// </summary>
        public BCLeaderboardEntry(JsonData jsonLBentry)
        {
            playerId = jsonLBentry["playerId"].ToString();
            playerName = "Unnamed";
            replayURL = "";
            country = "US";

            score = jsonLBentry.GetLong("score") / 1000F;
            rank = jsonLBentry.GetInt("rank");
            if (jsonLBentry["data"] != null)
            {
                playerName = jsonLBentry["data"].Keys.Contains("playerName") ? jsonLBentry["data"]["playerName"]?.ToString() : "Unnamed";
                replayURL = jsonLBentry["data"]["replayUrl"]?.ToString();
                country = jsonLBentry["data"]["country"]?.ToString();
            }
        }

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }

    #region Mail

    public struct MailStruct
    {
        public string mail_from;
        public string mail_body;
        public string mail_type;

        public MailStruct(string mail_from, string mail_body, string mail_type)
        {
            this.mail_from = mail_from;
            this.mail_body = mail_body;
            this.mail_type = mail_type;
        }
    }

    public static void SendMail(string mail_from, string mail_body, string mail_type, Action<string, object> onSuccess = null, Action onFailed = null)
    {
        SendMail(new MailStruct(mail_from, mail_body, mail_type), onSuccess, onFailed);
    }

    /// <summary>
    /// Runs the SendMail cloud script with the struct as JSON; the failure details are dropped, so
    /// onFailed only signals that the call failed.
    /// </summary>
    public static void SendMail(MailStruct mail, Action<string, object> onSuccess = null, Action onFailed = null)
    {
        BCRef.ScriptService.RunScript("SendMail", JsonUtility.ToJson(mail),
        (jsonResponse, cbObject) =>
        {
            onSuccess?.Invoke(jsonResponse, cbObject);
        } , (status, reasonCode, jsonError, cbObject) =>
        {
            onFailed?.Invoke();
        }, null);
    }

    #endregion Mail
    #region Ranks

    [Serializable]
    public struct LevelRankStruct
    {
        public RankData country;
        public RankData global;
        public string levelID;

        /// <summary>
        /// Expects country and global blocks plus a levelID, which is turned back from its '_' form
        /// to its '-' form.
        /// </summary>
        public LevelRankStruct(JsonData rankData)
        {
            this.country = new RankData(rankData["country"]);
            this.global = new RankData(rankData["global"]);
            this.levelID = BC_LevelID_Restore(rankData["levelID"]?.ToString());
        }

        public struct RankData
        {
            public int max_rank;
            public int rank;
            public long score;
            /// <summary>
            /// Ranks and score are read as sent; unlike leaderboard entries, this score is not
            /// divided by 1000.
            /// </summary>
            public RankData(JsonData data)
            {
                this.max_rank = data.GetInt("max_rank");
                this.rank = data.GetInt("rank");
                this.score = data.GetLong("score");
            }
        }
    }

    /// <summary>
    /// Sanitises the ID and sends it with PlayerCountry to the GetLBRanks script; a response
    /// without a country block ends silently, so onSuccess is not called for it.
    /// </summary>
    public static void GetLevelRanks(string levelID, Action<LevelRankStruct> onSuccess)
    {
        levelID = BC_LevelID_Sanitize(levelID);
        SuccessCallback successCallback = (string json, object obj) =>
        {
            JsonData data = GetDataFromJson(json)["response"];
            if (data["country"] == null)
            {
                return;
            }

            onSuccess?.Invoke(new LevelRankStruct(data));
        };

        // Hand-built JSON with single quotes, for example {'levelID':'lvl_03', 'countryCode':'FR'}
        // for a player whose country is FR.
        string scriptJsonData = "{'levelID':'" + levelID + "', 'countryCode':'" + PlayerCountry + "'}";

        BCRef.ScriptService.RunScript("GetLBRanks", scriptJsonData, successCallback);
    }
    /// <summary>
    /// Uses the same GetLBRanks script and the same silent return on a missing country block, but
    /// the caller passes both leaderboard codes directly and they are not sanitised here.
    /// </summary>
    public static void GetLeaderboardRanks(string lb_code_global, string lb_code_country, Action<LevelRankStruct> onSuccess)
    {
        SuccessCallback successCallback = (string json, object obj) =>
        {
            JsonData data = GetDataFromJson(json)["response"];
            if (data["country"] == null)
            {
                return;
            }

            onSuccess?.Invoke(new LevelRankStruct(data));
        };

        string scriptJsonData = "{'lb_code_global':'" + lb_code_global + "', 'lb_code_country':'" + lb_code_country + "'}";

        BCRef.ScriptService.RunScript("GetLBRanks", scriptJsonData, successCallback);
    }

    #endregion ranks

    #region marathon

    /// <summary>
    /// Runs GetMarathonData for the given type and builds the marathon from the response block; no
    /// failure callback is passed, so callback only runs on success.
    /// </summary>
    public static void GetMarathonData(string marathonType, Action<BCMarathonData> callback)
    {
        SuccessCallback successCallback = (string json, object obj) =>
        {
            JsonData data = GetDataFromJson(json);

            Debug.Log("Got marathon string => " + json);
            callback?.Invoke(new BCMarathonData(data["response"]));
        };

        string param_JSONData = "{ 'marathonType':'" + marathonType + "' }";
        BCRef.ScriptService.RunScript("GetMarathonData", param_JSONData, successCallback);
    }

    /// <summary>
    /// Sends a BCMarathonData holding only type and level list to Create_new_marathon; the reply is
    /// parsed the same way as in GetMarathonData.
    /// </summary>
    public static void CreateNewMarathon(string type, string levelList, Action<BCMarathonData> callback)
    {
        SuccessCallback successCallback = (json, obj) =>
        {
            Debug.Log("Marathon Created => " + json);
            JsonData data = GetDataFromJson(json);
            callback?.Invoke(new BCMarathonData(data["response"]));
        };
        string param_JSONData = JsonUtility.ToJson(new BCMarathonData(type, levelList));
        BCRef.ScriptService.RunScript("Create_new_marathon", param_JSONData, successCallback);
    }
    #endregion

    #region BC_BASE

    protected void InitBC_Custom()
    {
        BCRef.Init();
    }

    protected override void Init()
    {
        BCRef = _BCRef_Instance = GetComponent<BrainCloudWrapper>();
        // Convention mode keeps BCRef assigned but skips the ready handler, authentication and
        // polling, leaving RegisterNewDemoPlayer to authenticate.
        if (MainManager.CONVENTION_MODE)
        {
            Debug.Log("Cancel Braincloud init because convention mode");
            return;
        }

        OnReadyUpdated += readyValue =>
        {
            _staticReadyValue = readyValue;
        };

        // The wrapper is initialised before the authentication coroutine starts, and polling
        // begins only after both.
        InitBC_Custom();
        TryAuthentification();

        StartCoroutine(CheckForInternetConnectionCoroutine());
    }

    /// <summary>
    /// Waits in real time, so polling continues while Time.timeScale is 0, and raises
    /// OnReadyUpdated only when a poll differs from the previous one.
    /// </summary>
    private IEnumerator CheckForInternetConnectionCoroutine()
    {
        // TestInternetCo(false) skips the cached flag, so this value is OS reachability combined
        // with IsReady; before authentication it is always false.
        var previousValue = _internetAvailability = TestInternetCo(false);

        while (true)
        {
            yield return new WaitForSecondsRealtime(5);
            _internetAvailability = TestInternetCo(false);

            // Example: ready and online, then the network drops, so the poll turns false and
            // listeners get false; when the network returns while IsReady still holds, they get
            // true.
            if (previousValue != _internetAvailability)
            {
                if (_internetAvailability)
                {
                    if (IsReady)
                    {
                        OnReadyUpdated?.Invoke(_internetAvailability);
                    }
                    else
                    {
                        TryAuthentification();
                    }
                }
                else
                {
                    OnReadyUpdated?.Invoke(_internetAvailability);
                }
            }

            previousValue = _internetAvailability;
        }
    }

    /// <summary>
    /// Stopping any running attempt first keeps at most one authentication coroutine waiting at a
    /// time.
    /// </summary>
    private void TryAuthentification()
    {
        if (AuthCoroutine != null)
        {
            StopCoroutine(AuthCoroutine);
            Debug.LogWarning("Auth coroutine already active, stopping.");
        }
        AuthCoroutine = StartCoroutine(AuthenticationCoroutine());
    }

    private IEnumerator AuthenticationCoroutine()
    {
        // Waits for saved game data because its UniquePlayerID is the universal ID used to log in;
        // the true flag asks BrainCloud to create the profile if none exists.
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);
        BCRef.AuthenticateUniversal(OptionManager.GameDataLoaded.UniquePlayerID, "cyberhook", true, OnAuthentificationSuccess, OnAuthentificationFailed);
    }

    /// <summary>
    /// On authentication Failed, logs error message
    /// Note, https://getbraincloud.com/apidocs/apiref/#capi-success-fail-signin for error reasonCode help
    /// </summary>
    /// <param name="status"></param>
    /// <param name="reasonCode"></param>
    /// <param name="jsonError"></param>
    /// <param name="cbObject"></param>
    private void OnAuthentificationFailed(int status, int reasonCode, string jsonError, object cbObject)
    {
        // Reason code 40206 clears the stored profile ID before the retry; every failure then
        // schedules another TryAuthentification.
        if (reasonCode == 40206)
        {
            BCRef.ResetStoredProfileId();
        }

        Debug.LogWarning("Player Authentication failed, details below");
        Debug.Log(jsonError);

        // Retries after the default 10 seconds of scaled time, so this wait stalls while
        // Time.timeScale is 0.
        StartCoroutine(RetryAfterXSeconds(TryAuthentification));
    }

    /// <summary>
    /// Order matters: ServerTime is set before its event fires, and IsReady is set before
    /// OnPlayerCountryUpdated, so listeners that build country leaderboard codes pass the readiness
    /// check.
    /// </summary>
    private void OnAuthentificationSuccess(string jsonResponse, object cbObject)
    {
        JsonData jsonData = JsonMapper.ToObject(jsonResponse);
        PlayerID = jsonData["data"]["profileId"].ToString();
        PlayerCountry = jsonData["data"]["countryCode"].ToString();
        // server_time is milliseconds since the Unix epoch, so a value of 90,000 gives the epoch
        // plus one and a half minutes.
        ServerTime = new DateTime(1970, 1, 1).AddMilliseconds((long)jsonData["data"]["server_time"]);
        ServerTimeIsUpdated = true;
        OnServerTimeUpdated?.Invoke(ServerTime);
        IsReady = true;
        OnPlayerCountryUpdated?.Invoke(PlayerCountry);
        Debug.Log("Authenticated");

        // if name is undefined or empty.
        if (string.IsNullOrWhiteSpace(OptionManager.GameDataLoaded.DisplayedName))
        {
            // A blank local name is filled from the server's playerName, and OnOptionChanged is
            // raised so option listeners see it.
            OptionManager.GameDataLoaded.DisplayedName = jsonData["data"]["playerName"].ToString();

            OptionManager.OnOptionChanged?.Invoke(OptionManager.GameDataLoaded);
        }
    }

    /// <summary>
    /// Authenticates a fresh convention player whose universal ID is the displayed name, or
    /// "unknown" without game data; PlayerID and PlayerCountry are emptied first.
    /// </summary>
    public void RegisterNewDemoPlayer(Action onSuccess = null)
    {
        PlayerCountry = "";
        PlayerID = "";
        ActiveConvPlayerName = OptionManager.GameDataIsLoaded ? OptionManager.GameDataLoaded.DisplayedName : "unknown";
        BCRef.AuthenticateUniversal(ActiveConvPlayerName, "cyberhook", true,
            (json, obj) =>
            {
                // onSuccess runs before the shared success handler, so inside it PlayerID and
                // PlayerCountry are still empty and IsReady keeps its previous value.
                onSuccess?.Invoke();
                OnAuthentificationSuccess(json, obj);
            }, OnAuthentificationFailed);
    }

    public bool DoNXConnect()
    {
        return false;
    }

    private IEnumerator RetryAfterXSeconds(Action callback, float retryTime = 10)
    {
        yield return new WaitForSeconds(retryTime);
        callback.Invoke();
    }

    #endregion BC_BASE
    #region BC_saveData

    /// <summary>
    /// Only the display name is pushed, and only outside convention mode once authenticated; calls
    /// made earlier are dropped, not queued.
    /// </summary>
    public void SendGameDataToServer()
    {
        if (MainManager.CONVENTION_MODE) return;
        if (IsReady)
        {
            BCRef.PlayerStateService.UpdateName(OptionManager.GameDataLoaded.DisplayedName, DefaultSuccessHandler);
        }
    }

    #endregion BC_saveData
    #region BC_MISC
    /// <summary>
    /// With checkInternet true, the cached poll result must also be true. Then the OS must report a
    /// network, and the final result is IsReady, so an unauthenticated client counts as offline.
    /// </summary>
    public static bool TestInternetCo(bool checkInternet = true)
    {
        if (checkInternet)
        {
            if (!_internetAvailability)
            {
                return false;
            }
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
            return false;

        return IsReady;
    }

    #endregion BC_MISC
    #region Analytics

    public static void SendAnalyticsEvent(string key)
    {
    }

    public static void SendAnalyticsEventTimeStart(string key)
    {
    }

    public static void SendAnalyticsEventTimeEnd(string key)
    {
    }

    #endregion Analytics
    #region Leaderboard

    /// <summary>
    /// Level IDs use '-' locally and '_' on the server; a null ID stays null.
    /// </summary>
    private static string BC_LevelID_Sanitize(string levelID)
    {
        string sanitizedID = levelID?.Replace('-', '_');
        return sanitizedID;
    }

    /// <summary>
    /// Inverse of the sanitiser, exact only for IDs that had no '_' before sanitising: "a_b-c" is
    /// sent as "a_b_c" and comes back as "a-b-c".
    /// </summary>
    private static string BC_LevelID_Restore(string BC_LevelID)
    {
        string restoredLevelID = BC_LevelID?.Replace('_', '-');
        return restoredLevelID;
    }

    /// <summary>
    /// Get the player's own entry in the leaderboard
    /// if no score or no LB then onFailed is called
    /// </summary>
    /// <param name="LB_Code"></param>
    public static void GetLBOwnSpot(string LB_Code, Action<BCLeaderboardEntry> onSuccess, Action onFailed)
    {
        //successCallback
        SuccessCallback SC = (json, obj) =>
        {
            try
            {
                JsonData entries = GetDataFromJson(json)["leaderboard"];

                // Only the first entry is delivered. An empty list calls neither onSuccess nor
                // onFailed, and an exception thrown by onSuccess itself is caught and reported
                // through onFailed.
                foreach (JsonData jsonLBentry in entries)
                {
                    onSuccess.Invoke(new BCLeaderboardEntry(jsonLBentry));
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                Debug.Log(json);
                onFailed?.Invoke();
            }
        };

        //failureCallback
        FailureCallback FC = (status, reasonCode, jsonError, cbObject) =>
        {
            // Reason codes only change the log message, except 40303, which also restarts
            // authentication on the singleton; onFailed is called in every case.
            if (reasonCode == 40499)
            {
                Debug.Log("Leaderboard doesn't exist yet");
            }
            else if (reasonCode == 40528)
            {
                Debug.Log("No score in leaderboard");
            }
            else if (reasonCode == 40303)
            {
                Debug.LogWarning("Player Session has expired trying to reconnect");
                GenericSingleton<BrainCloudManager>.Instance.TryAuthentification();
            }
            else
            {
                Debug.LogWarning("Failed to retrieve own spot form leaderboard => " + jsonError);
            }
            onFailed?.Invoke();
        };

        // Zero entries before and after asks for the player's own row only, in ascending score
        // order.
        BCRef.LeaderboardService.GetGlobalLeaderboardView(LB_Code,
            BrainCloudSocialLeaderboard.SortOrder.LOW_TO_HIGH,
            0,
            0,
            SC,
            FC);
    }

    public static void GetLeaderboardTopX(string LB_code, Action<List<BCLeaderboardEntry>> onSuccess)
    {
        SuccessCallback SC = (json, obj) =>
        {
            // A reply without a leaderboard block still yields an empty list; a failed request
            // only logs, so onSuccess is then never invoked.
            JsonData lb = GetDataFromJson(json)["leaderboard"];
            if (lb != null)
            {
                List<BCLeaderboardEntry> entryList = new List<BCLeaderboardEntry>();
                foreach (JsonData jsonLBentry in lb)
                {
                    entryList.Add(new BCLeaderboardEntry(jsonLBentry));
                }
                onSuccess.Invoke(entryList);
            }
            else
            {
                Debug.LogError("Couldn't parse leaderboard data !");
                Debug.Log(json);
                onSuccess.Invoke(new List<BCLeaderboardEntry>());
            }
        };

        FailureCallback FC = DefaultFailureHandler;

        // Requests entries at indexes 0 through 50 in ascending order, lowest scores first.
        BCRef.LeaderboardService.GetGlobalLeaderboardPage(LB_code,
            BrainCloudSocialLeaderboard.SortOrder.LOW_TO_HIGH,
            0,
            50,
            SC,
            FC);
    }

    public static void GetPlayerTimeAndURL(string LB_code, Action<float, string> callback)
    {
        SuccessCallback SC = (jsonResponse, cbObject) =>
        {
            JsonData json = GetDataFromJson(jsonResponse);

            JsonData scoreData = json["score"];

            // The score comes back in milliseconds and is converted to seconds; the replay URL is
            // "" when the score has no data block.
            callback.Invoke(scoreData.GetLong("score") / 1000F, scoreData["data"] != null ? scoreData["data"]["replayUrl"].ToString() : "");

        };

        FailureCallback FC = (status, reasonCode, jsonError, cbObject) =>
        {
            // Only the two codes logged as no time and no leaderboard answer (-1, ""), which tells
            // the caller there is no server time.
            if (reasonCode == 40528)
            {
                Debug.Log("Player doesn't have a time in the leaderboard");
            }
            else if (reasonCode == 40473)
            {
                Debug.Log("Leaderboard doesn't exist yet");
            }
            else
            {
                Debug.LogWarning("Failed getting leaderboard with code => " + LB_code + " - " + jsonError);
                return; // no answer about the time (offline or a server error): the caller keeps its local time
            }
            callback.Invoke(-1, "");
        };

        BCRef.LeaderboardService.GetPlayerScore(LB_code, -1, SC, FC);
    }
    #endregion Leaderboard
    #region BC_MISC_utils

    public static void UpdatePlayerAttribute(string attName, object value)
    {
        // Values are formatted inside quotes, so ("skin", 3) sends {'skin':'3'} and every
        // attribute goes out as a string.
        BCRef.PlayerStateService.UpdateAttributes(string.Format("{{'{0}':'{1}'}}", attName, value));
    }
    /// <summary>
    /// Every reply handler here reads the top-level data object of the response.
    /// </summary>
    private static JsonData GetDataFromJson(string json)
    {
        return JsonMapper.ToObject(json)["data"];
    }
    #endregion

    #region replay data manager og version

    protected static string GetReplayDataName(string levelName)
    {
        // Level "lvl-03" gives "ReplayData lvl-03.shr", so each level always maps to the same file
        // name.
        return "ReplayData " + levelName + ".shr";
    }

    /// <summary>
    /// Uploads the level's last replay, then sends its time with the replay URL
    /// </summary>
    /// <param name="level">Current Level</param>
    /// <param name="callbackNewUploadURL"> Called with the uploaded replay URL</param>
    public static void SendHighScore(SO_Level level, Action<string> callbackNewUploadURL)
    {
        SendHighScore(level.SerializedData.GetLastReplay().CloneReplayData(), GetReplayDataName(level.LevelUniqueID), callbackNewUploadURL);
    }

    public static void SendHighScore(ReplayData data, string replayName, Action<string> callbackNewUploadURL)
    {
        // The upload callbacks are registered for each upload and removed again by whichever of
        // them fires.
        BCRef.Client.RegisterFileUploadCallback(OnFileFinishUpload, OnFileFailedUpload);

        // The score is queued with an empty URL before the upload starts; OnFileFinishUpload
        // dequeues in FIFO order and fills in the download URL.
        _timesQueuedToSend.Enqueue(new LB_ScoreData(OptionManager.GameDataLoaded.DisplayedPlayerName,
                        data.FinalTime,
                        "",
                        data.SingleLevelUniqueID,
                        PlayerCountry,
                        callbackNewUploadURL
            ));

        // Uploaded as shareable and replacing any file of the same name, so each level keeps one
        // replay file in the folder.
        BCRef.FileService.UploadFileFromMemory(ReplayUserPath_Normal, replayName, true, true, SaveLoadManager.ConvertToByteArray(data), DefaultSuccessHandler, DefaultFailureHandler);
    }
    private static Queue<LB_ScoreData> _timesQueuedToSend = new Queue<LB_ScoreData>();
    /// <summary>
    /// Takes the oldest queued score, pairing uploads with scores in the order they were started;
    /// onUploadComplete gets the URL before the time is posted.
    /// </summary>
    private static void OnFileFinishUpload(string fileUploadId, string jsonResponse)
    {
        Debug.Log("Replay Uploaded");

        BCRef.Client.DeregisterFileUploadCallback();
        LB_ScoreData scoreData = _timesQueuedToSend.Dequeue();

        try
        {
            // A parse exception is only logged, and the score keeps the empty URL it was queued
            // with.
            scoreData.replayUrl = (string)GetDataFromJson(jsonResponse).TryGet("fileDetails")?.TryGet("downloadUrl");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error after upload finished => " + ex.Message);
            Debug.Log("Json received => " + jsonResponse);
        }

        scoreData.onUploadComplete?.Invoke(scoreData.replayUrl);

            SendPBTime(scoreData,OnHighScoreEvent);
    }

    /// <summary>
    /// The failed upload's score is discarded without being posted, and its onUploadComplete is
    /// never called; the count check avoids dequeuing from an empty queue.
    /// </summary>
    private static void OnFileFailedUpload(string fileUploadId, int statusCode, int reasonCode, string jsonResponse)
    {
        Debug.LogError($"Upload replay failed to complete: {fileUploadId} {statusCode} {reasonCode} {jsonResponse}");

        BCRef.Client.DeregisterFileUploadCallback();
        if (_timesQueuedToSend.Count > 0)
        {
            _timesQueuedToSend.Dequeue();
        }
    }

    /// <summary>
    /// Sends a time to the server with the level's stored replay URL
    /// </summary>
    public static void SendTime(SO_Level level, float customTime = -1)
    {
        // A customTime of -1 means the stored best time is used; the stored upload URL is sent, so
        // no replay is uploaded.
        SendPBTime(new LB_ScoreData(OptionManager.GameDataLoaded.DisplayedPlayerName,
                customTime == -1 ? level.SerializedData.BestTime : customTime,
                level.SerializedData.UploadURL,
                level.LevelUniqueID,
                PlayerCountry,
                null
            ),OnHighScoreEvent);
    }
    public static void SendTime(SO_Level level,Action<LevelRankStruct> onSuccess)
    {
        // Posts the stored best time and upload URL, reporting ranks to onSuccess instead of
        // OnHighScoreEvent.
        SendPBTime(new LB_ScoreData(OptionManager.GameDataLoaded.DisplayedPlayerName,
                level.SerializedData.BestTime,
                level.SerializedData.UploadURL,
                level.LevelUniqueID,
                PlayerCountry,
                null
            ),onSuccess);
    }
    public static void SendTime(SO_Level level,float customTime, Action<LevelRankStruct> onSuccess)
    {
        // Same as the overload above but with an explicit time; no -1 check is made here.
        SendPBTime(new LB_ScoreData(OptionManager.GameDataLoaded.DisplayedPlayerName,
                customTime,
                level.SerializedData.UploadURL,
                level.LevelUniqueID,
                PlayerCountry,
                null
            ),onSuccess);
    }


    /// <summary>
    /// Posts through the Custom_Post_Score script. When the reply has no rankData, onSuccess still
    /// receives default(LevelRankStruct), which callers see as zero ranks and a null levelID.
    /// </summary>
    private static void SendPBTime(LB_ScoreData dataToSend, Action<LevelRankStruct> onSuccess)
    {
        SuccessCallback SC = (jsonResponse, cbObject) =>
        {
            JsonData jsonData = GetDataFromJson(jsonResponse);

            if (jsonData != null && jsonData["response"] != null && jsonData["response"]["rankData"] != null)
            {
                onSuccess?.Invoke(new LevelRankStruct(jsonData["response"]["rankData"]));
            }
            else
            {
                Debug.LogWarning("Couldn't parse rank data info => " + jsonResponse);
                onSuccess?.Invoke(default);
            }
        };

        string JSONdata = JsonUtility.ToJson(dataToSend);
        BCRef.ScriptService.RunScript("Custom_Post_Score", JSONdata, SC, DefaultFailureHandler);
    }

    public static void SendMarathonTime(long time, string replayUrl)
    {
        // Milliseconds go to seconds and back, for example 83500 to 83.5 to 83500; the payload
        // carries the current marathon seed in place of a level ID.
        string JSONdata = JsonUtility.ToJson(new LB_ScoreData_Marathon(time / 1000f, replayUrl, MarathonManager.MarathonSeed, PlayerCountry));
        BCRef.ScriptService.RunScript("Custom_Post_Score", JSONdata, DefaultSuccessHandler, DefaultFailureHandler);
    }


    /// <summary>
    /// This is the struct made to send data to server 
    /// Allows to differenciate each LB (no use of BC LB system anymore) but also to add more data like source team
    /// </summary>
    [Serializable]
    private struct LB_ScoreData
    {
        public string playerName;

        /// <summary> time is a long (not a float!) this has to be send in ms and ** WITHOUT ** multi 1000 (Unlike the leaderboard!) </summary>
        public long time;
        public string replayUrl;

        public string levelID;
        public string countryCode;
        /// <summary>
        /// Used only locally to hand back the replay URL; JsonUtility does not serialise delegates,
        /// so it is left out of the posted JSON.
        /// </summary>
        public Action<string> onUploadComplete;

        /// <summary>
        /// Converts seconds to whole milliseconds by truncation, for example 12.3456 to 12345, and
        /// stores the level ID in its server ('_') form.
        /// </summary>
        public LB_ScoreData(string playerName, float floatTime, string replayUrl, string levelID, string countryCode, Action<string> onUploadComplete)
        {
            this.playerName = playerName;
            this.time = (long)(floatTime * 1000);
            this.replayUrl = replayUrl;
            this.levelID = BC_LevelID_Sanitize(levelID);
            this.countryCode = countryCode;
            this.onUploadComplete = onUploadComplete;
        }
    }
    [Serializable]
    private struct LB_ScoreData_Marathon
    {
        public long time;
        public string replayUrl;

        public string marathonSeed;
        public string countryCode;



        /// <summary>
        /// Same millisecond truncation as LB_ScoreData; no player name or level ID is sent.
        /// </summary>
        public LB_ScoreData_Marathon(float floatTime, string replayUrl, string marathonSeed, string countryCode)
        {
            time = (long)(floatTime * 1000);
            this.replayUrl = replayUrl;
            this.marathonSeed = marathonSeed;
            this.countryCode = countryCode;
        }
    }
    

    #endregion replay data manager

    #region Default handlers

    /// <summary>
    /// Only logs status, reason code and error JSON; no caller callback runs when this handler is
    /// used.
    /// </summary>
    private static void DefaultFailureHandler(int status, int reasonCode, string jsonError, object cbObject)
    {
        Debug.Log($"Failed | {status}  {reasonCode}  {jsonError}");
    }

    /// <summary>
    /// Ignores the reply, for calls whose result is not needed.
    /// </summary>
    private static void DefaultSuccessHandler(string jsonResponse, object cbObject)
    {
    }
    #endregion Default handlers
}
