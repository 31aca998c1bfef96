/*
 * Bump that decays toward zero instead of following the curve. StartShake seeds stored offsets
 * from the asset, scaled by the screen-shake option. Each frame those offsets shrink and are
 * clamped to the limits given through Clamp. The shake ends once both stored offsets are nearly
 * zero.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewLerpBumpData", menuName = "CyberHook/Shake/LerpBumpData")]
[System.Serializable]
public class LerpBumpData : BumpData
{
    Vector3 storedPos;
    Vector3 storedRot;

    public float LerpValuePerSecond = 5f;
    [System.NonSerialized]
    float PositionClamp;
    [System.NonSerialized]
    float RotationClamp;

    public LerpBumpData()
    {
        LerpValuePerSecond = 5f;
    }

    /// <summary>
    /// The 0.0001 squared-magnitude threshold equals a length of 0.01 for each offset.
    /// </summary>
    public override bool IsFinished => storedPos.sqrMagnitude <= .0001f && storedRot.sqrMagnitude <= .0001f;

    public override void StartShake(Transform target)
    {
        base.StartShake(target);
        storedPos = BumpPosition * GetOptionShakeMultiplier;
        storedRot = BumpAngle * GetOptionShakeMultiplier;
    }

    protected override Vector3 ProcessNewPos(Transform target)
    {
        // At the default rate each call moves 5 × 0.016 = 8% of the way to zero, a fixed fraction
        // per call regardless of frame time.
        storedPos = Vector3.Lerp(storedPos, Vector3.zero, LerpValuePerSecond * 0.016f);
        return Vector3.ClampMagnitude(storedPos, PositionClamp);
    }

    protected override Quaternion ProcessNewRotation(Transform target)
    {
        storedRot = Vector3.Lerp(storedRot, Vector3.zero, LerpValuePerSecond * 0.016f);
        return Quaternion.Euler(Vector3.ClampMagnitude(storedRot, RotationClamp));
    }

    public void Clamp(float pos, float rot)
    {
        PositionClamp = pos;
        RotationClamp = rot;
    }
}
