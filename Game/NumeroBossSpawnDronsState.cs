/*
 * Phase 2 state that summons drones in front of the boss and ends when all of them are killed or a
 * timeout passes. After ActionOffset of boss time, the SpawnDrons coroutine spreads NDrons spawns
 * evenly over SpawnDuration. It reuses pooled drones by index, instantiates new ones when needed
 * and plays a particle effect at each spawn. 2.5 seconds after spawning it puts the surviving
 * drones on alert. Kills are counted through Dron_OnKill, and KillDrons stops the coroutine and
 * destroys every drone and effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class NumeroBossSpawnDronsState : NumeroBossPhase2State
{
    [SerializeField]
    private ParticleSystem _spawnDronParticlesPrefab;

    protected EnemyDronController _dronPrefab;
    /// <summary>
    /// Pool of drones kept between entries and reused by index; it is emptied only by KillDrons.
    /// </summary>
    protected List<EnemyDronController> _drons;

    private SO_NumeroBossSubPhaseSpawnDrons _spawnData;
    private List<ParticleSystem> _spawnDronParticlesList;

    protected int _nDronsToSpawn;
    protected int _nDronsKilled;
    protected float _timeSinceEnter;
    protected float _spawnOffset;
    protected float _spawnDuration;

    protected bool _hasSpawn;

    public NumeroBossSpawnDronsState(ACharacterController targetController) : base(targetController)
    {
    }
    public override void Init(ACharacterController targetController)
    {
        base.Init(targetController);
        _dronPrefab = _NumeroBossController.NumeroBossData.DronPrefab;
        _drons = new List<EnemyDronController>();
        _spawnDronParticlesList = new List<ParticleSystem>();
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        _timeSinceEnter = 0;
        _nDronsKilled = 0;
        // The kill count restarts on each entry, while the drone pool stays.
        _hasSpawn = false;

        SetSpawnData();
    }

    private void SetSpawnData()
    {
        _spawnData = (SO_NumeroBossSubPhaseSpawnDrons)_NumeroBossPhaseController.SubPhaseAction;
        _nDronsToSpawn = _spawnData.NDrons;
        _spawnOffset = _spawnData.ActionOffset;
        _spawnDuration = _spawnData.SpawnDuration;
        _NumeroBossPhaseController.StartAiming();
    }

    public override void Update()
    {
        _timeSinceEnter += NumeroBossController.CustomDeltaTime;

        if (_timeSinceEnter >= _spawnOffset && !_hasSpawn)
        {
            _hasSpawn = true;
            SpawnDrons();
            StartCoroutine(SpawnDrons());
        }

        // The timeout uses unscaled real time since entering the state, unlike the spawn delay,
        // which uses the boss's custom delta time.
        if (Time.unscaledTime - _timeStampEnterStateUnscaled > _spawnData.AutoSkipPhaseDelay) //autoskip
        {
            EndState();
        }
    }

    protected IEnumerator SpawnDrons()
    {
        EnemyDronController dron = null;

        // spawnOrigin lies on the flat line from the boss to the player's predicted position, 100
        // units short of it; with the boss at the origin and the player 300 units ahead, it sits
        // 200 units ahead.
        Vector3 playerPos = _NumeroBossPhaseController.GetEstimatedNextPlayerPos(2);
        Vector3 bossForward = playerPos - _NumeroBossPhaseController.transform.position;
        bossForward = Vector3.ProjectOnPlane(bossForward, Vector3.up);
        Vector3 spawnOrigin = _NumeroBossPhaseController.transform.position + bossForward.normalized * (bossForward.magnitude - 100);
        bossForward = bossForward.normalized;

        float dAngle = Mathf.PI * 2 / _nDronsToSpawn;

        float elapsedTime = 0;
        // Spawns are evenly spaced and the first comes at once: 4 drones over 3 seconds spawn at
        // 0, 1, 2 and 3, and a single drone spawns at 0.
        float dronSpawnOffset = _nDronsToSpawn > 1 ? _spawnDuration / (_nDronsToSpawn - 1) : 0f;
        int i = 0;

        // Loops until the spawn time has passed and every drone has spawned.
        while (elapsedTime < _spawnDuration || i < _nDronsToSpawn)
        {
            if (elapsedTime >= dronSpawnOffset * i && i < _nDronsToSpawn)
            {
                // A pooled drone at this index is shown again and forced back into its spawning
                // state; a destroyed entry is removed from the pool so a new drone is made below.
                if (_drons.Count > i) //If drons are pooled, recycle them
                {
                    if (_drons[i] != null)
                    {
                        dron = _drons[i];
                        dron.gameObject.SetActive(true);
                        dron.ChangeState<EnemyDronSpawningState>(); //force 
                    }
                    else
                    {
                        _drons.RemoveAt(i);
                    }
                }
                if (dron == null)
                {
                    // Only new drones subscribe to OnKill, and reused ones keep the subscription
                    // they got when created.
                    dron = Instantiate(_dronPrefab);
                    dron.transform.parent = null;
                    dron.OnKill += Dron_OnKill;
                    _drons.Add(dron);
                }

                // A random local offset (x in ±40, height 30 to 60, z in 0 to 20) is rotated
                // around the vertical axis by the boss's facing yaw so that z points along
                // bossForward. Facing +x (90°), an offset of (10, y, 0) becomes (0, y, -10).
                float rotation = Vector3.SignedAngle(Vector3.forward, bossForward, Vector3.up) * Mathf.Deg2Rad; 
                Vector3 dronPosition = new Vector3(Random.Range(-40f, 40f), Random.Range(30f, 60f), Random.Range(0f, 20f)); 
                float x0 = dronPosition.x;
                dronPosition.x = x0 * Mathf.Cos(rotation) + dronPosition.z * Mathf.Sin(rotation);
                dronPosition.z = -x0 * Mathf.Sin(rotation) + dronPosition.z * Mathf.Cos(rotation);

                dron.transform.position = spawnOrigin + dronPosition;

                // Each spawn gets its own effect, kept in a list so KillDrons can destroy it.
                ParticleSystem particleSystem = Instantiate(_spawnDronParticlesPrefab);
                particleSystem.transform.position = spawnOrigin  + dronPosition;
                particleSystem.Play();
                _spawnDronParticlesList.Add(particleSystem);

                i++;
            }

            // Every spawned drone faces the player each frame. After its spawn time plus its
            // BehaviorTimeOffset, while still in its starting state, its LookAtLerp targets the
            // player.
            for (int l = 0; l < i; l++)
            {
                dron = _drons[l];
                dron.transform.LookAt(_NumeroBossController.PlayerRef.transform);
                if (dron.ActiveState == dron.StartingState && elapsedTime > dronSpawnOffset * l + dron.BehaviorTimeOffset)
                {
                    if (dron.TryGetComponent(out LookAtLerp lookLerp))
                    {
                        lookLerp.Target = _NumeroBossController.PlayerRef.transform;
                    }
                    if (l == _nDronsToSpawn - 1)
                    {
                        break;
                    }
                }
            }
            // Cleared so the null check at the next spawn doesn't see the drone left over from the
            // look loop.
            dron = null;

            elapsedTime += NumeroBossController.CustomDeltaTime;

            if (elapsedTime >= _spawnDuration && i == _nDronsToSpawn)
            {
                break;
            }

            yield return null;
        }

        // WaitForSeconds here uses scaled game time; after it, each drone that is neither killed
        // nor already alert is switched to alert.
        yield return new WaitForSeconds(2.5f);

        for (int i2 = _drons.Count - 1; i2 >= 0; i2--)
        {
            dron = _drons[i2];
            if (dron != null && dron.ActiveState.GetType() != typeof(EnemyDronKillState) && dron.ActiveState.GetType() != typeof(EnemyDronAlertState))
            {
                dron.ChangeState<EnemyDronAlertState>();
            }
        }
    }

    protected void Dron_OnKill(GameObject killer)
    {
        _nDronsKilled++;

        // Any kill of a subscribed drone counts, and reaching the spawn count ends the state.
        if (_nDronsKilled >= _nDronsToSpawn)
        {
            EndState();
        }
    }

    protected void EndState()
    {
        // The flag is cleared after the state change, so a later entry can spawn again.
        ChangeCharacterState(_NumeroBossPhaseController.GetNextPattern());
        _hasSpawn = false;
    }

    public void KillDrons()
    {
        // Stops the spawn coroutine first so it can't touch drones while they are being destroyed.
        StopAllCoroutines();

        for (int i = _spawnDronParticlesList.Count - 1; i >= 0; i--)
        {
            if (_spawnDronParticlesList[i] != null)
            {
                Destroy(_spawnDronParticlesList[i].gameObject);
            }
            _spawnDronParticlesList.RemoveAt(i);
        }

        for (int i = _drons.Count - 1; i >= 0; i--)
        {
            if (_drons[i] != null)
            {
                // Unsubscribes before destroying so these drones' kill events no longer reach this
                // state; the pool is emptied, so the next spawn instantiates new drones.
                _drons[i].OnKill -= Dron_OnKill;
                Destroy(_drons[i].gameObject);
            }
            _drons.RemoveAt(i);
        }
    }
}
