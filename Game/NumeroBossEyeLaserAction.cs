/*
 * Eye laser action whose player covers open while preparing and close while recovering. When a
 * force field prefab is set, Init spawns a field at each cover, hides the covers and scales the
 * fields instead; otherwise the covers' own open and close states are driven. Both phases turn
 * elapsed time into a 0–1 progress and set _isPrepared only when every cover reaches 1.
 * Preparation also waits on the base check, and recovery waits a further _recoverOffset seconds
 * after the covers close. The laser is the boss's own eye laser and tracks the player's current
 * position.
 */
using UnityEngine;

public class NumeroBossEyeLaserAction : NumeroBossLaserAction
{
    [SerializeField] CubeShaper[] _playerCovers;
    [SerializeField] ForceField _forceFieldPrefab;
    ForceField[] _covers;
    Vector3 _forceFieldScale;
    float _recoverTimer;

    [SerializeField] private float _recoverOffset = 1;
    [SerializeField] private float _openDuration = 1;

    // Subphase properties
    bool _isPrepared;

    /// <summary>
    /// Selects force field mode; set only in Init when a prefab is assigned.
    /// </summary>
    bool debug_useForceField;

    public override void Init(NumeroBossControllerPhase3 phaseController)
    {
        base.Init(phaseController);
        if (_forceFieldPrefab)
        {
            debug_useForceField = true;
            // Use this to reactivate forcefield
            _covers = new ForceField[_playerCovers.Length];
            for (int i = _covers.Length - 1; i >= 0; i--)
            {
                _covers[i] = Instantiate(_forceFieldPrefab, _playerCovers[i].transform.parent);
                _covers[i].transform.position = _playerCovers[i].transform.position;
            }

            // Target scale is 8 × the first field's local scale, shared by every field.
            _forceFieldScale = _covers[0].transform.localScale * 8;
            ResetCovers();

            for (int i = _playerCovers.Length - 1; i >= 0; i--)
                _playerCovers[i].gameObject.SetActive(false);
        }
    }

    void ResetCovers()
    {
        if (debug_useForceField)
        {
            for (int i = _covers.Length - 1; i >= 0; i--)
                _covers[i].transform.localScale = Vector3.zero;
        }
        else
        {
            for (int i = _playerCovers.Length - 1; i >= 0; i--)
                _playerCovers[i].SetCloseState(1);
        }
    }

    public override void ResetAction(bool hardReset = false)
    {
        base.ResetAction(false);
        ResetCovers();
        _recoverTimer = 0;
    }

    protected override void DoActionPrepare()
    {
        // Starts true, and any cover still below 1 clears it: 0.5 s into a 1 s opening gives alpha
        // 0.5, so false.
        _isPrepared = true;
        if (debug_useForceField)
        {
            for (int i = _covers.Length - 1; i >= 0; i--)
            {
                float alpha = _timeSinceDoAction / _openDuration;
                _covers[i].transform.localScale = Vector3.Lerp(Vector3.zero, _forceFieldScale, alpha);

                if (_isPrepared && alpha < 1)
                    _isPrepared = false;
            }
        }
        else
        {
            for (int i = _playerCovers.Length - 1; i >= 0; i--)
            {
                float alpha = _timeSinceDoAction / _playerCovers[i].OpenDuration;
                _playerCovers[i].SetOpenState(alpha);

                if (_isPrepared && alpha < 1)
                    _isPrepared = false;
            }
        }
        // The base runs on every call; the IsPrepared override below holds it until the covers are
        // open.
        base.DoActionPrepare();
    }

    protected override void DoActionMovement()
    {
        base.DoActionMovement();
        if (!debug_useForceField)
            return;
        for (int i = _covers.Length - 1; i >= 0; i--)
            _covers[i].transform.rotation = Quaternion.AngleAxis(45 * NumeroBossController.CustomDeltaTime, Vector3.up) * _covers[i].transform.rotation;
    }

    protected override void DoActionRecover()
    {
        _isPrepared = true;
        if (debug_useForceField)
        {
            for (int i = _covers.Length - 1; i >= 0; i--)
            {
                float alpha = _timeSinceDoAction / _openDuration;
                _covers[i].transform.localScale = Vector3.Lerp(_forceFieldScale, Vector3.zero, alpha);

                if (_isPrepared && alpha < 1)
                    _isPrepared = false;
            }
        }
        else
        {
            for (int i = _playerCovers.Length - 1; i >= 0; i--)
            {
                float alpha = _timeSinceDoAction / _playerCovers[i].CloseDuration;
                _playerCovers[i].SetCloseState(alpha);

                if (_isPrepared && alpha < 1)
                    _isPrepared = false;
            }
        }

        // The timer only runs once every cover is closed; ResetAction sets it back to zero.
        if (_isPrepared)
        {
            _recoverTimer += NumeroBossController.CustomDeltaTime;
            if (_recoverTimer >= _recoverOffset)
                base.DoActionRecover();
        }
    }

    protected override bool IsPrepared() => base.IsPrepared() && _isPrepared;

    /// <summary>
    /// Drops the base follow-duration limit: movement needs only an existing laser.
    /// </summary>
    protected override bool CanMove() => _laser != null;

    protected override void CreatePower(Vector3 laserTargetPos)
    {
        // Reuses the boss's eye laser instead of instantiating one.
        _power = _laser = _bossController.GetEyeLaser();
        ((NumeroBossLaserBeam)_laser).Init(laserTargetPos);
    }

    protected override Vector3 GetPowerTargetPos() => _bossController.PlayerRef.transform.position;
}
