using UnityEngine;

/// <summary>
/// Input this in SO_NumeroBossSubPhase. BaseCase only has action Offset.
/// </summary>
public class SO_NumeroBossSubPhaseAction : ScriptableObject
{
    [Header("Timings")]
    public float ActionOffset;
}
