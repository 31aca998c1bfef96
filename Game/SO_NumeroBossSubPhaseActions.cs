using UnityEngine;

/// <summary>
/// Array of NumeroBossSubPhaseAction to run in order to make a NumeroBossPhase.
/// </summary>
[CreateAssetMenu(fileName = "NewNumeroBossSubPhase", menuName = "CyberHook/Enemies/NumeroBoss/SubPhase")]
public class SO_NumeroBossSubPhaseActions : ScriptableObject
{
    public SO_NumeroBossSubPhaseAction[] Actions;
}
