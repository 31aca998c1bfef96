/*
 * Keeps one level's saved progress (best time, stars, counters, leaderboard ranks and unlock
 * state) alongside replays that are only held at runtime. During a run, BeginRecord starts a fresh
 * ActiveReplay and RecordPlayer samples the player and updates counters. EndRecording then
 * finishes the replay and passes its last timestamp to ProcessUnlock, which promotes the replay to
 * BestReplay when the time beats the record. GetReplay loads a best replay from local storage or
 * through SaveLoadManager and caches it. Leaderboard ranks are fetched at most once a minute
 * unless forced, and a pack class hands stored LevelData entries to matching SO_Level assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Linq;

[Serializable]
public class LevelData
{
    #region Struct

    [Serializable]
    struct LeaderboardRankUpdateStruct
    {
        public string ShortCode;
        public Action<int, int> UpdateAction;
    }
    #endregion

    #region Inspector

    [ReadOnly]
    public string LevelUniqueID;

    public int WorldIndex;

    [Obsolete("Please use GlobalGamepack indexes")]
    [HideInInspector]
    public int LevelIndex;

    [Header("Personnal Best")]
    [OptionalField]
    public float StarsHighest;

    /// <summary>
    /// A value of zero or below means no time is recorded yet, and ProcessUnlock then accepts any
    /// finish as the new best.
    /// </summary>
    public float BestTime;
    /// <summary>
    /// Set to UtcNow when a new best time is stored and to tick zero by ResetData.
    /// </summary>
    public DateTime DateBestTime;

    [Header("Counters")]
    [OptionalField]
    public int TryCounter;
    /// <summary>
    /// Per-run peak that BeginRecord resets, while OverallMaxSpeedCounter below keeps the peak
    /// across runs.
    /// </summary>
    [OptionalField]
    public float MaxSpeedCounter;
    [OptionalField]
    public float OverallMaxSpeedCounter;
    [OptionalField]
    public int HookCounter;
    [OptionalField]
    public int TotalHookCounter;
    [OptionalField]
    public int ShootCounter;
    [OptionalField]
    public int TotalShootCounter;
    [OptionalField]
    public int WinCounter;

    [Header("Ranking")]
    public int LB_rank_global;
    public int LB_maxRank_global;

    public int LB_Rank_country;
    public int LB_maxRank_country;

    [OptionalField]
    public int LB_Rank_friend;
    [OptionalField]
    public int LB_maxRank_friend;

    [Header("States")]

    public bool IsUnlocked;
    public bool IsComplete;

    public bool HasLocalReplay;
    #endregion

    #region Data

    /// <summary>
    /// Cache checked by GetReplay, so a non-null value is handed back without another load.
    /// </summary>
    [NonSerialized]
    public ReplayData BestReplay = null;

    [NonSerialized]
    public bool ReplayIsLoading;


    /// <summary>
    /// The run being recorded now; BeginRecord replaces it and ProcessUnlock copies it into
    /// BestReplay.
    /// </summary>
    [NonSerialized]

    public ReplayData ActiveReplay;

    public string PlayerName = "-";
    
    [Obsolete("Please use UploadURL for clarity purposes")]
    public string UploadID = "";

    #endregion

    #region Init

    /// <summary>
    /// Starting at -1000 puts a new instance more than 60 seconds behind realtimeSinceStartup, so
    /// its first rank update is not throttled.
    /// </summary>
    [NonSerialized]
    float _lastRankUpdateTimeStamp = -1000;

    /// <summary>
    /// Clears data, then looks up the SO_Level through GameManager when that singleton exists. The
    /// world index comes from TargetWorld, otherwise from searching the pack, or -1 if no world
    /// holds the level. If no level is found, an error is logged and WorldIndex and IsUnlocked stay
    /// at their defaults.
    /// </summary>
    public LevelData(string ID) 
    {
        LevelUniqueID = ID;

        ResetData();

        SO_Level targetLevel = null;

        if (GenericSingleton<GameManager>.IsInstantiated)
        {
            targetLevel = GenericSingleton<GameManager>.Instance.LevelPack.GetLevel(ID);
        }

        if (targetLevel == null)
        {
            Debug.LogError("No SO_Level parent found for creating new LevelData!\n" +"SO_Level is probably not added to GlobalGamePack\n");
        }
        else
        {
            if (targetLevel.TargetWorld != null)
            {
                WorldIndex = targetLevel.TargetWorld.Index;
            }
            else
            {
                Debug.Log("Parent Level doesn't have a targetworld, will assign the closed we can find");
                WorldIndex = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(targetLevel)?.Index ?? -1;
            }

            IsUnlocked = targetLevel.IsAlwaysUnlocked;
        }
    }
    /// <summary>
    /// Does not call ResetData, so PlayerName and UploadID keep their field initializers. Outside
    /// play mode, a level without TargetWorld leaves WorldIndex at 0.
    /// </summary>
    public LevelData(SO_Level parentLevel)
    {
        LevelUniqueID = parentLevel.LevelUniqueID;

        if (parentLevel.TargetWorld != null)
        {
            WorldIndex = parentLevel.TargetWorld.Index;
        }
        else
        {
            Debug.Log("Parent Level doesn't have a targetworld, will assign the closed we can find");
            if (Application.isPlaying)
            {
                WorldIndex = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(parentLevel)?.Index ?? -1;

            }
        }

        IsUnlocked = parentLevel.IsAlwaysUnlocked;

        BestReplay = null;
    }

    #endregion

    #region Upload url id compatibility


    /// <summary>
    /// Used to store online replay id for leaderboards (switch -> shorcode, wii -> pid, pc -> url )
    /// </summary>
    public string UploadURL{

        // Both property accessors go through UploadID, so the two names always read the same
        // value.
        get
        {
            return UploadID;
        }
        set
        {
            UploadID = value;
        }
    
    }
    #endregion

    #region Replay Return

    /// <summary>
    /// A local replay takes priority and is reloaded on each call even when BestReplay is cached.
    /// Without a callback, the method only fills the cache when it is empty. With a callback, a
    /// cached replay is returned at once, otherwise after the asynchronous load.
    /// </summary>
    public void GetReplay(Action<ReplayData> callback = null)
    {
        if (HasLocalReplay)
        {
            GenericSingleton<SaveLoadManager>.Instance.LoadReplayAsync_Local(this, replay =>
            {
                ReplayData received = RecieveReplay(replay);
                callback?.Invoke(received);
            });
            return;
        }

        if (callback == null)
        {
            if (BestReplay == null)
            {
                GenericSingleton<SaveLoadManager>.Instance.LoadReplayAsync(this, replay =>
                {
                    RecieveReplay(replay);
                });
            }
        }
        else
        {
            if (BestReplay == null)
            {
                GenericSingleton<SaveLoadManager>.Instance.LoadReplayAsync(this, replay =>
                {
                    callback(RecieveReplay(replay));
                });
            }
            else
            {
                callback(BestReplay);
            }
        }
    }

    /// <summary>
    /// Swaps a null result for an empty ReplayData of this level, so callers get an object and
    /// later GetReplay calls use the cache.
    /// </summary>
    ReplayData RecieveReplay(ReplayData replay)
    {
        if (replay == null)
        {
            Debug.LogWarning("Replay downloaded is null, creating a new one.");
        }

        BestReplay = replay ?? new ReplayData(LevelUniqueID);
        return BestReplay;
    }

    #endregion

    #region Save Function
    /// <summary>
    /// Counts a try, starts a new replay and zeroes the per-run counters. Overall speed and the
    /// total hook and shoot counters carry over.
    /// </summary>
    public void BeginRecord(PlayerController targetPlayer)
    {
        TryCounter++;

        ActiveReplay = null; // cleaning old replay
        ActiveReplay = new ReplayData(LevelUniqueID);
        ActiveReplay.BeginRecord(targetPlayer);

        MaxSpeedCounter = HookCounter = ShootCounter = 0;
    }

    /// <summary>
    /// Starts recording lazily if no run is active, so the first sample also counts as a try.
    /// </summary>
    public void RecordPlayer(PlayerController targetPlayer, float timeSinceStart, bool importantRecord = false)
    {
        if (ActiveReplay == null)
        {
            BeginRecord(targetPlayer);
        }

        MaxSpeedCounter = Mathf.Max(MaxSpeedCounter, targetPlayer.ActiveSpeed.MagnitudeToKPH());
        OverallMaxSpeedCounter = Mathf.Max(OverallMaxSpeedCounter, targetPlayer.ActiveSpeed.MagnitudeToKPH());
        // Flags come from TimeStampLevelData's next timestamp; each call where it is a hook launch
        // adds one to both the run count and the total count.
        HookCounter += TimeStampLevelData.GetNextTimeStamp.IsHookLaunch ? 1 : 0;
        TotalHookCounter += TimeStampLevelData.GetNextTimeStamp.IsHookLaunch ? 1 : 0;
        ShootCounter += TimeStampLevelData.GetNextTimeStamp.IsShooting ? 1 : 0;
        TotalShootCounter += TimeStampLevelData.GetNextTimeStamp.IsShooting ? 1 : 0;


        ActiveReplay?.RecordPlayer(targetPlayer, timeSinceStart, importantRecord);

    }

    /// <summary>
    /// Records a position reset at the given time into the active replay.
    /// </summary>
    public void ResetAt(PlayerController targetPlayer, float timeSinceStart)
    {
        if (ActiveReplay == null)
            Debug.LogError("ActiveReplay is null =>  Can't reset player position for replay");


        ActiveReplay.ResetAt(targetPlayer, timeSinceStart);
    }

    /// <summary>
    /// Final add, called when the player ends the level aka enter the finish-zone.
    /// Only at his point active replay is sent to global memory
    /// </summary>
    public void EndRecording()
    {
        // The name is taken at finish time from the loaded options, so the stored record shows the
        // current display name.
        PlayerName = OptionManager.GameDataLoaded.DisplayedName;

        ActiveReplay.EndRecording();


        WinCounter++;

        // The completion time is the TimeStamp of the last history entry; for example, a last
        // entry at 42.5 calls ProcessUnlock(42.5).
        ProcessUnlock(ActiveReplay.RecordHistory[ActiveReplay.RecordHistory.Length - 1].TimeStamp);
    }

    /// <param name="newTime"> LAST completion-time, no history at the moment</param>
    public void ProcessUnlock(float newTime)
    {
        // With BestTime 50, a time of 42.5 is accepted and a time of 55 is ignored; with BestTime
        // 0, the first finish is accepted.
        if (newTime < BestTime || BestTime <= 0)
        {

            var targetPack = GenericSingleton<GameManager>.Instance.LevelPack.GetPackWithLevelID(LevelUniqueID);

            if (targetPack == null)
            {
                Debug.LogError("No pack found for level => " + ToString() + " aborting bestTime event!");
                return;
            }

            // Pack stars are read before the update so UpdateStarCount receives both the old and
            // the new totals.
            int oldPackStar = targetPack.GetPackStarsUnlocked(true);


            // The run just finished becomes the best replay.
            BestReplay = GetLastReplay();
            DateBestTime = DateTime.UtcNow;
            BestTime = newTime;

            var level = targetPack.GetLevelFromID(LevelUniqueID, 0);
            if (level != null)
            {
                // Max keeps StarsHighest from dropping even if the star thresholds change.
                StarsHighest = Mathf.Max(StarsHighest, level.GetStarsUnlocked(BestTime));
            }

            Debug.Log("Level " + ToString() + " new best time => " + BestTime);


            int newPackStar = targetPack.GetPackStarsUnlocked(true);
            GameManager.UpdateStarCount(targetPack, oldPackStar, newPackStar);
        }
    }

    /// <summary>
    /// True when the candidate time earns more stars than the current best time does.
    /// </summary>
    bool HasUnlockedMoreStars(float newTime)
    {
        SO_Level targetLevel = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(LevelUniqueID, 0);
        return targetLevel.GetStarsUnlocked(BestTime) < targetLevel.GetStarsUnlocked(newTime);
    }

    #endregion

    #region Misc
    /// <summary>
    /// Clears best time, name, date, upload id and states; counters, ranks and StarsHighest are
    /// kept.
    /// </summary>
    public void ResetData()
    {
        BestTime = 0;
        PlayerName = "-";
        DateBestTime = new DateTime(0);
        UploadURL = "";

        IsUnlocked = false;
        IsComplete = false;
    }

    /// <summary>
    /// Returns a shallow copy, so reference fields such as the replays are shared with the
    /// original.
    /// </summary>
    public LevelData CloneLevelData()
    {
        LevelData clone = new LevelData(LevelUniqueID);

        return (LevelData)MemberwiseClone();
    }

    /// <summary>
    /// Saving is delegated to SaveLoadManager only once its singleton exists; otherwise the attempt
    /// is just logged.
    /// </summary>
    public void Save()
    {
        if (GenericSingleton<SaveLoadManager>.IsInstantiated)
        {
            SaveLoadManager.SaveLevelData(this);
        }
        else
        { 
            Debug.Log("Saveloadmanager is not init, can't save leveldata "+ ToString()); 
        }
    }

    public ReplayData GetLastReplay()
    {
        if (ActiveReplay == null)
        {
            Debug.LogWarning("ActiveReplay is null in GetLastReplay()");
        }

        return ActiveReplay;
    }

    /// <summary>
    /// For example, ID "abc" gives "LevelData - abc"; an empty or whitespace ID throws.
    /// </summary>
    public string GetFileName()
    {
        if (string.IsNullOrWhiteSpace(LevelUniqueID))
        {
            throw new System.NullReferenceException("No LevelUniqueID found for leveldata => " + ToString());
        }
        return "LevelData - " + LevelUniqueID;
    }
    #endregion

    #region Online Logic

    #region Online: Leaderboards

    /// <summary>
    /// Throttled to one request per 60 seconds of real time. With the last update at 100 s, a call
    /// at 130 s only runs the callback with the stored ranks, while a call at 170 s fetches.
    /// forceUpdate skips the check.
    /// </summary>
    public void UpdateLeaderboardRank(Action finishedCallback = null, bool autoSave = true,bool forceUpdate = false)
    {
        if(Time.realtimeSinceStartup - _lastRankUpdateTimeStamp < 60f && !forceUpdate)
        {
            
            finishedCallback?.Invoke();
            return;
        }

        // The timestamp is set before the request, so calls made while it is pending are throttled
        // too.
        _lastRankUpdateTimeStamp = Time.realtimeSinceStartup;

        BrainCloudManager.GetLevelRanks(LevelUniqueID, rankData =>
        {
            OnRanksReceived(rankData);
            finishedCallback?.Invoke();
        });
    }
    #endregion

    #endregion

    #region Update ranks

    void UpdateLevelCountryRank(int rank, int maxRank)
    {
        LB_maxRank_country = maxRank;
        LB_Rank_country = rank;
    }
    void UpdateLevelGlobalRank(int rank, int maxRank)
    {
        LB_maxRank_global = maxRank;
        LB_rank_global = rank;
    }

    /// <summary>
    /// Copies the country and global rank pairs from the response.
    /// </summary>
    void OnRanksReceived(BrainCloudManager.LevelRankStruct rankData)
    {
        UpdateLevelCountryRank(rankData.country.rank, rankData.country.max_rank);
        UpdateLevelGlobalRank(rankData.global.rank, rankData.global.max_rank);
    }

    #endregion

    #region Overrides

    public override string ToString()
    {
        return LevelDataString(LevelUniqueID);
    }

    /// <summary>
    /// Static so a label can be built from an ID without an instance.
    /// </summary>
    public static string LevelDataString(string uniqueID) => ("LevelData # " + uniqueID);


    #endregion
}

[Serializable]
public class LevelDataPack_Switch
{
    /// <summary>
    /// The {0} placeholder is filled with FileName by FilePath.
    /// </summary>
    public const string SaveLocation = "saveData:/CyberHook/{0}";

    public const string FileName = "LevelDataPack.ldp";
    public const int FileSize = 0x10000;

    #region Settings

    // Leveldata used for pack (Leveldata variables will be added for future updates)
    public LevelData[] AllLevelDatas;

    public string FilePath
    {
        get { return string.Format(SaveLocation, FileName); }
    }

    /// <summary>
    /// Gives each stored LevelData to a matching SO_Level. Null entries and IDs with no level in
    /// the pack are skipped.
    /// </summary>
    public void ApplyToLevelPack(Levelpack targetPack)
    {
        if (AllLevelDatas == null)
        {
            Debug.Log("Level data pack is null => new game or not loaded");
            return;
        }

        Debug.Log("Level data length is => " + AllLevelDatas.Length);

        //loop on every data 
        for (int i = 0; i < AllLevelDatas.Length; i++)
        {
            if (AllLevelDatas[i] == null)
                continue;

            List<SO_Level> levels = targetPack.GetLevels(AllLevelDatas[i].LevelUniqueID);

            if (levels.Count == 0)
            {
                Debug.Log("No level found for data => " + AllLevelDatas[i].LevelUniqueID);
                continue;
            }


            // Only the first level without loaded data receives the entry, then the search stops.
            for (int s = 0; s < levels.Count; s++)
            {
                if (!levels[s].DataIsLoaded)
                {
                    levels[s].SerializedData = AllLevelDatas[i];
                    break;
                }
            }

        }
    }
    #endregion

    public void Load()
    {

    }

    public void Save(Levelpack levelPack) 
    {

    }
}
