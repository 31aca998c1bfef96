/*
 * Asset holding drone tuning: bullet prefab, sight-blocking layers, seeking speed curves, scan
 * distance and full cone angle in degrees (halved in the detection test), and the timings states
 * wait on, such as AlertTime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewEnemyDronData", menuName = "CyberHook/Enemies/EnemyDron")]
public class SO_EnemyDronData : SO_CharacterData {
    [Space]
    public Bullet BulletPrefab;
    public LayerMask SightBlockMask;
    
    [Header("Seeking")]
    public AnimationCurve SeekingSpeedCurve;
    public AnimationCurve SlowDownCurve;

    [Header("Patrolling")] 
    public float ScanRange = 20;
    public float ScanAngle = 90;
    
    [Header("Behavior Timing")]
    public float WarmupTime = 1;
    public float AlertTime = 1;
    public float ShootChargeTime = 2;
    public float ShootCooldown = 2;
}
