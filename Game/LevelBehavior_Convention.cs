/*
 * Level behaviour with an empty per-frame loop in which every session's first finish counts as a
 * new best. Init sets RetrievedPB to -1, so the first ProcessBestTime takes the first-time branch.
 * Later finishes submit only when they are faster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelBehavior_Convention : ALevelBehavior
{
    public LevelBehavior_Convention(LevelManager parentManager) : base(parentManager)
    {
    }

    Queue<long> _timesWaitingToBeSent = new Queue<long>();

    public override void Init()
    {
        base.Init();

        RetrievedPB = -1;
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        yield return base.BeginLoopCoroutine();

        BrainCloudManager.SendAnalyticsEventTimeStart("level_average_time");

        // Zero means a fresh start, so recording begins; otherwise the recording is reset to the
        // current time.
        if (TimeSinceStart == 0)
        {
            LevelDataSO.SerializedData.BeginRecord(Player);
        }
        else
        {
            LevelDataSO.SerializedData.ResetAt(Player, TimeSinceStart);
        }
    }

    protected override void GameLoop()
    {

    }

    protected override void ProcessBestTime()
    {
        base.ProcessBestTime();

        if (LevelDataSO == null)
        {
            Debug.Log("No SO_Level found for Level => " + gameObject.scene.name);
            return;
        }

        var timeSinceStart = TimeSinceStart;

        LevelDataSO.SerializedData.IsComplete = true;
        LevelDataSO.SerializedData.IsUnlocked = true;

        if (LevelDataSO.GetNextLevel() != null)
        {
            // The next level is saved only if it was locked before this call, so replaying a
            // finished level does not rewrite its save.
            bool hasSaved = !LevelDataSO.GetNextLevel().SerializedData.IsUnlocked;
            LevelDataSO.GetNextLevel().SerializedData.IsUnlocked = true;


            if (hasSaved)
            {
                SaveLoadManager.SaveLevelData(LevelDataSO.GetNextLevel().SerializedData);
            }
        }
        else
        {
            Debug.Log("No NextLevel Found for => " + gameObject.scene.name + ". Can't unlock level");
        }

        var needSend = false;
        var firstTime = false;

        GenericSingleton<PauseManager>.Instance.PreviousBestTime = 0;

        if (RetrievedPB <= 0)
        {
            RetrievedPB = timeSinceStart;
            firstTime = true;

            GenericSingleton<PauseManager>.Instance.AddFirstTimeBeat();
            BrainCloudManager.SendAnalyticsEvent("level_cleared_Max");
        }
        else if (timeSinceStart < RetrievedPB)
        {
            RetrievedPB = timeSinceStart;
            needSend = true;

            GenericSingleton<PauseManager>.Instance.AddPBNotif();
            BrainCloudManager.SendAnalyticsEvent("level_pb_beat");
        }

        Tutorial_sect_02_behavior.LastTime = timeSinceStart;

        // Example: a first finish of 42 s sets RetrievedPB to 42 and submits; 45 s later changes
        // nothing; 40 s replaces it and submits.
        if ((needSend || firstTime) && BrainCloudManager.IsReady)
        {
            BrainCloudManager.SendTime(LevelDataSO, -1, (rank) =>
            {
                GenericSingleton<PauseManager>.Instance.LBContainer.ForceUpdateLeaderboardRanks(false);
            });
        }
    }

    /// <summary>
    /// No hub landing panel for this behaviour.
    /// </summary>
    public override Type GetHubLandingPanel()
    {
        return null;
    }
}
