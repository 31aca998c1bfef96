/*
 * Standard level behaviour: it fetches the leaderboard time on Init, records the player every
 * frame against TimeSinceStart and reports deaths to analytics.
 */
using System;
using System.Collections;
using UnityEngine;

public class LevelBehavior_Default : ALevelBehavior
{
    public LevelBehavior_Default(LevelManager parentManager) : base(parentManager)
    {
    }


    public override void Init()
    {
        base.Init();

        GetLeaderboardTime();
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        yield return base.BeginLoopCoroutine();

        BrainCloudManager.SendAnalyticsEventTimeStart("level_average_time");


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
        if (LevelDataSO != null)
        {
            // Skipped when the level has no data asset.
            LevelDataSO.SerializedData.RecordPlayer(Player, TimeSinceStart);
        }
    }

    protected override void OnPlayerKilledCallBack(GameObject killer)
    {
        base.OnPlayerKilledCallBack(killer);

        // The player counted as its own killer is a manual reset, which also resets checkpoints;
        // any other killer counts as a death.
        if (killer.GetComponent<PlayerController>() != null)
        {
            BrainCloudManager.SendAnalyticsEvent("player_reset");

            _parentManager.ResetCheckPoint(false);
        }
        else
        {
            BrainCloudManager.SendAnalyticsEvent("player_death");
        }

        // A kill plane death also stores failed-attempt data.
        if (killer.GetComponent<KillPlane>() != null)
        {
            _parentManager.SaveFailedData();
        }
    }

    public override Type GetHubLandingPanel()
    {
        // Custom levels land on the workshop panel.
        return LevelDataSO.IsCustomLevel ? typeof(WorkshopPanel) : base.GetHubLandingPanel();
    }
}
