/*
 * Bumps a camera's field of view along the shake curve. On start it finds a camera under the
 * target and records that camera's field of view once, in a static dictionary. Several overlapping
 * FOV bumps then restore to the same base rather than to each other's modified value. Each frame
 * RestoreTarget resets the camera to that base, then ProcessShake adds the curve-scaled strength.
 * The position and rotation contributions are neutral.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewFOVBumpData", menuName = "CyberHook/Shake/FOV Bump")]
public class FovBumpData : ShakeData
{
    //Special system, store default values for specific cameras
    //Avoid having to have a specific ShakeObject attached to the camera in multicam situations
    public static Dictionary<Camera, float> CameraBaseFovPairs = new Dictionary<Camera, float>();
    protected Camera _targetCam;

    float _baseFOV;

    protected Vector3 rien = Vector3.zero;
    public float FOV_Strength = 1f;


    public FovBumpData()
    {
        FOV_Strength = 1f;
        isTimeScaled = true;
        ShakeCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    }

    public FovBumpData(float FOVStrength, AnimationCurve shakeCurve, bool timeScale) : base(shakeCurve, timeScale)
    {
        FOV_Strength = FOVStrength;
    }

    public override void StartShake(Transform target)
    {
        base.StartShake(target);

        _targetCam = target.GetComponentInChildren<Camera>();
        if (_targetCam == null)
        {
            Debug.Log("No cam detected on target for " + name, this);
            // A start stamp of 0 measures progress from time zero. Once game time exceeds the
            // curve length, this makes IsFinished true for a non-manual shake.
            TimeStampStart = 0;
            return;
        }

        if (!CameraBaseFovPairs.ContainsKey(_targetCam))
        {
            CameraBaseFovPairs.Add(_targetCam, _targetCam.fieldOfView);
        }

        _baseFOV = CameraBaseFovPairs[_targetCam];
    }

    public override void ProcessShake(Transform target)
    {
        if (IsFinished)
        {
            return;
        }

        base.ProcessShake(target);
        ProcessNewFOV();
    }

    protected virtual void ProcessNewFOV()
    {
        // Adds to the value RestoreTarget set this frame, so bumps on the same camera stack.
        // Example: base 60, strength 10, curve value 0.5 and option 1 give 65.
        _targetCam.fieldOfView += FOV_Strength * ShakeCurve.Evaluate(CurveProgress) * GetOptionShakeMultiplier;
    }

    public override void RestoreTarget(Transform target)
    {
        base.RestoreTarget(target);

        // A zero base means no camera was recorded at start, so there is nothing to restore.
        if (_baseFOV != 0)
        {
            _targetCam.fieldOfView = _baseFOV;
        }
    }

    protected override Quaternion ProcessNewRotation(Transform target)
    {
        return Quaternion.identity;
    }

    protected override Vector3 ProcessNewPos(Transform target)
    {
        return rien;
    }
}
