using UnityEngine;

/// <summary>
/// Input this in SO_NumeroBossSubPhase. Contains power creation & power target validation.
/// </summary>
[CreateAssetMenu(fileName = "NewNumeroBossSubPhasePower", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/Power")]
public class SO_NumeroBossSubPhasePower : SO_NumeroBossSubPhaseAction
{
    public NumeroBossPower _prefab;
    public float Duration = 3;
}
