/*
 * Shakes a transform directly and, when one is found, eases a camera's field of view. Public calls
 * either set timers and amplitudes or push the transform straight away. Every Update eases local
 * rotation and position back toward identity and zero, then applies any running angle or position
 * shake, then eases the field of view back toward its base. Each timed shake fades linearly from
 * its given amplitude to zero. A new call replaces a running shake rather than adding to it.
 */
using UnityEngine;
using UnityEngine.Events;


public class Shaker : MonoBehaviour
{
    private float _shakeAngleTimeLeft;
    private float _shakeAngleMaxTimeLeft;
    private float _activeShakeAngle;
    private float _maxActiveShakeAngle;
    private float _shakePosTimeLeft;
    private float _shakePosMaxTimeLeft;
    private float _activeShakePos;
    private float _maxActiveShakePos;

    public Transform TargetTransform;

    private bool _isForCam;
    private float _baseFOVValue;
    private Camera _targetCam;

    public float RotationResetSpeed = 5f;
    public float PositionResetSpeed = 3f;
    public float FOVResetSpeed = 10f;

    public static UnityEvent OnCameraChange = new UnityEvent();
    public static bool IsManual = false;

    protected void Awake()
    {
        if (TargetTransform == null)
        {
            TargetTransform = transform;
        }

        // Looks for a camera on the target, then only on its first child. With neither, the FOV
        // calls just log a warning.
        _targetCam = TargetTransform.GetComponent<Camera>();
        if (_targetCam == null && TargetTransform.childCount != 0)
        {
            _targetCam = TargetTransform.GetChild(0).GetComponent<Camera>();
        }

        _isForCam = _targetCam != null;
        if (_isForCam)
        {
            // The starting field of view becomes the rest value ProcessFov eases toward, until
            // ChangeDefaultFOVValue replaces it.
            _baseFOVValue = _targetCam.fieldOfView;
        }
    }

    private void Update()
    {
        // The fixed 0.016 factor makes the easing a set fraction per frame: the default 5 removes
        // 8% of the remaining rotation each frame, whatever the frame time.
        TargetTransform.localRotation = Quaternion.Lerp(TargetTransform.localRotation, Quaternion.identity, RotationResetSpeed * 0.016f);
        TargetTransform.localPosition = Vector3.Lerp(TargetTransform.localPosition, Vector3.zero, PositionResetSpeed * 0.016f);

        ProcessScreenShake();
        if (_isForCam)
        {
            ProcessFov();
        }
    }

    private void ProcessScreenShake()
    {
        #region Angle
        if (_shakeAngleTimeLeft > 0)
        {
            // Amplitude fades linearly with the remaining time. Example: angle 10 over 0.05 s with
            // 0.025 s left gives 5 degrees.
            _activeShakeAngle = Mathf.Lerp(0f, _maxActiveShakeAngle, (_shakeAngleTimeLeft / _shakeAngleMaxTimeLeft));

            var value = Random.insideUnitCircle * _activeShakeAngle;
            // The 2D sample is rotated by the world rotation as a 3D vector, then its x and y
            // become pitch and yaw; roll is drawn within ±x.
            value = TargetTransform.rotation * value;

            // Blending halfway toward the random angle keeps part of the previous pose each frame.
            TargetTransform.localRotation = Quaternion.Lerp(
                TargetTransform.localRotation,
                Quaternion.Euler(value.x, value.y, Random.Range(-value.x, value.x)),
                .5f
            );

            _shakeAngleTimeLeft -= Time.deltaTime;
        }
        #endregion

        #region Position
        if (_shakePosTimeLeft > 0)
        {
            _activeShakePos = Mathf.Lerp(0f, _maxActiveShakePos, (_shakePosTimeLeft / _shakePosMaxTimeLeft));

            // Assigns rather than adds, so the position easing above has no visible effect while
            // this runs; z is always zero because the sample is 2D.
            TargetTransform.localPosition = Random.insideUnitCircle * _activeShakePos;

            _shakePosTimeLeft -= Time.deltaTime;
        }
        #endregion
    }

