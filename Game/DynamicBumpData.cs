/*
 * Bump whose position and angle are supplied when it starts rather than stored in the asset. The
 * asset's BumpPosition and BumpAngle only serve as the reference that sets playback speed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewDynamicBumpData", menuName = "CyberHook/Shake/DynamicBumpData")]
[System.Serializable]
public class DynamicBumpData : BumpData
{
    [System.NonSerialized]
    Vector3 DynamicPosition;
    [System.NonSerialized]
    Vector3 DynamicRotation;


    public override void StartShake(Transform target)
    {
        // This overload only logs, so IsStarted stays false and CustomShaker leaves the shake
        // idle; it must be started through the three-argument overload.
        Debug.Log("Need to call StartShake(Transform, Vector3, Quaternion for DynamicBumpData)");
    }

    public void StartShake(Transform target, Vector3 targetPosition, Vector3 targetRotation)
    {
        base.StartShake(target);
        DynamicPosition = targetPosition;
        DynamicRotation = targetRotation;
        // Example: BumpPosition magnitude 2, target position magnitude 4 and zero BumpAngle give
        // TimeScale = 2 × 1 = 2, so the curve plays twice as fast.
        TimeScale = (BumpPosition.magnitude == 0 ? 1 : DynamicPosition.magnitude / BumpPosition.magnitude) * ((BumpAngle.magnitude == 0 ? 1 : targetRotation.magnitude / BumpAngle.magnitude));
    }

    protected override Vector3 ProcessNewPos(Transform target)
    {
        return DynamicPosition * ShakeCurve.Evaluate(CurveProgress) * MultiplierPos * GetOptionShakeMultiplier;
    }

    protected override Quaternion ProcessNewRotation(Transform target)
    {
        return Quaternion.LerpUnclamped(Quaternion.identity, Quaternion.Euler(DynamicRotation * MultiplierRot * GetOptionShakeMultiplier), ShakeCurve.Evaluate(CurveProgress));
    }
}
