/*
 * Takes control of a player that enters its trigger, or one passed to StartAimLock, and blends the
 * player's camera rotation toward TargetAim, body position toward TargetPos and speed toward zero.
 * Each blend is an AimMode that samples its own curve by the time since StartAimLock, and Update
 * runs the active ones while IsLocking is set. Input stays off until StopAimLock, which any mode
 * with exit time calls once its curve has ended.
 */
using UnityEngine;

public class AimLocker : MonoBehaviour
{
    public Transform TargetAim = null;
    public Transform TargetPos = null;

    [Header("AimOption")]
    public AimMode PositionLock;
    public AimMode RotationLock;
    public AimMode SpeedLock;

    /// <summary>
    /// One timed blend: GetValue samples Curve at the seconds since StartLock, on scaled or
    /// unscaled time. IsFinished reads the last key's time, so Curve needs at least one key.
    /// </summary>
    [System.Serializable]
    public class AimMode
    {
        public AnimationCurve Curve;
        [SerializeField] private bool HasExitTime = false;

        public bool IsActive = true;
        public bool IsTimeScaled = true;

        private float GetTime => IsTimeScaled ? Time.time : Time.unscaledTime;

        private float _timeStampStart = 0;

        public bool IsFinished =>
            GetTime - _timeStampStart >
            Curve.keys[Curve.length - 1].time;

        /// <summary>
        /// Without HasExitTime a mode keeps sampling past its curve's end and never ends the lock
        /// itself.
        /// </summary>
        public bool ShouldExit => IsFinished && HasExitTime;

        public float GetValue()
        {
            return Curve.Evaluate(GetTime - _timeStampStart);
        }

        public void StartLock()
        {
            _timeStampStart = GetTime;
        }
    }

    private PlayerController _targetPlayer;

    private Quaternion _startRotation;
    private Vector3 _startPosition;
    private Vector3 _startSpeed;

    public bool IsLocking { get; private set; }

    private void Start()
    {
        // Unassigned targets fall back to this object's own transform.
        TargetAim = TargetAim != null ? TargetAim : transform;
        TargetPos = TargetPos != null ? TargetPos : transform;
    }

    void Update()
    {
        if (IsLocking)
        {
            ProcessLock(_targetPlayer);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        var targetPlayer = other.GetComponent<PlayerController>();

        if (targetPlayer != null)
        {
            StartAimLock(targetPlayer);
        }
    }

    public void StartAimLock(PlayerController playerToLock)
    {
        _targetPlayer = playerToLock;

        _targetPlayer.AllowInput = false;

        // A player that is pulling has the pull stopped and the hook retracted before the lock
        // takes over.
        if (_targetPlayer.ActivePlayerState.IsPulling)
        {
            _targetPlayer.ActivePlayerState.ActionPullStop();
            _targetPlayer.ActivePlayerState.ActionRetract();
        }

        // All three blends interpolate from these captured values, so they must be set before
        // ProcessLock runs.
        _startRotation = _targetPlayer.PlayerCam.transform.rotation;
        _startSpeed = _targetPlayer.ActiveSpeed;
        _startPosition = _targetPlayer.transform.position;
        IsLocking = true;

        PositionLock.StartLock();
        RotationLock.StartLock();
        SpeedLock.StartLock();
    }

    private void ProcessLock(PlayerController playerToAimLock)
    {
        if (RotationLock.IsActive) ProcessRotation();
        if (PositionLock.IsActive) ProcessPosition();
        if (SpeedLock.IsActive) ProcessSpeed();
    }

    private void ProcessRotation()
    {
        // LerpUnclamped lets curve values outside 0 to 1 overshoot or undershoot the target
        // rotation. Pitch goes to the X pivot and yaw to the Y pivot; roll is dropped.
        var targetRot = Quaternion.LerpUnclamped(_startRotation, TargetAim.rotation, RotationLock.GetValue());

        _targetPlayer.PlayerCamRotationX.transform.localRotation =
            Quaternion.Euler(targetRot.eulerAngles.x, 0, 0);

        _targetPlayer.PlayerCamRotationY.transform.localRotation =
            Quaternion.Euler(0, targetRot.eulerAngles.y, 0);

        if (RotationLock.ShouldExit)
        {
            StopAimLock();
        }
    }

    private void ProcessPosition()
    {
        // The start point drifts with the rigidbody's velocity, so at curve value 0 the player
        // moves freely and at 1 sits on TargetPos; at 0.5 it sits halfway between the drifting
        // point and the target.
        _startPosition += _targetPlayer.RigidbodyRef.velocity *
                          (PositionLock.IsTimeScaled ? Time.deltaTime : Time.unscaledDeltaTime);

        _targetPlayer.transform.position = Vector3.Lerp(_startPosition, TargetPos.position, PositionLock.GetValue());

        if (PositionLock.ShouldExit)
        {
            StopAimLock();
        }
    }

    private void ProcessSpeed()
    {
        _targetPlayer.ActiveSpeed = Vector3.Lerp(_startSpeed, Vector3.zero, SpeedLock.GetValue());

        if (SpeedLock.ShouldExit)
        {
            StopAimLock();
        }
    }

    /// <summary>
    /// Only input and the flag are reset; rotation, position and speed keep the values the blends
    /// last wrote.
    /// </summary>
    public void StopAimLock()
    {
        _targetPlayer.AllowInput = true;

        IsLocking = false;
    }
}