    private void ProcessFov()
    {
        _targetCam.fieldOfView = Mathf.Lerp(_targetCam.fieldOfView, _baseFOVValue, FOVResetSpeed * 0.016f);
    }

    #region Functions
    #region ShakeAngle
    public void ShakeAngle(
        float angleGiven,
        float customTime = 0.05f
    )
    {
        _shakeAngleTimeLeft = customTime;
        _shakeAngleMaxTimeLeft = customTime;

        _activeShakeAngle = angleGiven;
        _maxActiveShakeAngle = angleGiven;
    }
    #endregion

    #region ShakePos
    public void ShakePos(
        float posGiven,
        float customTime = 0.05f
    )
    {
        _shakePosTimeLeft = customTime;
        _shakePosMaxTimeLeft = customTime;

        _activeShakePos = posGiven;
        _maxActiveShakePos = posGiven;

        // Gives an immediate offset on the call itself, before the next Update.
        Push(Random.insideUnitCircle * _activeShakePos);
    }
    #endregion

    #region Bump
    #region FOV
    public void ChangeDefaultFOVValue(float targetValue)
    {
        _baseFOVValue = targetValue;
    }

    public void BumpFOV(float addValue)
    {
        if (_isForCam)
        {
            // Added to the current value; ProcessFov then eases it back to the base over the
            // following frames.
            _targetCam.fieldOfView += addValue;
            return;
        }
        Debug.LogWarning("No camera found for BumpFOV() in shaker => " + gameObject.name + ", ignoring.", gameObject);

    }

    public void SetFOV(float addValue)
    {
        if (_isForCam)
        {
            _targetCam.fieldOfView = _baseFOVValue + addValue;
            return;
        }

        Debug.LogWarning("No camera found for BumpFOV() in shaker => " + gameObject.name + ", ignoring.", gameObject);

    }

    public void SetFOV_OT(float targetAddedValue, float lerpAmount)
    {
        if (_isForCam)
        {
            _targetCam.fieldOfView = Mathf.Lerp(_targetCam.fieldOfView, _baseFOVValue + targetAddedValue, lerpAmount);
            return;
        }

        Debug.LogWarning("No camera found for BumpFOV() in shaker => " + gameObject.name + ", ignoring.", gameObject);

    }
    #endregion

    public void Bump(Quaternion rotationGiven)
    {
        // Multiplying on the right turns the target about its own axes; Update then eases the
        // local rotation back toward identity.
        TargetTransform.rotation *= rotationGiven;
    }

    public void Push(Vector3 direction)
    {
        SetPush(TargetTransform.localPosition + direction);
    }

    public void SetPush_OT(Vector3 direction, float lerpAmount) 
    {
        // With lerpAmount 0 the position stays put and with 1 it jumps to direction; Vector3.Lerp
        // clamps values outside that range.
        SetPush(Vector3.Lerp(TargetTransform.localPosition, direction, lerpAmount));
    }

    public void SetPush(Vector3 direction)
    {
        TargetTransform.localPosition = direction;
    }

    //Used to bump location on Horizontal axis
    public void BumpHorizontal(float angle)
    {
        Bump(Quaternion.Euler(new Vector3(0f, angle, 0f)));
    }

    //Used to bump location on Vertical axis
    public void BumpVertical(float angle)
    {
        Bump(Quaternion.Euler(new Vector3(angle, 0f, 0f)));
    }

    public void BumpZAxis(float angle)
    {
        Bump(Quaternion.Euler(new Vector3(0, 0, angle)));
    }
    #endregion

    #region Random
    public void PushRandom(float maxStrength)
    {
        Push(Random.insideUnitCircle * maxStrength);
    }

    public void PushHorizontalRandom(float maxStrength)
    {
        // Like the other pushes, this adds to the current offset, so repeated calls accumulate
        // until the position easing pulls it back.
        Push(new Vector3(Random.Range(-maxStrength, maxStrength), 0, 0));
    }

    public void PushVerticalRandom(float maxStrength)
    {
        Push(new Vector3(0, Random.Range(-maxStrength, maxStrength), 0));
    }
    #endregion

    public void ResetPos()
    {
        TargetTransform.localPosition = Vector3.zero;
    }
    #endregion
}
