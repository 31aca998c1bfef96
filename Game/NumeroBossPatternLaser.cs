/*
 * Runs one laser through a fixed schedule after StartPattern. _laserOnTime starts at
 * -_laserStartOffset and grows by CustomDeltaTime each frame. At 0 the laser is initialised aimed
 * one unit ahead, at PreviewOffset it activates, at DeactivationDuration before PreviewOffset +
 * Duration it deactivates, and at that end OnFinished fires and ResetLaser stops everything.
 * Example: offset 1, PreviewOffset 2, Duration 3 and deactivation 0.5 give init at 1 s, fire at 3
 * s, deactivate at 5.5 s and finish at 6 s.
 */
using UnityEngine;

public class NumeroBossPatternLaser : MonoBehaviour
{
    [SerializeField]
    protected NumeroBossLaser _laser;
    [SerializeField]
    protected SO_NumeroBossSubPhaseLaser _laserData;
    [SerializeField, Min(0)]
    private float _laserStartOffset;

    protected SoundList SoundListLaser = new SoundList();

    protected float _laserOnTime;
    protected float _laserOnDuration;
    protected bool _laserInit;

    private bool _active;
    private bool _laserStarted;

    public event System.Action<NumeroBossPatternLaser> OnFinished;

    protected virtual void Awake()
    {
        _laserOnDuration = _laserData.PreviewOffset + _laserData.Duration;
        SoundListLaser.Init(gameObject);
    }

    public virtual void ResetLaser()
    {
        _active =
        _laserInit =
        _laserStarted = false;

        _laser.Stop();
    }

    public void StartPattern()
    {
        _active = true;
        _laserOnTime = -_laserStartOffset;
        // Premultiplying by FromToRotation turns the current forward onto the normalised direction
        // toward the player after ZeroY, keeping the rest of the orientation.
        transform.rotation = Quaternion.FromToRotation(transform.forward, (LevelManager.Instance.Player.transform.position - transform.position).ZeroY().normalized) * transform.rotation;
    }

    private void Update()
    {
        if (!_active)
            return;

        _laserOnTime += NumeroBossController.CustomDeltaTime;
        // The subclass hook runs before the schedule checks on each frame.
        UpdateCallback();

        if (CanInitLaser())
        {
            _laserInit = true;
            _laser.Init(_laser.transform.position + _laser.transform.forward);
        }

        if (CanStartLaser())
        {
            _laser.Activate();
            _laserStarted = true;
        }

        if (CanStopLaser())
        {
            _laser.Deactivate();
        }

        if (IsLaserStopped())
        {
            OnFinished?.Invoke(this);
            // ResetLaser clears _active, so Update idles until StartPattern is called again.
            ResetLaser();
        }
    }
    protected virtual void UpdateCallback() { }

    private bool CanInitLaser() => !_laserInit && _laserOnTime >= 0f;
    private bool CanStartLaser() => !_laserStarted && _laserOnTime >= _laserData.PreviewOffset;
    private bool CanStopLaser() => _laser.Active && _laserOnTime >= _laserOnDuration - _laser.DeactivationDuration;
    protected bool IsLaserStopped() => _laserOnTime >= _laserOnDuration;
}
