using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A level launched from its SO_Level: loader, managers, pause and level scenes built as the scene files hold them.
public class LevelRunTests : GameTest
{
    private LevelManager _level;
    private PlayerController _player;
    private LevelEndDoor _door;
    private CheckPoint _checkPoint;
    private KillZone _killZone;
    private const string Sounds = "character_air_dash character_death character_footsteps character_gravityzone_in character_gravityzone_out character_ground_boost character_hand_dash character_hand_drop character_hand_jump character_jump character_landing_impact character_respawn character_timewarp character_timewarp_snapshot character_vault_in character_vault_out character_wind_speed character_enter_0 hook_hit hook_hit_invalid hook_pull hook_retract hook_retract_finish hook_retract_start hook_shoot hook_shoot_bullet hook_travel";

    public LevelRunTests()
    {
        MainManager.USING_ASSETBUNDLES = false; // the level bundles are Unity asset files: the editor's way, without bundles
        OptionManager.GameDataLoaded = null;
        GameManager.ActiveLevel = null;
        foreach (string scene in new[] { "Loader Scene", "Pause Scene", "Level_a" }) SceneManager.RegisterBuildScene(scene);
        SceneManager.sceneLoaded += Build;
    }

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= Build;
        base.Dispose();
        MainManager.USING_ASSETBUNDLES = true;
        GameManager.ActiveLevel = GameManager.LastLevelPlayed = null;
        LevelManager.IsReady = LoadingInstance.IsLoading = false;
        PauseManager.Clear();
    }

    // The references the scene file would hold that the test leaves unset: a child object with the component, empty arrays, serializable values.
    private static T Fill<T>(T target, int depth = 1) where T : UnityEngine.Object
    {
        for (Type type = target.GetType(); type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type t = f.FieldType;
                if (f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector)) || f.IsDefined(typeof(ReadOnlyAttribute)) || f.GetValue(target) != null) continue;
                object value = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : target is Component c && t == typeof(GameObject) ? Child(c, f.Name, typeof(Transform)).gameObject
                    : target is Component p && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && Array.IndexOf(Unique, t) < 0 ? (depth > 1 ? Fill(Child(p, f.Name, typeof(Animator), t), depth - 1) : Child(p, f.Name, typeof(Animator), t))
                    : !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
                if (value != null) f.SetValue(target, value);
            }
        return target;
    }

    // The scene's own objects, which references point to and the filling never makes anew.
    private static readonly Type[] Unique = { typeof(PlayerController), typeof(GrapplingHook), typeof(LevelManager) };

    private static Component Child(Component parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (Type type in types) if (go.GetComponent(type) == null) go.AddComponent(type);
        return go.GetComponent(types[types.Length - 1]);
    }

    private static T Add<T>(GameObject go) where T : Component => Fill(go.AddComponent<T>());

    private void Build(Scene scene, LoadSceneMode mode)
    {
        Scene active = SceneManager.GetActiveScene();
        SceneManager.SetActiveScene(scene);
        GameObject root = new GameObject(scene.name);
        root.SetActive(false);
        if (scene.name == "Loader Scene") Fill(root.AddComponent<LoadingInstance>()).gameObject.AddComponent<Animator>();
        else if (scene.name == "Pause Scene") Fill(root.AddComponent<PauseManager>(), 3);
        else BuildLevel(root);
        root.SetActive(true);
        SceneManager.SetActiveScene(active);
    }

    private void BuildLevel(GameObject root)
    {
        _player = (PlayerController)Child(root.transform, "Player", typeof(CapsuleCollider), typeof(AnimationToolkit), typeof(PlayerController));
        foreach (string sound in Sounds.Split(' ')) Child(_player, sound, typeof(FMODUnity.StudioEventEmitter));
        CharacterState[] states = { Child(_player, "Frozen", typeof(PlayerFrozenState)) as CharacterState, Child(_player, "Airborne", typeof(PlayerAirborneState)) as CharacterState,
            Child(_player, "Grounded", typeof(PlayerGroundedState)) as CharacterState, Child(_player, "WallRide", typeof(PlayerWallRideState)) as CharacterState };
        foreach (CharacterState state in states) Fill(state).enabled = false; // as their OnValidate leaves them: the controller runs them
        Set(_player, "_characterStatesRefs", states);
        _player.PlayerShakes = ScriptableObject.CreateInstance<ShakePack>();
        _player.StartingState = states[0];
        _player.CharacterData = Fill(ScriptableObject.CreateInstance<SO_PlayerData>());
        Transform head = Child(_player, "Head", typeof(Transform)).transform; // the hook rests there
        _player.Hook = (GrapplingHook)Child(head, "Hook", typeof(GrapplingHook));
        _player.Hook.HeadAnchor = head;
        _player.Hook.TargetPlayer = _player;
        GameObject bullet = new GameObject("Bullet"), chain = new GameObject("Chain"), particle = new GameObject("Particle");
        foreach (GameObject prefab in new[] { bullet, chain, particle }) prefab.SetActive(false); // the prefabs the hook instantiates
        Set(_player.Hook, "_bullet", bullet.AddComponent<Bullet>());
        _player.Hook.ChainPartPrefab = chain;
        _player.Hook.RotationPointParticle = particle.AddComponent<ParticleSystem>();
        Fill(_player.Hook, 2);
        _player.PlayerCam = (Camera)Child(_player, "Camera", typeof(FMODUnity.StudioListener), typeof(Camera));
        _player.EnergyGage = (EnergyGage)Child(Child(_player, "HUD", typeof(Canvas)), "Energy", typeof(UnityEngine.UI.Image), typeof(EnergyGage));
        PlayerSkin skin = _player.ActiveSkinRef = (PlayerSkin)Child(_player, "Skin", typeof(PlayerSkin));
        skin.GrapplingHookRef = _player.Hook;
        skin.EnergyGage = Fill(_player.EnergyGage);
        Set(Fill(Fill(_player).SpeedCounterRef), "TargetSpeedParticles", new[] { (ParticleSystem)Child(_player, "Speed", typeof(ParticleSystem)), (ParticleSystem)Child(_player, "Speed", typeof(ParticleSystem)) });
        Fill(_player.GroundCheck);
        _level = Add<LevelManager>(root);
        _level.Player = _player;
        _level.LevelCamera = (Camera)Child(_level, "Camera", typeof(FMODUnity.StudioListener), typeof(Camera));
        _level.LevelDataSO = GameManager.ActiveLevel;
        _level.DefaultLevelBehavior = new TextAsset("") { name = nameof(LevelBehavior_Default) };
        _level.SpawnPoint.position = new Vector3(0f, 2f, 0f);
        Child(_level, "world_music", typeof(FMODUnity.StudioEventEmitter));
        Fill((MusicVariableChanger)Child(_level, "Music", typeof(MusicVariableChanger))).MusicStepsArray = new[] { new MusicStep() };

        _door = (LevelEndDoor)Child(_level, "End", typeof(LevelEndDoor));
        _door._colliderRef = _door.gameObject.AddComponent<BoxCollider>();
        _checkPoint = Fill((CheckPoint)Child(_level, "CheckPoint", typeof(CheckPoint)));
        Child(_checkPoint, "Door", typeof(BoxCollider));
        _checkPoint.RespawnPoint.position = new Vector3(0f, 10f, 50f);
        _killZone = (KillZone)Child(_level, "Kill", typeof(BoxCollider), typeof(KillZone));
    }

    private void StartManagers(SO_Level level)
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Add<OptionManager>(managers);
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { level }));
        LevelpackHelper selector = ScriptableObject.CreateInstance<LevelpackHelper>();
        selector.ActiveLevelPack = pack;
        Set(managers.AddComponent<GameManager>(), "LevelPackSelector", selector);
        MainManager main = managers.AddComponent<MainManager>();
        main.LoaderScenePath = "Loader Scene";
        managers.AddComponent<BundleManager>();
        ConsoleV console = managers.AddComponent<ConsoleV>();
        console.Layout = managers.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        Fill(console).PrevisionDiv.gameObject.AddComponent<CanvasGroup>();
        Add<StoryManager>(managers);
        Add<AchievementManager>(managers);
        managers.SetActive(true);
        Assert.True(RunUntil(() => pack.IsLoaded && OptionManager.GameDataIsLoaded));
    }

    // The loader's and the level's animations, whose events the game waits for.
    private bool Animate(Func<bool> condition)
    {
        LoadingInstance loader = LoadingInstance.Instance;
        if (loader != null && loader.ActiveState == LoadingInstanceState.FadeIn) loader.__Internal__FadeInDone();
        if (loader != null && loader.ActiveState == LoadingInstanceState.FadeOut) { loader.__Internal__FadeOutStart(); loader.__Internal__FadeOutDone(); }
        Animator animator = _level?.LevelAnimator;
        if (animator != null && animator.GetBool("StartCamAnim")) { animator.ResetTrigger("StartCamAnim"); _level.gameObject.SendMessage("OnStartCameraAnimationDone"); }
        if (animator != null && animator.GetBool("CountDown")) { animator.ResetTrigger("CountDown"); _level.OnCountDownOver(); }
        return condition();
    }

    // The stage select's play button launches the level: the loading screen, the level and pause scenes, the intro and countdown.
    private SO_Level StartLevel()
    {
        SO_Level level = ScriptableObject.CreateInstance<SO_Level>();
        level.name = level.LevelUniqueID = "a";
        level.SceneLevel = new SceneField("Level_a");
        level.AssetBundleName = "levels/000/level_a";
        level.Stars = new[] { 60f, 45f, 1f };
        StartManagers(level);
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        return level;
    }

    private static void Press(string action, int times = 1)
    {
        Rewired.Player input = Rewired.ReInput.players.GetPlayer("Player");
        for (int i = 0; i < times; i++)
        {
            input.SetButton(action, true);
            RunFrames(1);
            input.SetButton(action, false);
            RunFrames(1);
        }
    }

    [Fact]
    public void LevelLaunched_RunsCountdownAndTimer_AndTheEndDoorRecordsTheBestTimeAndStars()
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
    }

    // Past a checkpoint, a kill zone's kill puts the player back there and the run's time goes on; the player's double
    // reset puts them back at the start and the time starts again.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Death_RespawnsAtTheCheckpointKeepingTheTime_ButTheDoubleResetRestartsTheRun(bool reset)
    {
        StartLevel();
        RunUntil(() => Animate(() => false), 60);
        _checkPoint.ActivateCheckPoint();
        _player.transform.position = new Vector3(0f, -50f, 0f);
        float before = _level.TimeSinceStart;
        if (reset) Press("Reset", 2);
        else _killZone.gameObject.SendMessage("OnTriggerStay", _player.GetComponent<Collider>());
        Vector3 expected = reset ? _level.SpawnPoint.position : _checkPoint.RespawnPoint.position;
        Assert.True(RunUntil(() => Animate(() => _player.transform.position == expected)));
        RunUntil(() => Animate(() => false), 60);
        Assert.Equal(expected, _player.transform.position);
        Assert.Equal(reset, _level.TimeSinceStart < before);
        Assert.Equal(reset, !_level.HasCheckPoint);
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

    // Nothing below the player: the airborne state's gravity speeds the fall, and the speed gauge fills with the speed.
    [Fact]
    public void AirbornePlayer_FallsUnderGravity_AndTheSpeedGaugeShowsItsSpeed()
    {
        StartLevel();
        RunUntil(() => Animate(() => false), 60);
        float speed = _player.RigidbodyRef.velocity.magnitude;
        Assert.InRange(-_player.RigidbodyRef.velocity.y, 9f, 11f);
        var gauge = (UnityEngine.UI.Image)typeof(SpeedCounter).GetField("TargetFillImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_player.SpeedCounterRef);
        float shown = Mathf.Lerp(0.1f, 0.9f, speed / 30f); // the gauge eases toward it
        Assert.InRange(gauge.fillAmount, shown - 0.05f, shown);
    }
}
