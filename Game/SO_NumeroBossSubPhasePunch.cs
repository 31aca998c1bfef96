/*
 * Declares ScriptableObject assets for punch and drone-spawn subphase actions. The heavy and low
 * punch share the punch side flag and PreviewOffset through an abstract base. Each adds its own
 * animation timings marked ReadOnly. Only the concrete classes carry CreateAssetMenu entries.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseHeavyPunch", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/HeavyPunch")]
public class SO_NumeroBossSubPhaseHeavyPunch : SO_NumeroBossSubPhasePunch
{
    public bool CanRecover;
    public float RecoverOffset;

    [Header("Animation")]
    [ReadOnly]
    public float PunchHitOffset = 2.35f;
    [ReadOnly]
    public float PunchAnimDuration = 3f;
    [ReadOnly]
    public float RecoverAnimDuration = 1f;
}

[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseLowPunch", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/LowPunch")]
public class SO_NumeroBossSubPhaseLowPunch : SO_NumeroBossSubPhasePunch
{
    [Header("Animation")]
    [ReadOnly]
    public float PunchHitOffset = 1.87f;
    [ReadOnly]
    public float PunchAnimDelay = 2f;
    [ReadOnly]
    public float RecoverAnimDelay = .25f;
}

/// <summary>
/// Abstract, so only the heavy and low variants can exist as assets.
/// </summary>
public abstract class SO_NumeroBossSubPhasePunch : SO_NumeroBossSubPhaseAction
{
    [Header("Metrics")]
    public bool leftPunch = false;
    public float PreviewOffset = 2f;
}

[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseSpawnDrons", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/SpawnDrons")]
public class SO_NumeroBossSubPhaseSpawnDrons : SO_NumeroBossSubPhaseAction
{
    public int NDrons = 1;
    public float SpawnDuration = 1f;
    public float AutoSkipPhaseDelay = 2f;
}
