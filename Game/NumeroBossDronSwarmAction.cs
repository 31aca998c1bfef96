/*
 * Boss action that spawns a swarm of drones in front of the boss while preparing, alerts them when
 * executed, and recovers once all are killed. Prepare resets the counters and picks a spawn origin
 * along the flat direction toward the player's predicted position. DoActionPrepare spawns one
 * drone per interval until NDrons are out. It hands over to the base once the action offset, spawn
 * duration and the prefab's behaviour offset have all passed. Drones stay in _drons between runs
 * and are reused; ResetAction destroys them.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossDronSwarmAction : NumeroBossAction
{
    private List<EnemyDronController> _drons;
    [SerializeField] private SO_NumeroBossSubPhaseDronSwarm _swarmData;

    Vector3 _spawnOrigin, _bossForward;
    int _nSpawned, _nDronsKilled;
    float _dronSpawnOffset, _endSpawnOffset;

    public override void Init(NumeroBossControllerPhase3 phaseController)
    {
        _drons = new List<EnemyDronController>();
        _endSpawnOffset = _swarmData.DronPrefab.BehaviorTimeOffset;
        // Spawn interval: 5 drones over 2 s gives 0.5 s, with spawns at 0, 0.5, … 2; a single
        // drone uses 0.
        _dronSpawnOffset = _swarmData.NDrons > 1 ? _swarmData.SpawnDuration / (_swarmData.NDrons - 1) : 0f;
        base.Init(phaseController);
    }

    public override void ResetAction(bool hardReset = false)
    {
        // The base always receives false, whatever hardReset is.
        base.ResetAction(false);

        // Destroy drones
        for (int i = _drons.Count - 1; i >= 0; i--)
        {
            EnemyDronController currentDron = _drons[i];
            if (currentDron != null)
            {
                currentDron.OnKill -= Dron_OnKill;
                Destroy(currentDron.gameObject);
            }

            // Slots are removed even when the drone was already destroyed, so the list ends empty.
            _drons.RemoveAt(i);
        }
        InvokeOnRecovered();
    }

    public override void Prepare()
    {
        _nSpawned = 0;
        _nDronsKilled = 0;
        SetSpawnOrigin();
        base.Prepare();
    }

    public override void Execute()
    {
        doAction = null;
        StartAlert();
    }

    protected override void DoActionPrepare()
    {
        // Handle drone spawning
        if (_timeSinceDoAction >= _dronSpawnOffset * _nSpawned && _nSpawned < _swarmData.NDrons)
        {
            // At most one drone spawns per call; drone n waits until _dronSpawnOffset × n seconds.
            SpawnNextDron();
        }

        // Handle subphase preparation
        if (IsPrepared())
            base.DoActionPrepare();
    }

    bool IsPrepared() => _timeSinceDoAction >= _swarmData.ActionOffset + _swarmData.SpawnDuration + _endSpawnOffset;

    void SetSpawnOrigin()
    {
        // Aims at where the player is expected in 1 + ActionOffset seconds, flattened and
        // normalized, so the origin sits MinDistanceToEye ahead of the boss horizontally.
        _bossForward = _bossController.GetEstimatedNextPlayerPos(1 + _swarmData.ActionOffset) - _bossController.transform.position;
        _bossForward = Vector3.ProjectOnPlane(_bossForward, Vector3.up).normalized;
        _spawnOrigin = _bossController.transform.position + _bossForward * _bossController.MinDistanceToEye;
    }

    void SpawnNextDron()
    {
        EnemyDronController dron = null;

        // Recycle old drones
        if (_drons.Count > _nSpawned)
        {
            // A live drone in slot _nSpawned is re-enabled and respawned; a destroyed one has its
            // slot removed, and a new drone is appended at the end.
            if (_drons[_nSpawned] != null)
            {
                dron = _drons[_nSpawned];

                dron.gameObject.SetActive(true);
                dron.ChangeState<EnemyDronSpawningState>();
            }
            else
                _drons.RemoveAt(_nSpawned);
        }

        // Create new drones
        if (dron == null)
        {
            dron = Instantiate(_swarmData.DronPrefab);
            dron.transform.parent = null;
            // Only new drones subscribe; recycled ones keep their earlier subscription.
            dron.OnKill += Dron_OnKill;

            _drons.Add(dron);
        }

        // Set positions
        float angle = Vector3.SignedAngle(Vector3.forward, _bossForward, Vector3.up) * Mathf.Deg2Rad;
        // Random offset in the boss-facing frame: ±40 sideways, 0–30 up and 0–20 forward, then
        // rotated about Y by the angle between world forward and the boss direction.
        Vector3 localOffset = new Vector3(Random.Range(-40f, 40f), Random.Range(0f, 30f), Random.Range(0f, 20f));
        float tmp_x = localOffset.x;
        localOffset.x = tmp_x * Mathf.Cos(angle) + localOffset.z * Mathf.Sin(angle);
        localOffset.z = -tmp_x * Mathf.Sin(angle) + localOffset.z * Mathf.Cos(angle);
        dron.transform.position = _spawnOrigin + localOffset;

        // SetOthers
        if (dron.TryGetComponent(out LookAtLerp look))
        {
            look.Target = _bossController.PlayerRef.transform;
        }

        _nSpawned++;
    }

    void StartAlert()
    {
        for (int i = _drons.Count - 1; i >= 0; i--)
        {
            EnemyDronController dron = _drons[i];
            // Drones already dying or alerted are left alone.
            if (dron != null && dron.ActiveState.GetType() != typeof(EnemyDronKillState) && dron.ActiveState.GetType() != typeof(EnemyDronAlertState))
                dron.ChangeState<EnemyDronAlertState>();
        }
        InvokeOnFinished();
    }

    protected void Dron_OnKill(GameObject killer)
    {
        // Counts every kill event; recovery fires when the count equals NDrons.
        if (++_nDronsKilled == _swarmData.NDrons)
            Recover();
    }
}
