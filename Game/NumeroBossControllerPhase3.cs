/*
 * Runs the third boss phase as a damage race against a float health bar. Each GetHit records a
 * timestamp; every Update drops timestamps older than three seconds and turns the rest into a
 * hits-per-second rate, and a curve maps that rate to the damage of the next hit. Health changes
 * go through the _Health setter, which moves the bar and fires animator triggers whenever health
 * crosses a step of one sixth of max. Reaching zero idles the boss and, after a white fade, starts
 * the transition that moves the player to the phase spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossControllerPhase3 : NumeroBossController
{
    [Space]
    [SerializeField]
    private float _maxHealth = 100;
    [SerializeField]
    private float _healthHealedOnReset = 20;

    [Space]
    [SerializeField]
    private float _eyeHitBlinkDuration = 0.1f;

    private float _playerDPSWindow = 3f;

    private const int _N_HIT_FX = 5;

    [SerializeField]
    protected Transform _playerRespawnPoint;
    [SerializeField]
    protected Transform _eye;
    [SerializeField]
    protected NumeroBossLaser _eyeLaser;

    [SerializeField]
    private FillBar _healthBar;
    [SerializeField]
    private FillBar _healthBarSecondary;
    private Material _eyeMat;
    private Coroutine _eyeBlinkCoroutine;

    /// <summary>
    /// The setter must run before _health is overwritten, because it compares the old and new step
    /// numbers. Example: max 100 gives _hitStep 17; going from 70 to 66 raises damage from 30 to 34
    /// and the step from 1 to 2, so Hit fires. Healing from 66 to 86 takes the step from 2 to 0 and
    /// fires Reset0.
    /// </summary>
    private float _Health
    {
        set 
        {
            if(value > 0)
                _healthBar.SetAmountOffset(value);
            else
                _healthBar.SetAmount(0);
            if (value < _health)
            {
                if (Mathf.Floor((_maxHealth - value) / _hitStep) > Mathf.Floor((_maxHealth - _health) / _hitStep))
                    AnimatorBoss.SetTrigger("Hit");
            }
            else
            {
                if (Mathf.Floor((_maxHealth - value) / _hitStep) != Mathf.Floor((_maxHealth - _health) / _hitStep))
                    AnimatorBoss.SetTrigger("Reset" + Mathf.Floor((_maxHealth - value) / _hitStep));
            }
            _health = value;
        }
    }

    [SerializeField]
    private AnimationCurve DamagePerDPSCurve;

    public readonly float MinDistanceToEye = 75f;
    public readonly float MaxDistanceToEye = 200f;

    private float _health;
    private int _hitStep;
    private float _playerDPS;

    public Transform PhaseSpawnPoint { get { return _playerRespawnPoint; } }

    private Queue<float> _queueHitTS = new Queue<float>(30);

    private Vector3 _startAimPos;

    protected override IEnumerator Init()
    {
        Renderer _rdr;
        if (_eye.TryGetComponent(out _rdr))
            _eyeMat = _rdr.material;
        // Health is filled only while it is still zero, so a value already set is kept through
        // Init.
        if (_health == 0)
            _health = _maxHealth;
        _hitStep = Mathf.CeilToInt(_maxHealth / 6f);
        _healthBar?.Init(_maxHealth, _health / _maxHealth);
        return base.Init();
    }
    protected override void Update()
    {
        CalculatePlayerDPS();
        base.Update();
    }
    public override void ResetBoss(bool hardReset = false)
    {
        if (hardReset)
        {
            _health = _maxHealth;
            _healthBar.ResetAmount(1f);
        }
        else
        {
            // A soft reset heals by _healthHealedOnReset up to the max, through the setter so the
            // bar and animator follow.
            _Health = Mathf.Min(_maxHealth, _health + _healthHealedOnReset);
        }

        if(PlayerRef != null)
            SetEyeTarget(PlayerRef.transform);

        GetState<NumeroBossActionState>().ResetActions(hardReset);
        ChangeState<NumeroBossSpawningState>();
    }

    public override void SetSecondState()
    {
        if (ForceTransition)
        {
            StartTransition();
            return;
        }
        ChangeState<NumeroBossActionState>();
    }

    public void SetEyeTarget(Transform target)
    {
        if (_eye.TryGetComponent(out LookAtLerp _lerp))
            _lerp.Target = target;
    }

    public void GetHit()
    {
        // A hit at health 1 or below ends the fight without using the curve; otherwise the curve's
        // damage applies and may still reach zero.
        if (_health - 1 <= 0)
        {
            _health = 0;
            ChangeState<NumeroBossIdleState>();
            StartCoroutine(StartTransitionCoroutine());
        }
        else
        {
            if (_health > 1)
            {
                _Health = _health - CalculateDamageTaken();
                if (_health <= 0)
                {
                    _health = 0;
                    ChangeState<NumeroBossIdleState>();
                    StartCoroutine(StartTransitionCoroutine());
                }
                SoundListBoss["sfx_boss_take_damage_light"].Play();
                // Timestamps use real time, so time scale does not affect the rate.
                _queueHitTS.Enqueue(Time.realtimeSinceStartup);
                if (_eyeMat != null)
                {
                    if (_eyeBlinkCoroutine != null)
                        StopCoroutine(_eyeBlinkCoroutine);
                    _eyeBlinkCoroutine = StartCoroutine(EyeBlink());
                }
            }
        }
    }

    private Vector3 GetEstimatedNextPlayerMovement(float inSeconds = 1f)
    {
        return Vector3.Lerp(PlayerRef.transform.position - _startAimPos, PlayerRef.ActiveSpeed, 0.2f).normalized * PlayerRef.ActiveSpeed.magnitude * inSeconds;
    }

    public Vector3 GetEstimatedNextPlayerPos(float inSeconds = 1f)
    {
        return PlayerRef.transform.position + GetEstimatedNextPlayerMovement(inSeconds);
    }

    public void StartAiming()
    {
        _startAimPos = PlayerRef.transform.position;
    }

    public NumeroBossLaser GetEyeLaser()
    {
        return _eyeLaser;
    }

    private void CalculatePlayerDPS()
    {
        // Timestamps arrive in order, so only the front is dropped, up to the first one inside the
        // window. Example: six hits in the last three seconds give 2 hits per second.
        while (_queueHitTS.Count > 0)
        {
            if (Time.realtimeSinceStartup - _queueHitTS.Peek() > _playerDPSWindow)
                _queueHitTS.Dequeue();
            else
                break;
        }

        _playerDPS = _queueHitTS.Count / _playerDPSWindow;
    }

    private float CalculateDamageTaken()
    {
        return DamagePerDPSCurve.Evaluate(_playerDPS);
    }

    private IEnumerator EyeBlink()
    {
        // Ramps the eye's _Metallic from 0 to 1 over the blink duration; GetHit restarts the ramp
        // from 0 on each hit.
        float eT = 0;
        while (true)
        {
            _eyeMat.SetFloat("_Metallic", Mathf.Lerp(0, 1, eT / _eyeHitBlinkDuration));
            if (eT >= _eyeHitBlinkDuration)
                break;
            eT += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator StartTransitionCoroutine()
    {
        AutoFade.StartFade(0.2f, 1, 1, Color.white);

        yield return new WaitForSeconds(0.1f);

        // The actions are reset 0.1 s into the white fade, before the transition begins.
        GetState<NumeroBossActionState>().ResetActions(false);

        StartTransition();
    }

    protected override void StartTransitionCallback()
    {
        base.StartTransitionCallback();
        // The parent is deactivated only once the base has flagged the transition as started; the
        // player is then placed at the spawn point in the airborne state.
        if(_transitionStarted)
            transform.parent.gameObject.SetActive(false);

        PlayerRef.transform.position = PhaseSpawnPoint.position;
        PlayerRef.ChangeState<PlayerAirborneState>();
    }
}
