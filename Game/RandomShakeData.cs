/*
 * Noise shake built from a random direction on the unit sphere and a uniformly random rotation.
 * Both are refreshed at most once per 1/UpdateFPS seconds and scaled by their strengths, the
 * curve, the multipliers and the screen-shake option.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewRandomShakeData", menuName = "CyberHook/Shake/Random ShakeData")]
[System.Serializable]
public class RandomShakeData : ShakeData
{
    public float StrengthPosition = 1f;
    public float StrengthRotation = 1f;

    [System.NonSerialized]
    public float MultiplierPos = 1f;
    [System.NonSerialized]
    public float MultiplierRot = 1f;

    public RandomShakeData()
    {
        MultiplierRot = 1f;
        MultiplierPos = 1f;
        StrengthPosition = 1f;
        StrengthRotation = 1f;
    }

    public RandomShakeData(float strengthPosition, float strengthRotation, AnimationCurve shakeCurve, bool timeScale)
    {
        StrengthPosition = strengthPosition;
        StrengthRotation = strengthRotation;
        ShakeCurve = shakeCurve;
        isTimeScaled = timeScale;
    }

    protected override void GenerateNewRandom()
    {
        base.GenerateNewRandom();
        // Runs from the base CurrentRandomPos and CurrentRandomRot getters once the refresh
        // interval has passed. The base call updates the timestamp first.
        _currentRandomPos = Random.onUnitSphere;
        _currentRandomRot = Random.rotationUniform;
    }

    protected override Vector3 ProcessNewPos(Transform target)
    {
        return CurrentRandomPos * StrengthPosition * ShakeCurve.Evaluate(CurveProgress) * MultiplierPos * GetOptionShakeMultiplier;
    }

    protected override Quaternion ProcessNewRotation(Transform target)
    {
        // Dividing the rotation strength by 360 turns it into the Lerp fraction toward the random
        // rotation, which Lerp clamps to 0..1. Example: strength 36 with curve and multipliers at
        // 1 gives t = 0.1.
        return Quaternion.Lerp(Quaternion.identity, CurrentRandomRot, StrengthRotation * ShakeCurve.Evaluate(CurveProgress) * MultiplierRot * GetOptionShakeMultiplier / 360);
    }
}
