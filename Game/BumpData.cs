/*
 * Describes a one-shot bump made of a fixed position offset and Euler angle. Each frame it scales
 * them by the shake curve, its own position and rotation multipliers and the screen-shake option.
 * The CreateBump overloads default to an ease-in-out curve that falls from 1 to 0, with time
 * scaling on unless told otherwise.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBumpData", menuName = "CyberHook/Shake/BumpData")]
[System.Serializable]
public class BumpData : ShakeData
{
    public Vector3 BumpPosition;
    public Vector3 BumpAngle;

    [HideInInspector]
    public float MultiplierPos = 1f;
    [HideInInspector]
    public float MultiplierRot = 1f;

    public BumpData()
    {
        MultiplierRot = 1f;
        MultiplierPos = 1f;
        isTimeScaled = true;
        ShakeCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    }

    public static BumpData CreateBump(Vector3 bumpPos, Vector3 bumpAngle)
    {
        AnimationCurve newCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);

        return new BumpData(bumpPos, bumpAngle, newCurve, true);
    }

    public static BumpData CreateBump(Vector3 bumpPos, Vector3 bumpAngle, AnimationCurve bumpCurve)
    {
        return new BumpData(bumpPos, bumpAngle, bumpCurve, true);
    }

    public static BumpData CreateBump(Vector3 bumpPos, Vector3 bumpAngle, AnimationCurve bumpCurve, bool timeScaled)
    {
        return new BumpData(bumpPos, bumpAngle, bumpCurve, timeScaled);
    }

    public BumpData(Vector3 BumpPos, Vector3 bumpAngle, AnimationCurve shakeCurve, bool timeScale) : base(shakeCurve, timeScale)
    {
        BumpPosition = BumpPos;
        BumpAngle = bumpAngle;
    }

    protected override Vector3 ProcessNewPos(Transform target)
    {
        // Example: BumpPosition (0,1,0), curve value 0.5, MultiplierPos 1 and option multiplier 2
        // give (0,1,0), which ShakeData.ProcessShake adds to the target's local position.
        return BumpPosition * ShakeCurve.Evaluate(CurveProgress) * MultiplierPos * GetOptionShakeMultiplier;
    }

    protected override Quaternion ProcessNewRotation(Transform target)
    {
        // LerpUnclamped lets curve values outside 0..1 overshoot or reverse the angle instead of
        // stopping at identity or the full rotation.
        return Quaternion.LerpUnclamped(Quaternion.identity, Quaternion.Euler(BumpAngle * MultiplierRot * GetOptionShakeMultiplier), ShakeCurve.Evaluate(CurveProgress));
    }
}
