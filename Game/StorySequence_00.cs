using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// You can use this script whenever it stands that you want something to happen when riley enters and exits a certain hub!
/// </summary>
public class StorySequence_00 : StorySequence
{
    protected override void Awake()
    {
        base.Awake();

        LevelManager.OnLevelEnd -= OnLevelEnd;
        LevelManager.OnLevelEnd += OnLevelEnd;

        if (GenericSingleton<GameManager>.Instance.LevelPack.GetWorld(0) != null)
        {
            var level = GenericSingleton<GameManager>.Instance.LevelPack.GetWorld(0).GetLevel(3);
            level.SerializedData.IsUnlocked = true;
        }

        Debug.Log($"Force unlock level => {GenericSingleton<GameManager>.Instance.LevelPack.GetWorld(0)?.GetLevel(3)}");
    }

    /// <summary>
    /// The default sequence that will trigger itself at the hub whenever Riley enters it
    /// </summary>
    /// <returns></returns>
    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return new WaitForSeconds(0.75f);
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.75f);
        PlayerLookTarget(DronRef.Body, 0.5f, true);
        LookAtSpeaker(Dialogs[0], 0.5f);
        yield return new WaitForSeconds(0.75f);
        Dialogs[0].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);
        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();

    }


    private void OnLevelEnd()
    {
        AchievementData.Instance.UpdateValue("tutorial_progress", 2, false);
        LevelManager.OnLevelEnd -= OnLevelEnd;
    }
}
