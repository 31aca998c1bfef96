using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A level launched from its SO_Level: loader, managers, pause and level scenes built as the scene files hold them.
public class LevelRunTests : LevelSceneTest
{
    // The stage select's play button launches the level: the loading screen, the level and pause scenes, the intro and countdown.
    private SO_Level StartLevel(bool record = true)
    {
        SO_Level level = Level("a");
        level.Stars = new[] { 60f, 45f, 1f };
        level.RecordPlayer = record;
        StartManagers(Pack(level, Level("b")));
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        return level;
    }

    [Fact]
    public void LevelLaunched_RunsCountdownAndTimer_AndTheEndDoorRecordsTheBestTimeAndStars_ThenNextLevelStartsLevelB()
    {
        SO_Level level = StartLevel();
        RunUntil(() => Animate(() => false), 120);
        float time = _level.TimeSinceStart;
        Assert.InRange(time, 1.9f, 2.1f);

        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        RunFrames(5);
        LevelData data = level.SerializedData;
        Assert.Equal(time, data.BestTime, 3);
        Assert.True(data.IsComplete);
        Assert.Equal(2, data.StarsHighest);
        Assert.True(PauseManager.IsPaused);
        Assert.True(System.IO.File.Exists(SaveLoadManager.SavePath + SaveLoadManager.LevelSaveFullPath.Replace("{0}", LevelData.LevelDataString("a"))));

        // The victory screen's "Next Level" button, which the pause scene wires to the pause manager, loads level b.
        PauseManager pause = UnityEngine.Object.FindObjectOfType<PauseManager>();
        UnityEngine.UI.Button next = (UnityEngine.UI.Button)Child(pause.NormalMenuVictory.transform, "Next Level", typeof(UnityEngine.UI.Button));
        next.onClick.AddListener(pause.LoadNextLevel);
        next.onClick.Invoke();
        Assert.True(RunUntil(() => Animate(() => _level.LevelDataSO.LevelUniqueID == "b" && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        Assert.Equal("b", GameManager.ActiveLevel.LevelUniqueID);
        Assert.False(SceneManager.GetSceneByName("Level_a").isLoaded);
        Assert.False(LoadingInstance.IsLoading);
    }

    // A level whose run is not recorded is saved complete all the same, with its time and stars.
    [Fact]
    public void UnrecordedLevel_IsSavedCompleteWithItsTimeAndStars()
    {
        SO_Level level = StartLevel(false);
        RunUntil(() => Animate(() => false), 120);
        float time = _level.TimeSinceStart;
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        RunFrames(5);
        GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(level);
        Assert.True(level.SerializedData.IsComplete);
        Assert.Equal(time, level.SerializedData.BestTime, 3);
        Assert.Equal(2, level.SerializedData.StarsHighest);
    }

    // Offline, the leaderboard's failed answer leaves the saved best time as it is: a slower run does not replace it.
    [Fact]
    public void LevelRunOffline_KeepsTheSavedBestTime_WhichASlowerRunDoesNotBeat()
    {
        Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", "1");
        SO_Level asset = Level("a");
        asset.RecordPlayer = true;
        StartManagers(Pack(asset), typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager));
        SO_Level level = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID("a");
        level.SerializedData.BestTime = 1f;
        level.SerializedData.Save();
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput)));
        RunUntil(() => Animate(() => false), 240);

        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        RunFrames(5);
        Assert.Equal(1f, level.SerializedData.BestTime);
    }

    // Past a checkpoint, which the player's contact activates, a kill zone's kill puts the player back there and the run's time goes on; the player's double
    // reset puts them back at the start and the time starts again.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Death_RespawnsAtTheCheckpointKeepingTheTime_ButTheDoubleResetRestartsTheRun(bool reset)
    {
        StartLevel();
        RunUntil(() => Animate(() => false), 60);
        _checkPoint.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        _player.transform.position = new Vector3(0f, -50f, 0f);
        float before = _level.TimeSinceStart;
        if (reset) Press("Reset", 2);
        else _killZone.gameObject.SendMessage("OnTriggerStay", _player.GetComponent<Collider>());
        Vector3 expected = reset ? _level.SpawnPoint.position : _checkPoint.RespawnPoint.position;
        Assert.True(RunUntil(() => Animate(() => _player.transform.position == expected)));
        RunUntil(() => Animate(() => false), 60);
        Assert.InRange(Vector3.Distance(expected, _player.transform.position), 0f, 5f); // nothing below the point: the player falls from it
        Assert.Equal(reset, _level.TimeSinceStart < before);
        Assert.Equal(reset, !_level.HasCheckPoint);
    }

    // A drone spawned once the level has started (as the boss and the swarm spawn theirs) registers with the level:
    // shot down, it comes back at the player's restart.
    [Fact]
    public void DroneSpawnedDuringTheLevel_ComesBackAtTheRestart()
    {
        StartLevel();
        GameObject go = new GameObject("Drone");
        go.SetActive(false);
        EnemyDronController drone = go.AddComponent<EnemyDronController>();
        drone.HitBox = go.AddComponent<SphereCollider>();
        drone.CharacterData = ScriptableObject.CreateInstance<SO_EnemyDronData>();
        CharacterState[] states = { go.AddComponent<EnemyDronSpawningState>(), go.AddComponent<EnemyDronIdleState>(), go.AddComponent<EnemyDronKillState>() };
        foreach (CharacterState state in states) state.enabled = false;
        Set(Fill(drone), "_characterStatesRefs", states).StartingState = states[0];
        drone.PatrolPath = null;
        foreach (string sound in new[] { "Spawn", "Engine", "Idle" }) Child(drone, "EnemyDron " + sound, typeof(FMODUnity.StudioEventEmitter));
        go.SetActive(true);
        Assert.True(RunUntil(() => drone.ActiveState is EnemyDronIdleState));
        drone.BulletActivation(new RayCastCollisionCustom { gameObject = _player.gameObject });
        Assert.False(drone.HitBox.enabled);

        Press("Reset", 2);
        Assert.True(RunUntil(() => Animate(() => drone.ActiveState is EnemyDronIdleState)));
        Assert.True(drone.HitBox.enabled);
    }

    // The hook shot at nothing (no hit in reach) flies out, comes back and is ready again.
    [Fact]
    public void HookInput_ShootsTheHook_WhichMissesRetractsAndIsIdleAgain()
    {
        StartLevel();
        var states = new List<GrapplingHookState>();
        _player.Hook.OnNewState += (hook, state, old) => states.Add(state);
        Press("Hook");
        Assert.True(RunUntil(() => Animate(() => states.Count >= 3)));
        Assert.Equal(new[] { GrapplingHookState.Launching, GrapplingHookState.Retracting, GrapplingHookState.Idle }, states);
        Assert.False(_player.Hook.IsLocked);
    }

    // Nothing below the player: the airborne state's gravity speeds the fall against its drag, and the speed gauge fills with the speed.
    [Fact]
    public void AirbornePlayer_FallsUnderGravity_AndTheSpeedGaugeShowsItsSpeed()
    {
        StartLevel();
        RunUntil(() => Animate(() => false), 60);
        float speed = _player.RigidbodyRef.velocity.magnitude;
        Assert.InRange(-_player.RigidbodyRef.velocity.y, 5.5f, 6.5f);
        var gauge = (UnityEngine.UI.Image)typeof(SpeedCounter).GetField("TargetFillImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_player.SpeedCounterRef);
        float shown = Mathf.Lerp(0.1f, 0.9f, speed / 30f); // the gauge eases toward it
        Assert.InRange(gauge.fillAmount, shown - 0.05f, shown);
    }
}
