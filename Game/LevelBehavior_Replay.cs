/*
 * A level behaviour that plays back a stored replay in place of live input. Init reads the replay
 * data and a start-time offset from statics and puts the game into replay mode. Once the base loop
 * has begun, the player is made airborne with input off, and the replay's finish event is hooked
 * up. The replay starts only when the offset is zero. Each GameLoop tick drives the player from
 * the replay at the elapsed time plus the offset. Finishing calls EndLoop, which shows the victory
 * screen with the replay's final time and requests leaderboard ranks. Player kills and best-time
 * processing are overridden to do nothing.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LevelBehavior_Replay : ALevelBehavior
{
    private ReplayData _targetReplaydata;
    private bool _waitingForPlayerRespawn;

    public LevelBehavior_Replay(LevelManager parentManager) : base(parentManager)
    {
    }

    public override void Init()
    {
        // Get the Replay Data from GameManager
        _targetReplaydata = GameManager.ReplayDataActive;
        _internalTimeOffset = LevelManager.ReplayTimeOverride;
        // The override is cleared once read, so a later Init reads 0 unless something sets it
        // again.
        LevelManager.ReplayTimeOverride = 0;
        base.Init();

        GameManager.IsInReplay = true;
    }

    protected override IEnumerator EntryCoroutine()
    {
        _parentManager.LevelCanvas.gameObject.SetActive(true);
        _parentManager.ReplayName.text = _targetReplaydata.PlayerName;
        return base.EntryCoroutine();
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        yield return base.BeginLoopCoroutine();
        Player.ChangeState<PlayerAirborneState>();
        Player.AllowInput = false;

        // Removing before adding keeps a single subscription when the loop begins again on the
        // same replay data.
        _targetReplaydata.OnReplayFinishPlaying -= OnReplayFinished;
        _targetReplaydata.OnReplayFinishPlaying += OnReplayFinished;
        PauseManager.CanPause = true;

        // Start the replay only if we are at the level start
        if (_internalTimeOffset == 0)
        {
            _targetReplaydata.StartReplay();
        }
    }

    protected override void GameLoop()
    {
        // Playback pauses while the player is frozen, the game is paused, or a respawn is pending.
        if (Player.ActiveState is PlayerFrozenState) return;

        if (PauseManager.IsPaused) return;

        if (_waitingForPlayerRespawn) return;
        if (_targetReplaydata != null)
        {
            // The manager's Player field is passed by reference so the replay can drive it at the
            // offset time.
            _targetReplaydata.ApplyToPlayer(ref _parentManager.Player, false,
                TimeSinceStart + _internalTimeOffset);
        }
        else
        {
            Debug.LogError("Replaydata is null !");
        }
    }

    protected override void OnPlayerKilledCallBack(GameObject killer)
    {
    }

    public override void OnPlayerRespawn()
    {
        base.OnPlayerRespawn();
        _waitingForPlayerRespawn = false;
    }

    public override void EndLoop()
    {
        ReplayData t = _targetReplaydata;
        GenericSingleton<PauseManager>.Instance.OpenVictory(t.FinalTime);

        base.EndLoop();

        // Update LB
        System.Action<BrainCloudManager.LevelRankStruct> rankCallback = rankData =>
        {
            GenericSingleton<PauseManager>.Instance.LBContainer.UpdateCountryRank(
                rankData.country.rank,
                rankData.country.max_rank,
                rankData.country.rank);

            GenericSingleton<PauseManager>.Instance.LBContainer.UpdateGlobalRank(
                rankData.global.rank,
                rankData.global.max_rank,
                rankData.global.rank);
        };
        // A null, empty or whitespace marathon seed falls back to the level's unique ID as the
        // ranking key.
        string mSeed = !string.IsNullOrWhiteSpace(t.MarathonSeed)
            ? t.MarathonSeed
            : LevelDataSO.LevelUniqueID;
        BrainCloudManager.GetLevelRanks(mSeed, rankCallback);
    }

    public override void Exit(bool isReset)
    {
        base.Exit(isReset);
        // Unsubscribing on exit stops the replay data from calling OnReplayFinished on a behaviour
        // that has been left.
        _targetReplaydata.OnReplayFinishPlaying -= OnReplayFinished;
    }

    public override void OnReplayFinished()
    {
        base.OnReplayFinished();
        EndLoop();
    }

    protected override void OnLevelExit()
    {
        base.OnLevelExit();
    }

    protected override void ProcessBestTime()
    {
    }
}
