/*
 * Tracks a marathon, a run through an ordered array of levels with a shared timer and one replay
 * recording, all in static state. StartMarathon checks the array, resets any previous run, stores
 * seed and version, starts a leaderboard lookup and launches the first level. On each level end,
 * TryProcessNextLevel advances the index and either switches to the next level or ends the
 * recording. Best time and upload id live in per-seed data from the serializer, cached until the
 * marathon stops.
 */
using GameSparks.Core;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class MarathonManager : GenericSingleton<MarathonManager>
{
    public static bool MARATHON_ACTIVE = false;
    public static int MarathonLevelIndex = 0;
    public static float MarathonTime = 0.0f;

    public static SO_Level[] MarathonLevelArray;
    public static ReplayData ActiveMarathonReplayData;

    public static string MarathonSeed;
    public static string MarathonVersion;

    /// <summary>
    /// Cached result for the current seed and version; reset by StopMarathon.
    /// </summary>
    private static MarathonSerializedData _cachedActiveMarathonData;
    
    /// <summary>
    /// Looked up from the serializer on first use; if the lookup yields null, the next call tries
    /// again.
    /// </summary>
    public static MarathonSerializedData GetActiveMarathonData()
    {
        if(_cachedActiveMarathonData == null) OwnMarathonSerializer.TryGetSerializedData(MarathonSeed, MarathonVersion, out _cachedActiveMarathonData);
        return _cachedActiveMarathonData;
    }

    /// <summary>
    /// Created statically but initialised in Start only after the save and game managers exist.
    /// </summary>
    public static MarathonSerializer OwnMarathonSerializer = new MarathonSerializer();

    private static GSData _retrievedLeaderboard;
    /// <summary>
    /// Reads and writes the cached marathon data, so it needs a non-null result from
    /// GetActiveMarathonData.
    /// </summary>
    public static float RetrievedPB
    {
        get 
        { 
            return GetActiveMarathonData().BestTime;
        }
        set
        {
            GetActiveMarathonData().BestTime = value;
        }    
    }
    public static string RetrievedUploadURL
    {
        get
        {
            return GetActiveMarathonData().UploadID;
        }
        set
        {
            GetActiveMarathonData().UploadID = value;
        }
    }
    
    public static GSData RetrievedLeaderboard 
    { 
        get
        {
            return _retrievedLeaderboard;
        } 
        set
        {
            _retrievedLeaderboard = value;
        }
    }
    private IEnumerator Start()
    {
        yield return new WaitForManager<SaveLoadManager>();
        yield return new WaitForManager<GameManager>();
        OwnMarathonSerializer.Init();
    }

    public static void UpdateTempMarathonInfo(string seed, string version)
    {
        MarathonSeed = seed;
        MarathonVersion = version;
    }
    /// <summary>
    /// Does nothing when no marathon is active; otherwise resets the run, saves the serializer and
    /// clears the cached data and leaderboard.
    /// </summary>
    public static void StopMarathon()
    {
        if (!MARATHON_ACTIVE) return;

        MarathonLevelIndex = 0;
        MarathonTime = 0.0f;
        MarathonLevelArray = null;
        MARATHON_ACTIVE = false;

        OwnMarathonSerializer.Save();

        _cachedActiveMarathonData = null; 
        _retrievedLeaderboard = null;
    }

    public static void StartMarathon(SO_Level[] levelArray, string newSeed, string version)
    {
        if(levelArray == null)
        {
            Debug.LogWarning("Level array provided to Marathon is null!");
            return;
        }

        if(levelArray.Length == 0)
        {
            Debug.LogWarning("Level array provided to Marathon is empty!");
            return;
        }

        // Replay data is built from the unique ids of the levels, in array order.
        string[] ids = levelArray.Select(a => a.LevelUniqueID).ToArray();

        if (ids == null)
        {
            Debug.LogError("Failed getting ids from levelarray");
            return;
        }

        ActiveMarathonReplayData = new ReplayData(ids);

        if(ActiveMarathonReplayData == null)
        {
            Debug.LogError("Failed to create marathonReplayData");
            return;
        }
        
        // The previous run is stopped before the new seed is stored, so its save and cache reset
        // apply to the old run.
        StopMarathon();

        MarathonSeed = newSeed;
        MarathonVersion = version;
        MarathonLevelArray = levelArray;
        MARATHON_ACTIVE = true;

        SeekLeaderboard();
        // The rank update is skipped when no data exists for this seed and version.
        GetActiveMarathonData()?.UpdateLeaderboardRank();

        levelArray[0].Launch();
    }

    public static void LoadNextLevel(LevelManager targetLIM)
    {
        // Uses the current index, so TryProcessNextLevel must have advanced it first.
        TimeStampLevelData.SetNextLevelToLoad(MarathonLevelArray[MarathonLevelIndex].LevelUniqueID);
        TimeStampLevelData.SetIsWin();
        ActiveMarathonReplayData.RecordPlayer(targetLIM.Player,MarathonTime,true);
        GameManager.ActiveLevel = MarathonLevelArray[MarathonLevelIndex];
        targetLIM.SwitchLevel(MarathonLevelArray[MarathonLevelIndex]);
    }

    public static bool TryProcessNextLevel(LevelManager targetLIM)
    {
        // With three levels, finishing index 2 moves the index to 3. That is not below 3, so
        // recording ends and false is returned.
        MarathonLevelIndex++;
        AutoFade.StartFade(0.1f, 0.25f, 0.5f);
        HidSixAxisSensor.StopAllVibrations();
        if (MarathonLevelIndex < MarathonLevelArray.Length)
        {
            LoadNextLevel(targetLIM);
            return true;
        }
        else
        {
            ActiveMarathonReplayData.EndRecording();
            return false;
        }
    }

    public static void CheckNeedRecordPlayer(PlayerController playerController)
    {
        // The first level starts the recording and stamps it with the marathon version; later
        // levels append the player at the current marathon time.
        if(MarathonLevelIndex == 0)
        {
            ActiveMarathonReplayData.BeginRecord(playerController);
            ActiveMarathonReplayData.Leaderboard_Version = MarathonVersion;
        }
        else
        {
            ActiveMarathonReplayData.RecordPlayer(playerController,MarathonTime,true);
        }
    }

    public static void SeekLeaderboard()
    {
        GenericSingleton<MarathonManager>.Instance.StartCoroutine(SeekLeaderboardCoroutine());
    }

    public static void RestartMarathon()
    {
        if(MARATHON_ACTIVE)
        {
            // StartMarathon keeps its own reference to the array, so the null StopMarathon writes
            // to MarathonLevelArray does not affect the restart, which resets the index to 0.
            StartMarathon(MarathonLevelArray, MarathonSeed, MarathonVersion);
        }
        else
        {
            Debug.LogWarning("Marathon is not in progress, can't restart");
        }
    }

    private static IEnumerator SeekLeaderboardCoroutine()
    {

        // Starts from the locally stored values so a result exists even if the server never
        // answers.
        RetrievedPB = GetActiveMarathonData().BestTime;
        RetrievedUploadURL = GetActiveMarathonData().UploadID;

        float timeStampStart = Time.time;
        // Waits for the service to be ready, or for 2 s once its manager exists, then asks anyway.
        yield return new WaitUntil(() => GenericSingleton<BrainCloudManager>.IsInstantiated && (BrainCloudManager.IsReady || Time.time - timeStampStart > 2.0f));
        if (!BrainCloudManager.IsReady)
        {
            Debug.LogWarning("Could not retrieve playerID for leaderboard, (but we'll try anyway!)");
        }
        string leaderboardID = BrainCloudManager.GetMarathonCountryLB_Code("");
        
        Debug.Log("Retreiving PB from server / local is => " + RetrievedPB);

        // The server callback overwrites the best time and upload id in the cached marathon data.
        Action<float, string> onResult =
            (time, replayURl) =>
            {
                RetrievedPB = time;
                RetrievedUploadURL = replayURl;
                GetActiveMarathonData().BestTime = RetrievedPB;
                Debug.Log("Retrieved country leaderboard with time_taken => " + RetrievedPB);
            };
        BrainCloudManager.GetPlayerTimeAndURL(leaderboardID, onResult);
    }
}
