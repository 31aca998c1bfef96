using UnityEngine;

/// <summary>
/// Input this in SO_NumeroBossSubPhase. Contains laser creation & laser target validation.
/// </summary>
[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseLaser", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/Laser")]
public class SO_NumeroBossSubPhaseLaser : SO_NumeroBossSubPhasePower
{
    public float LaserFollowDuration;
    public float PreviewOffset = 2;
}
