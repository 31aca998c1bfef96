/*
 * Builds an EnemyDronController by hand with its six CharacterState components, its particles, its
 * sound emitters and its data asset, and places it in a default level with the player at the spawn
 * point. Tests then advance frames and read ActiveState to follow the drone from spawning to idle
 * or patrolling, then alert, seeking and shooting. Spotting is checked against position, range and
 * angle.
 */
using FluffyUnderware.Curvy;
using FMODUnity;
using UnityEngine;
using Xunit;

// An enemy drone of a level as its scene holds it: it warms up, patrols its spline or waits, and spots, seeks and shoots the player.
public class DroneTests : SceneTest
{
    /// <summary>
    /// Assembled on an inactive object so that every reference is in place before the controller's
    /// start-up runs.
    /// </summary>
    private EnemyDronController Drone(GameObject scene, CurvySpline path)
    {
        GameObject go = new GameObject("Drone");
        go.SetActive(false);
        go.transform.SetParent(scene.transform);
        EnemyDronController drone = go.AddComponent<EnemyDronController>();
        drone.AnimatorEnemy = go.AddComponent<Animator>();
        drone.HitBox = go.AddComponent<SphereCollider>();
        drone.LookAtScript = go.AddComponent<LookAtLerp>();
        drone.ChargeParticles = Make<ParticleSystem>("Charge", drone);
        drone.ShootParticles = Make<ParticleSystem>("Shoot", drone);
        drone.PatrolPath = path;
        foreach (string sound in new[] { "Spawn", "Engine", "Idle", "Charge", "Shoot" }) Make<StudioEventEmitter>("EnemyDron " + sound, drone);
        SO_EnemyDronData data = ScriptableObject.CreateInstance<SO_EnemyDronData>();
        // Constant curves of value 1 over 0 to 100, so seeking speed and slowdown do not vary with
        // time.
        data.SeekingSpeedCurve = data.SlowDownCurve = AnimationCurve.Constant(0, 100, 1);
        EnemyDronBullet bullet = Make<EnemyDronBullet>("Bullet", Prefabs);
        // The bullet's sphere radius stays 0.5 over 0 to 100, whatever the curve is sampled at.
        bullet.SphereRadiusCurve = AnimationCurve.Constant(0, 100, 0.5f);
        Make<TrailRenderer>("Trail", bullet);
        data.BulletPrefab = bullet;
        drone.CharacterData = data;
        // StartingState is states[0], the spawning state. The order here is the one the private
        // _characterStatesRefs field receives.
        CharacterState[] states = { go.AddComponent<EnemyDronSpawningState>(), go.AddComponent<EnemyDronIdleState>(), go.AddComponent<EnemyDronPatrollingState>(),
            go.AddComponent<EnemyDronAlertState>(), go.AddComponent<EnemyDronSeekingState>(), go.AddComponent<EnemyDronKillState>() };
        // All states start disabled. Which one runs is read back through ActiveState.
        foreach (CharacterState state in states) state.enabled = false;
        Set(drone, "_characterStatesRefs", states);
        drone.StartingState = states[0];
        // The player's threat detector, which shows an arrow toward each drone seeking it.
        Player.ThreatDetectorPlayer = Make<ThreatDetector>("Threats", Player);
        Player.ThreatDetectorPlayer.ThreatArrowContainer = Player.ThreatDetectorPlayer.transform;
        Player.ThreatDetectorPlayer.ThreatArrowPrefab = Make<Animator>("Arrow", Prefabs);
        go.SetActive(true);
        return drone;
    }

    private EnemyDronController StartLevel(CurvySpline path = null)
    {
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        GameObject scene = BuildLevel(nameof(LevelBehavior_Default));
        // Player and spawn point sit 500 m along z, far beyond the 25 m that the idle case shows
        // as out of range, so the drone cannot spot the player while it warms up.
        LevelInstance.SpawnPoint.position = Player.transform.position = new Vector3(0, 0, 500);
        EnemyDronController drone = Drone(scene, path);
        scene.SetActive(true);
        Assert.True(RunUntil(() => LevelManager.IsReady));
        return drone;
    }

    [Fact]
    public void PatrollingDrone_SpotsThePlayerInItsRange_ThenSeeksAndShootsAtIt()
    {
        CurvySpline path = Make<CurvySpline>("Patrol", null);
        path.Closed = true;
        // Three points 10 m apart on a closed spline form a triangular loop for the patrol.
        foreach (Vector3 point in new[] { new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 0) }) path.Add().SetLocalPosition(point);
        EnemyDronController drone = StartLevel(path);

        Assert.True(RunUntil(() => drone.ActiveState is EnemyDronPatrollingState));
        RunFrames(30);
        // A speed above 1 shows the drone is actually following the path, not just in the
        // patrolling state.
        Assert.True(drone.GetComponent<Rigidbody>().velocity.magnitude > 1);
        Assert.IsType<EnemyDronPatrollingState>(drone.ActiveState);

        // Ten metres straight ahead of the aim point is inside both range and angle, so one frame
        // suffices to alert the drone.
        Player.transform.position = drone.AimTransform.position + drone.AimTransform.forward * 10;
        RunFrames(1);
        Assert.IsType<EnemyDronAlertState>(drone.ActiveState);
        Assert.Same(Player.PlayerCam.transform, drone.LookAtScript.Target);
        // Seeking must begin within 70 frames, and then the threat detector adds one arrow for
        // this drone.
        Assert.True(RunUntil(() => drone.ActiveState is EnemyDronSeekingState, 70));
        Assert.Equal(1, Player.ThreatDetectorPlayer.transform.childCount);
        EnemyDronBullet shot = null;
        // The first bullet must appear within 150 frames of seeking.
        Assert.True(RunUntil(() => (shot = Object.FindObjectOfType<EnemyDronBullet>()) != null, 150));
        RunFrames(2); // it flies at 4 m a step, past a player with nothing to stop it
        // After two steps the bullet is nearer the player than the drone is, so it flew toward the
        // player.
        Assert.True(Vector3.Distance(shot.transform.position, Player.transform.position) < Vector3.Distance(drone.transform.position, Player.transform.position));
    }

    // A drone with no patrol path waits in place and spots only a player within its scan range and angle.
    [Theory]
    [InlineData(0, 0, 15, true)]
    [InlineData(0, 0, 25, false)]
    [InlineData(12, 0, 8, false)]
    [InlineData(0, 0, -5, false)]
    public void IdleDrone_SpotsThePlayer_OnlyWithinItsScanRangeAndAngle(float x, float y, float z, bool spotted)
    {
        // Without a patrol path the drone settles in the idle state. Worked cases: (0,0,15) is 15
        // m ahead and spotted. (0,0,25) is too far. (12,0,8) is only about 14.4 m away, but about
        // 56 degrees off the forward axis. (0,0,-5) is behind.
        EnemyDronController drone = StartLevel();
        Assert.True(RunUntil(() => drone.ActiveState is EnemyDronIdleState));
        Player.transform.position = new Vector3(x, y, z);
        // Two frames give the drone time to scan after the move.
        RunFrames(2);
        Assert.Equal(spotted, drone.ActiveState is EnemyDronAlertState);
    }
}
