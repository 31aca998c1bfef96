/*
 * Attack state for the drone. On entry its look-at script tracks the sought player's camera and
 * the drone registers with the player's threat detector. Each physics step it chases the player at
 * a speed shaped by two data curves; each frame it charges a shot with sound and particles and,
 * once the charge fills, fires a bullet that leads the player, then waits out the cooldown.
 * Leaving the state undoes the look-at, sound, particles and threat registration.
 */
using UnityEngine;

public class EnemyDronSeekingState : EnemyDronState
{
    private float _timeSinceShoot;
    private ParticleSystem.MainModule _chargingMainModuleRef;

    public EnemyDronSeekingState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _timeSinceShoot = 0;


        _EnemyDronController.LookAtScript.Target = _EnemyDronController._SoughtPlayer.PlayerCam.transform;
        _EnemyDronController.LookAtScript.enabled = true;

        _EnemyDronController._SoughtPlayer.ThreatDetectorPlayer.AddObject(transform);

        _chargingMainModuleRef = _EnemyDronController.ChargeParticles.main;
    }

    public override void Update()
    {
        base.Update();
        ChargeShot();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        ChasePlayer();
    }

    protected void ChasePlayer()
    {
        float curveMult = _EnemyDronController.EnemyDronData.SeekingSpeedCurve.Evaluate(Time.fixedTime - _timeStampEnterStateFixed);

        Vector3 towardPlayer = _EnemyDronController._SoughtPlayer.transform.position - transform.position;

        // The goal is 10 units from the player: beyond 40 units on the drone's side, within 20
        // units along the player's view, and blended between; at 30 units the InverseLerp gives
        // 0.5, so the direction is halfway between the two.
        Vector3 finalSpeed = towardPlayer + Vector3.Slerp(-towardPlayer.normalized, _EnemyDronController._SoughtPlayer.PlayerCam.transform.forward, Mathf.InverseLerp(40, 20, towardPlayer.magnitude)) * 10;
        // SlowDownCurve is sampled by the raw speed magnitude, SeekingSpeedCurve by seconds since
        // entering the state.
        float slowDown = _EnemyDronController.EnemyDronData.SlowDownCurve.Evaluate(finalSpeed.magnitude);
        ActiveSpeed = finalSpeed * curveMult * slowDown * CustomTimeScale;
    }


    float tempShootPercent;
    protected void ChargeShot()
    {
        // After a shot this counter starts negative, so the clamped percent stays 0 through the
        // cooldown and the charge sound waits until it turns positive.
        _timeSinceShoot += CustomDeltaTime;

        _chargingMainModuleRef.simulationSpeed = CustomTimeScale;
        tempShootPercent = Mathf.Clamp01(_timeSinceShoot / _EnemyDronController.EnemyDronData.ShootChargeTime);

        if (tempShootPercent != 0 && !_EnemyDronController.GetSoundList["EnemyDron Charge"].IsPlaying())
        {
            // Set only when the sound starts, it runs from 10 down to 0 with the charge; at 30%
            // charge it is 7.
            _EnemyDronController.GetSoundList["EnemyDron Charge"].SetParameter("button_time_left", 10 * (1 - tempShootPercent));
            _EnemyDronController.GetSoundList["EnemyDron Charge"].Play();
            _EnemyDronController.ChargeParticles.Play();
        }

        // Charge particles stop in the last 0.4 seconds before the shot.
        if (_EnemyDronController.EnemyDronData.ShootChargeTime - _timeSinceShoot < 0.4f)
        {
            if (_EnemyDronController.ChargeParticles.isPlaying) _EnemyDronController.ChargeParticles.Stop();
        }

        _EnemyDronController.AnimatorEnemy.SetFloat("ChargingPercent", tempShootPercent);

        _EnemyDronController.LookAtScript.Offset = GetAimOffset();
        if (tempShootPercent == 1)
        {
            _EnemyDronController.ShootParticles.Play();
            // The cooldown is added before the next charge, so cooldown 2 and charge time 3 give 5
            // seconds between shots.
            _timeSinceShoot = -_EnemyDronController.EnemyDronData.ShootCooldown;
            _EnemyDronController.GetSoundList["EnemyDron Charge"].Stop();
            // The aim point is 0.2 below the player's position, plus the lead offset, measured
            // from the aim transform.
            ShootBullet((_EnemyDronController._SoughtPlayer.transform.position - Vector3.up * 0.2f - _EnemyDronController.AimTransform.position + GetAimOffset()).normalized);
        }
    }


    /// <summary>
    /// The lead is the player's velocity times the bullet's travel time; at speed 10, distance 30
    /// and bullet speed 60 it is 5 units along the player's motion.
    /// </summary>
    private Vector3 GetAimOffset()
    {
        return _EnemyDronController._SoughtPlayer.ActiveSpeed * ((_EnemyDronController._SoughtPlayer.transform.position - transform.position).magnitude / _EnemyDronController.EnemyDronData.BulletPrefab._bulletSpeed);
    }


    public override void OnLeaveState()
    {
        base.OnLeaveState();

        // Simulation speed is restored to normal so the particle system is not left slowed after
        // this state.
        _chargingMainModuleRef.simulationSpeed = 1;
        _EnemyDronController.ChargeParticles.Clear();

        _EnemyDronController.GetSoundList["EnemyDron Charge"].Stop();

        _EnemyDronController._SoughtPlayer.ThreatDetectorPlayer.RemoveObject(transform);

        _EnemyDronController.ChargeParticles.Stop();

        _EnemyDronController.LookAtScript.Target = null;
        _EnemyDronController.LookAtScript.enabled = false;
        _EnemyDronController.LookAtScript.Offset.Set(0, 0, 0);
    }

}
