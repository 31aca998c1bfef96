/*
 * Boots the GOG Galaxy SDK once per game session and exposes its stats and achievements through
 * static calls. Awake initializes the SDK and starts sign-in, and Update pumps ProcessData every
 * frame so that the SDK can deliver its listener callbacks. A successful sign-in requests the
 * user's stats. Only when that request succeeds does the _statsRetrieved flag open the Static API
 * through CanUseGOGStats. If sign-in fails or the connection is lost, sign-in is retried after ten
 * real-time seconds, and every store reports its result through one shared upload listener.
 */
using System.Collections;
using Galaxy.Api;

[UnityEngine.DisallowMultipleComponent]
public class GogGalaxyManager : UnityEngine.MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Set by the first Awake to run. Later copies destroy themselves, and OnDestroy clears this
    /// field only when the owning instance is destroyed.
    /// </summary>
    private static GogGalaxyManager singleton;

    public static GogGalaxyManager Instance
    {
        get
        {
            // AddComponent runs Awake at once, and Awake assigns singleton, so the new object
            // becomes the instance even though the fresh component is returned directly here.
            if(singleton == null)
                return new UnityEngine.GameObject("GogGalaxyManager").AddComponent<GogGalaxyManager>();

            return singleton;
        }
    }

    public static bool IsInitialized()
    {
        // True only after GalaxyInstance.Init succeeded in Awake. A failed Init leaves the manager
        // alive but uninitialized, so every stat call is refused.
        return singleton != null && singleton.isInitialized;
    }

    #endregion
    
    #region Members

    public string clientID     = "YOUR_GOG_CLIENT_ID";
    public string clientSecret = "YOUR_GOG_CLIENT_SECRET";

    private bool isInitialized = false;
    /// <summary>
    /// Set only by the retrieve-success callback. Every stat read and write is gated on it in
    /// CanUseGOGStats.
    /// </summary>
    public  bool _statsRetrieved = false;
    /// <summary>
    /// Raised when sign-in starts in Awake and lowered by either retrieve callback.
    /// </summary>
    public  bool _isRetrievingStats = false;

    #endregion
    #region Delegates

    /// <summary>
    /// The listeners are static and created once, so the same instances are handed to the SDK on
    /// every request and every retry.
    /// </summary>
    private static StatsListener _onStatsReceived = new StatsListener(OnStatsRetrievedSucessFully, OnStatsRetrievedSucessFailed);

    private class StatsListener : IUserStatsAndAchievementsRetrieveListener
    {
        public System.Action<GalaxyID, IUserStatsAndAchievementsRetrieveListener.FailureReason> OnFail;
        public System.Action<GalaxyID>                                                          OnSucess;

        public StatsListener(System.Action<GalaxyID> sucessCallback,
            System.Action<GalaxyID, IUserStatsAndAchievementsRetrieveListener.FailureReason> failCallback)
        {
            OnSucess = sucessCallback;
            OnFail   = failCallback;
        }

        public override void OnUserStatsAndAchievementsRetrieveFailure
        (GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
        {
            OnFail?.Invoke(userID, failureReason);
        }

        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            OnSucess?.Invoke(userID);
        }
    }

    private static AuthListener _onAuthRecieved = new AuthListener(OnAuthSucceed, OnAuthFail, OnAuthLost);

    private class AuthListener : IAuthListener
    {
        public System.Action<IAuthListener.FailureReason> OnFail;
        public System.Action                              OnSucess;
        public System.Action                              OnLost;

        public AuthListener(System.Action sucessCallback, System.Action<IAuthListener.FailureReason> failCallback,
            System.Action lostCallback)
        {
            OnSucess = sucessCallback;
            OnFail   = failCallback;
            OnLost   = lostCallback;
        }

        public override void OnAuthSuccess()
        {
            OnSucess?.Invoke();
        }

        public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
        {
            OnFail?.Invoke(failureReason);
        }

        public override void OnAuthLost()
        {
            OnLost?.Invoke();
        }
    }

    private static StatsUploadListener _onStatsStored = new StatsUploadListener(OnStatsStoreSuccess, OnStatsStoreFailed);

    private class StatsUploadListener : IStatsAndAchievementsStoreListener
    {
        public System.Action<IStatsAndAchievementsStoreListener.FailureReason> OnFail;
        public System.Action                                                    OnSucess;

        public StatsUploadListener(System.Action sucessCallback,
            System.Action<IStatsAndAchievementsStoreListener.FailureReason> failCallback)
        {
            OnSucess = sucessCallback;
            OnFail   = failCallback;
        }

        public override
            void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason failureReason)
        {
            OnFail?.Invoke(failureReason);
        }

        public override void OnUserStatsAndAchievementsStoreSuccess()
        {
            OnSucess?.Invoke();
        }
    }

    #region Functions

    private static void OnStatsStoreSuccess()
    {
        UnityEngine.Debug.Log("Success storing GOG stats");
    }

    private static void OnStatsStoreFailed(IStatsAndAchievementsStoreListener.FailureReason reason)
    {
        UnityEngine.Debug.LogError("Failed storing GOG stats: Reason => " + reason);
    }

    private static void OnStatsRetrievedSucessFully(GalaxyID unused)
    {
        UnityEngine.Debug.Log("GOG Stats received");
        // Opens the gate in CanUseGOGStats. The GalaxyID argument is ignored.
        Instance._statsRetrieved   = true;
        Instance._isRetrievingStats = false;
    }
    private static void OnStatsRetrievedSucessFailed(GalaxyID             unused,
    IUserStatsAndAchievementsRetrieveListener.FailureReason fail)
    {
        UnityEngine.Debug.LogError("Failed to retrieve GoG stats => " + fail);
        // _statsRetrieved stays false, so stats remain unavailable. This callback issues no new
        // retrieve request.
        Instance._isRetrievingStats = false;
    }

    private static void OnAuthSucceed()
    {
        UnityEngine.Debug.Log("Signed in GoG");
        // Stats are requested only after sign-in, for the signed-in user. The result arrives in
        // OnStatsRetrievedSucessFully or OnStatsRetrievedSucessFailed.
        GalaxyInstance.Stats().RequestUserStatsAndAchievements(GalaxyInstance.User().GetGalaxyID(), _onStatsReceived);
    }
    private static void OnAuthFail(IAuthListener.FailureReason reason)
    {
        UnityEngine.Debug.LogError("GOG Auth failed: reason => " + reason + "\nRetrying in 10 seconds");
        // Each failure schedules a single retry, and a failure of that retry schedules the next
        // one, so sign-in is attempted every ten seconds until it succeeds.
        Instance.StartCoroutine(ReconnectCoroutine());
    }

    private static void OnAuthLost()
    {
        UnityEngine.Debug.LogWarning("GoG connection lost, retrying in 10 seconds");
        Instance.StartCoroutine(ReconnectCoroutine());
    }

    private static IEnumerator ReconnectCoroutine()
    {
        // This is a real-time wait, so it still elapses when Time.timeScale is zero, for example
        // while the game is paused.
        yield return new UnityEngine.WaitForSecondsRealtime(10f);
        GalaxyInstance.User().SignInGalaxy(false, _onAuthRecieved);
    }

    #endregion

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        // A second manager removes its own GameObject, so the SDK is initialized only once.
        if (singleton != null)
        {
            Destroy(gameObject);
            return;
        }
        
        // Assigned before Init, so a failed Init still leaves exactly one registered instance,
        // with isInitialized left false.
        singleton = this;
        DontDestroyOnLoad(gameObject);

        try
        {
            GalaxyInstance.Init(new InitParams(clientID, clientSecret));
        }
        catch (GalaxyInstance.Error err)
        {
            UnityEngine.Debug.LogError("Failed to initialize GOG Galaxy: Error = " + err,this);
            return;
        }

        UnityEngine.Debug.Log("Galaxy SDK was initialized", this);
        isInitialized = true;

        UnityEngine.Debug.Log("Trying to sign in");
        GalaxyInstance.User().SignInGalaxy(false, _onAuthRecieved);
        // Marks retrieval as under way before the sign-in result arrives. The chain continues in
        // OnAuthSucceed.
        _isRetrievingStats = true;
        
    }

    private void OnDestroy()
    {
        if (singleton != this)
            return;
        
        singleton = null;
        
        // Shutdown is called only when Init succeeded.
        if (!isInitialized)
            return;

        GalaxyInstance.Shutdown(true);
    }

    private void Update()
    {
        if (!isInitialized)
            return;

        // Without this per-frame pump, no SDK listener is ever called, neither for auth nor for
        // stats.
        GalaxyInstance.ProcessData();
    }

    #endregion

    #region Static API

    public static void UnlockAchievement(string achievementName)
    {
        if (!CanUseGOGStats())
            return;

        GalaxyInstance.Stats().SetAchievement(achievementName);
        // Each unlock is stored immediately, whereas SetStat leaves storing to StoreStats.
        GalaxyInstance.Stats().StoreStatsAndAchievements(_onStatsStored);
    }

    public static void SetStat(string statName, int value)
    {
        if (!CanUseGOGStats())
            return;

        GalaxyInstance.Stats().SetStatInt(statName.ToString(), value);
        // Passes the new value to AchievementManager so that it can unlock achievements tied to
        // this stat.
        GenericSingleton<AchievementManager>.Instance.CheckAchievements(statName, value);

    }

    public static void SetStat(string statName, float value)
    {
        if (!CanUseGOGStats())
            return;

        GalaxyInstance.Stats().SetStatFloat(statName.ToString(), value);
        GenericSingleton<AchievementManager>.Instance.CheckAchievements(statName, value);
    }

    public static int GetStat(string statName, out int stat)
    {
        // stat is reset first, so callers get 0 when stats are unavailable. The return value
        // always equals stat.
        stat = 0;
        if (!CanUseGOGStats())
            return 0;
        stat = GalaxyInstance.Stats().GetStatInt(statName.ToString());
        return stat;
    }

    public static float GetStat(string statName, out float stat)
    {
        stat = 0;
        if (!CanUseGOGStats())
            return 0;
        stat = GalaxyInstance.Stats().GetStatFloat(statName.ToString());
        return stat;
    }

    public static void AddStat(string statName, int addValue)
    {
        int currentStat = 0;
        // If stats are unavailable, GetStat yields 0 and SetStat returns early, so nothing is
        // written. Otherwise, with a stored 5 and an addValue of 2, SetStat writes 7 and runs the
        // achievement check with 7.
        SetStat(statName, GetStat(statName, out currentStat) + addValue);
    }

    public static void AddStat(string statName, float addValue)
    {
        float currentStat = 0;
        SetStat(statName, GetStat(statName, out currentStat) + addValue);
    }

    public static void StoreStats()
    {
        if (!CanUseGOGStats())
        {
            UnityEngine.Debug.Log("Can't store gog stats");
            return;
        }

        UnityEngine.Debug.Log("STORING STATS GOG");
        GalaxyInstance.Stats().StoreStatsAndAchievements(_onStatsStored);
    }

    /// <summary>
    /// Shared by the demo-mode message and the not-initialized message, so only the first of the
    /// two is ever logged.
    /// </summary>
    private static bool               _displayedWarning   = false;
    private static float              _lastStatErrorTimeStamp = 0f;
    
    public static bool CanUseGOGStats()
    {
        // The checks run in this order: demo mode, SDK init, replay, and then retrieved stats
        // together with live sign-in.
        if (MainManager.CONVENTION_MODE)
        {
            if (!_displayedWarning)
                UnityEngine.Debug.Log("Stats deactivated in demo mode");

            _displayedWarning = true;
            return false;
        }
        
        if (!IsInitialized())
        {
            if (!_displayedWarning)
            {
                _displayedWarning = true;
                UnityEngine.Debug.LogWarning("GoGManager is not init, can't use Stats");
            }

            return false;
        }
        
        if (GameManager.IsInReplay)
            return false;

        // Limits this log to once per three real-time seconds. With the stamp at 0, a call at 2.5
        // s logs nothing, while a call at 3.2 s logs and moves the stamp to 3.2.
        if (Instance._statsRetrieved == false && (UnityEngine.Time.realtimeSinceStartup - _lastStatErrorTimeStamp) > 3f)
        {
            UnityEngine.Debug.Log("Stats are not yet retrieved");
            _lastStatErrorTimeStamp = UnityEngine.Time.realtimeSinceStartup;
        }

        // Connection state is checked on every call. After an auth loss, stats stay blocked until
        // sign-in returns, even though _statsRetrieved is still true.
        return Instance._statsRetrieved && GalaxyInstance.User().SignedIn() && GalaxyInstance.User().IsLoggedOn();
    }
    #endregion
}
