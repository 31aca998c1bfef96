/*
 * Endless mode driven by InfiniteManager: its animation hooks follow the intro camera animation,
 * and the loop restarts the run and begins replay recording. Each frame both the level clock and
 * the replay use InfiniteManager.InfiniteTime.
 */
using System.Collections;
using UnityEngine;

public class LevelBehavior_Infinite : ALevelBehavior
{
    public LevelBehavior_Infinite(LevelManager parentManager) : base(parentManager)
    {
    }

    protected override void OnCameraAnimationStarted()
    {
        base.OnCameraAnimationStarted();

        GenericSingleton<InfiniteManager>.Instance.StartInfiniteAnimation();

    }

    public override void OnCameraAnimationFinished()
    {
        base.OnCameraAnimationFinished();

        GenericSingleton<InfiniteManager>.Instance.EndInfiniteAnimation();
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        GenericSingleton<InfiniteManager>.Instance.RestartInfinite();

        yield return base.BeginLoopCoroutine();

        LevelDataSO.SerializedData.BeginRecord(Player);
    }

    public override void BeginLoopFinished()
    {
        base.BeginLoopFinished();

        GenericSingleton<InfiniteManager>.Instance.OnBeginLoopFinished(_parentManager.Player);
    }

    protected override void GameLoop()
    {
        base.GameLoop();

        _parentManager.TimeSinceStart = InfiniteManager.InfiniteTime;

        LevelDataSO.SerializedData.RecordPlayer(_parentManager.Player, InfiniteManager.InfiniteTime);
    }

    /// <summary>
    /// A death ends the run: the last frame is recorded, recording stops, the level ends and the
    /// infinite state resets; base death handling is not called.
    /// </summary>
    protected override void OnPlayerKilledCallBack(GameObject killer)
    {
        LevelDataSO.SerializedData.RecordPlayer(_parentManager.Player, InfiniteManager.InfiniteTime);

        LevelDataSO.SerializedData.EndRecording();

        LevelManager.Instance.EndLevel();

        GenericSingleton<InfiniteManager>.Instance.ResetInfinite();
    }

    /// <summary>
    /// Empty, so no death restart happens; the run has already ended in OnPlayerKilledCallBack.
    /// </summary>
    protected override void OnDeathRestart()
    {
        return;
    }
}
