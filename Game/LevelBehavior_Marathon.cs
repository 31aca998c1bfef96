/*
 * Plays one level of a marathon, a chain of levels timed as a single run, with the clock, replay
 * and best-time data held in MarathonManager. GameLoop advances MarathonTime and mirrors it into
 * the level manager, and EndLoop hands off to the next level while one remains. The final finish
 * compares the total against the stored best. A first or better time is queued in milliseconds and
 * paired with the replay upload in OnUploadComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class LevelBehavior_Marathon : ALevelBehavior
{
    public LevelBehavior_Marathon(LevelManager parentManager) : base(parentManager)
    {
    }

    Queue<long> _timesWaitingToBeSent = new Queue<long>();

    /// <summary>
    /// The setter ignores writes, so base code cannot reset the run clock; marathon time is pushed
    /// through _parentManager.TimeSinceStart instead.
    /// </summary>
    protected override float TimeSinceStart
    {
        get => base.TimeSinceStart;
        set { }
    }

    /// <summary>
    /// Best time, upload URL and leaderboard live in MarathonManager, so they carry from one
    /// marathon level to the next.
    /// </summary>
    protected override float RetrievedPB
    {
        get => MarathonManager.RetrievedPB;
        set => MarathonManager.RetrievedPB = value;
    }

    protected override string RetrievedUploadURL
    {
        get => MarathonManager.RetrievedUploadURL;
        set => MarathonManager.RetrievedUploadURL = value;
    }

    protected override GSData RetrievedLeaderboard
    {
        get => MarathonManager.RetrievedLeaderboard;
        set => MarathonManager.RetrievedLeaderboard = value;
    }

    public override void Init()
    {
        base.Init();

        _parentManager.TimeSinceStart = MarathonManager.MarathonTime;
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        // Only the first level of the run zeroes the clock; later levels continue it.
        if (MarathonManager.MarathonLevelIndex == 0)
        {
            MarathonManager.MarathonTime = 0;

            _parentManager.TimeSinceStart = MarathonManager.MarathonTime;
        }

        yield return base.BeginLoopCoroutine();

        MarathonManager.CheckNeedRecordPlayer(_parentManager.Player);
    }

    public override void BeginLoopFinished()
    {
        base.BeginLoopFinished();

        _parentManager.TimeSinceStart = MarathonManager.MarathonTime;
    }

    protected override void GameLoop()
    {
        base.GameLoop();

        // Unscaled delta keeps the clock at real time whatever Time.timeScale is, and paused
        // frames are not counted.
        if (!PauseManager.IsPaused)
        {
            MarathonManager.MarathonTime += Time.unscaledDeltaTime;
        }

        _parentManager.TimeSinceStart = MarathonManager.MarathonTime;

        if (_parentManager.Player)
        {
            MarathonManager.ActiveMarathonReplayData.RecordPlayer(_parentManager.Player, MarathonManager.MarathonTime);
        }
    }

    protected override void OnPlayerKilledCallBack(GameObject killer)
    {
        // Only records the frame of death into the marathon replay; base death handling is not
        // called.
        MarathonManager.ActiveMarathonReplayData.RecordPlayer(_parentManager.Player, MarathonManager.MarathonTime);
    }

    public override void EndLoop()
    {
        _canUpdate = false;

        // Unless MarathonManager moves on to another level, the normal end-of-level flow runs.
        if (!MarathonManager.TryProcessNextLevel(_parentManager))
        {
            base.EndLoop();
        }
    }

    protected override void OnLevelExit()
    {
        base.OnLevelExit();

        // With a null level array the lifted comparison is false, so the marathon is not stopped
        // here.
        if (MarathonManager.MarathonLevelIndex >= MarathonManager.MarathonLevelArray?.Length)
        {
            MarathonManager.StopMarathon();
        }
    }

    protected override void ProcessBestTime()
    {
        //finish Run

        var timeSinceStart = MarathonManager.MarathonTime;

        if (_hasActivatedCheats)
        {
            return;
        }

        var needSend = false;
        var firstTime = false;

        GenericSingleton<PauseManager>.Instance.PreviousBestTime = RetrievedPB;

        if (RetrievedPB <= 0)
        {
            RetrievedPB = timeSinceStart;
            firstTime = true;

            GenericSingleton<PauseManager>.Instance.AddFirstTimeBeat();
        }
        else if (timeSinceStart < RetrievedPB)
        {
            RetrievedPB = timeSinceStart;
            needSend = true;

            AchievementData.Instance.UpdateValue("pb_beat", 1);

            GenericSingleton<PauseManager>.Instance.AddPBNotif();

            BrainCloudManager.SendAnalyticsEvent("level_pb_beat");
        }

        GenericSingleton<PauseManager>.Instance.LBContainer.ForceUpdateLeaderboardRanks(true);

        if ((needSend || firstTime) && BrainCloudManager.IsReady)
        {
            // Milliseconds after rounding to three decimals: 83.45678 s becomes 83.457 and is
            // queued as 83457.
            _timesWaitingToBeSent.Enqueue((long)(Math.Round(timeSinceStart, 3) * 1000));

            UploadReplay();
        }
    }

    protected override ReplayData CloneReplayData()
    {
        return MarathonManager.ActiveMarathonReplayData.CloneReplayData();
    }

    protected override string GetReplayDataName(string levelName)
    {
        // Named by the marathon seed; levelName is not used.
        return $"MarathonReplay {MarathonManager.MarathonSeed}.shr";
    }

    protected override void OnUploadComplete(string newUploadURL)
    {
        Debug.LogFormat("Received new uploadID, resaving Data");

        RetrievedUploadURL = LevelDataSO.SerializedData.UploadURL = newUploadURL;
        MarathonManager.OwnMarathonSerializer.Save();

        // Dequeues the oldest pending time, so uploads pair with times in the order they were
        // queued.
        BrainCloudManager.SendMarathonTime(_timesWaitingToBeSent.Dequeue(), newUploadURL);
    }

    public override Type GetHubLandingPanel()
    {
        return typeof(MarathonPanel);
    }
}
