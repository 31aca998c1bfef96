/*
 * Runs a level through the game's own scene loading. The constructor registers the scene names and
 * subscribes Build to SceneManager.sceneLoaded, so each time the loader, pause or a Level_ scene
 * loads, Build fills an inactive root with the components that scene needs and then activates it.
 * Fill supplies the serialized references a component still lacks, and Child and Add are the
 * building blocks that Fill and BuildLevel share. BuildLevel keeps the player, level manager,
 * door, checkpoint and kill zone in protected fields for derived tests. Pack, StartManagers, Press
 * and Animate set up the managers, push input and step past animation events, and Dispose
 * unsubscribes Build and resets the static state.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Levels launched from their SO_Level: loader, managers, pause and level scenes built as the scene files hold them, when the game loads them.
public abstract class LevelSceneTest : GameTest
{
    /// <summary>
    /// These fields stay null until the first Level_ scene is built, and each later level scene
    /// replaces them with its own objects.
    /// </summary>
    protected LevelManager _level;
    protected PlayerController _player;
    protected LevelEndDoor _door;
    protected CheckPoint _checkPoint;
    protected KillZone _killZone;
    /// <summary>
    /// BuildLevel splits this on single spaces and makes each name a child of the player carrying a
    /// StudioEventEmitter, one object per name.
    /// </summary>
    private const string Sounds = "character_air_dash character_death character_footsteps character_gravityzone_in character_gravityzone_out character_ground_boost character_hand_dash character_hand_drop character_hand_jump character_jump character_landing_impact character_respawn character_timewarp character_timewarp_snapshot character_vault_in character_vault_out character_wind_speed character_enter_0 hook_hit hook_hit_invalid hook_pull hook_retract hook_retract_finish hook_retract_start hook_shoot hook_shoot_bullet hook_travel";

    /// <summary>
    /// Runs before each test. It first clears the static game state another test may have left,
    /// then subscribes Build so that it runs for every scene loaded from then on.
    /// </summary>
    protected LevelSceneTest()
    {
        MainManager.USING_ASSETBUNDLES = false; // the level bundles are Unity asset files: the editor's way, without bundles
        OptionManager.GameDataLoaded = null;
        GameManager.ActiveLevel = null;
        // Only these names are registered for loading by name, and of them only Level_a and
        // Level_b match the Level_ prefix that Build treats as a level.
        foreach (string scene in new[] { "Loader Scene", "Pause Scene", "MainMenuScene", "Level_a", "Level_b" }) SceneManager.RegisterBuildScene(scene);
        SceneManager.sceneLoaded += Build;
    }

    /// <summary>
    /// Build is unsubscribed before base.Dispose runs, so nothing the base teardown does can
    /// trigger it. The bundle flag, active level, loading flags and pause state are then reset for
    /// the next test.
    /// </summary>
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
    protected static T Fill<T>(T target, int depth = 1) where T : UnityEngine.Object
    {
        // Walks the runtime type and its base types, taking only the fields declared at each
        // level, and stops at the first type from Unity's own assembly, so fields declared by
        // MonoBehaviour and the engine are never touched.
        for (Type type = target.GetType(); type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type t = f.FieldType;
                // A field is filled only when the inspector would serialize and show it (public or
                // [SerializeField], and not [NonSerialized], [HideInInspector] or [ReadOnly]) and
                // it is still null, so values the caller set earlier survive. Value-type fields
                // box to a non-null object and are therefore always skipped.
                if (f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector)) || f.IsDefined(typeof(ReadOnlyAttribute)) || f.GetValue(target) != null) continue;
                // The first match wins. Arrays become empty arrays. A GameObject field gets a new
                // child named after the field. A concrete Component type not in Unique gets a
                // child holding an Animator plus that type, filled in turn while depth is above 1.
                // A [Serializable] class with a parameterless constructor is constructed, and
                // anything else stays null. Example: Fill(x, 3) fills x, the children it creates
                // and their children, and leaves the next level unfilled. Child adds the Animator
                // first, so an Animator field gets that same component.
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

    /// <summary>
    /// Creates a child under the parent's transform, keeping its local position (worldPositionStays
    /// is false). It adds each listed type unless a matching component already exists and returns
    /// the component of the last type. The object starts with a RectTransform, so asking for
    /// Transform adds nothing. types must not be empty.
    /// </summary>
    protected static Component Child(Component parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (Type type in types) if (go.GetComponent(type) == null) go.AddComponent(type);
        return go.GetComponent(types[types.Length - 1]);
    }

    /// <summary>
    /// Adds T to the object and fills its references one level deep.
    /// </summary>
    protected static T Add<T>(GameObject go) where T : Component => Fill(go.AddComponent<T>());

    /// <summary>
    /// Makes the loaded scene active so that new GameObjects land in it. Everything is built under
    /// an inactive root, so the added components only wake when SetActive(true) runs, after every
    /// reference is set. The scene that was active before is then restored.
    /// </summary>
    private void Build(Scene scene, LoadSceneMode mode)
    {
        Scene active = SceneManager.GetActiveScene();
        SceneManager.SetActiveScene(scene);
        GameObject root = new GameObject(scene.name);
        root.SetActive(false);
        // The loader gets a filled LoadingInstance plus an Animator, and the pause manager is
        // filled three levels deep. Other scenes, such as MainMenuScene, get only an empty root.
        if (scene.name == "Loader Scene") Fill(root.AddComponent<LoadingInstance>()).gameObject.AddComponent<Animator>();
        else if (scene.name == "Pause Scene") Fill(root.AddComponent<PauseManager>(), 3);
        else if (scene.name.StartsWith("Level_")) BuildLevel(root);
        root.SetActive(true);
        SceneManager.SetActiveScene(active);
    }

    /// <summary>
    /// Builds the player hierarchy first, then the level manager that points at the player, then
    /// the door, checkpoint and kill zone, all under the level root.
    /// </summary>
    private void BuildLevel(GameObject root)
    {
        _player = (PlayerController)Child(root.transform, "Player", typeof(CapsuleCollider), typeof(AnimationToolkit), typeof(PlayerController));
        foreach (string sound in Sounds.Split(' ')) Child(_player, sound, typeof(FMODUnity.StudioEventEmitter));
        // Order matters: states[0] becomes the starting state, and the casts below read states[1],
        // [2] and [3] as airborne, grounded and wall ride.
        CharacterState[] states = { Child(_player, "Frozen", typeof(PlayerFrozenState)) as CharacterState, Child(_player, "Airborne", typeof(PlayerAirborneState)) as CharacterState,
            Child(_player, "Grounded", typeof(PlayerGroundedState)) as CharacterState, Child(_player, "WallRide", typeof(PlayerWallRideState)) as CharacterState };
        foreach (CharacterState state in states) Fill(state).enabled = false; // as their OnValidate leaves them: the controller runs them
        // The controller's private state list is set by field name through Set.
        Set(_player, "_characterStatesRefs", states);
        _player.PlayerShakes = ScriptableObject.CreateInstance<ShakePack>();
        _player.StartingState = states[0];
        _player.CharacterData = Fill(ScriptableObject.CreateInstance<SO_PlayerData>());
        // The states' and the player data's values, as the scene and asset hold them (the fields' own initialisers; speed curves from a walk to a run).
        PlayerGroundedState grounded = (PlayerGroundedState)states[2];
        (grounded.JumpSpeed, grounded.GroundedSpeed, grounded.GroundBrakeMultiplier, grounded.CoyoteTime) = (8f, 10f, 2f, 0.4f);
        (grounded.GroundSpeedCurve, grounded.ReverseGroundSpeedCurve) = (AnimationCurve.Linear(0f, 5f, 1f, 15f), AnimationCurve.Linear(5f, 0f, 15f, 1f));
        PlayerAirborneState airborne = (PlayerAirborneState)states[1];
        (airborne.AirSpeed, airborne.MaxAirDashYSpeed, airborne.MaxHookJumpYSpeed, airborne.AirBrakeMultiplier) = (8f, 10f, 22f, 3f);
        (airborne.AirDashVector, airborne.HookJumpVector, airborne.AirJumpImpactCurve) = (new Vector2(3f, 10f), new Vector2(2f, 6f), AnimationCurve.Linear(0f, 1f, 30f, 0f));
        (airborne.GravityIncreaseRangeUp, airborne.GravityIncreaseRangeDown, airborne.MaxGravityIncrease) = (0.3f, 1f, 1f);
        PlayerWallRideState wallRide = (PlayerWallRideState)states[3];
        (wallRide.WallRideLockoutDelay, wallRide.WallAttractIntensity, wallRide.WallRideDrag) = (0.25f, 0.1f, 0.05f);
        ((SO_PlayerData)_player.CharacterData).PullSpeedCurve = AnimationCurve.Linear(0f, 10f, 1f, 30f);
        ((SO_PlayerData)_player.CharacterData).GravityRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
        Transform head = Child(_player, "Head", typeof(Transform)).transform; // the hook rests there
        // GrapplingHook is in Unique, so Fill never creates a hook. It has to be placed under the
        // head here by hand.
        _player.Hook = (GrapplingHook)Child(head, "Hook", typeof(GrapplingHook));
        _player.Hook.HeadAnchor = head;
        _player.Hook.TargetPlayer = _player;
        GameObject bullet = new GameObject("Bullet"), chain = new GameObject("Chain"), particle = new GameObject("Particle");
        foreach (GameObject prefab in new[] { bullet, chain, particle }) prefab.SetActive(false); // the prefabs the hook instantiates
        Set(_player.Hook, "_bullet", bullet.AddComponent<Bullet>());
        _player.Hook.ChainPartPrefab = chain;
        _player.Hook.RotationPointParticle = particle.AddComponent<ParticleSystem>();
        // Fill runs after the explicit assignments, so it only supplies what is still null, two
        // levels deep.
        Fill(_player.Hook, 2);
        _player.PlayerCam = (Camera)Child(_player, "Camera", typeof(FMODUnity.StudioListener), typeof(Camera));
        _player.EnergyGage = (EnergyGage)Child(Child(_player, "HUD", typeof(Canvas)), "Energy", typeof(UnityEngine.UI.Image), typeof(EnergyGage));
        PlayerSkin skin = _player.ActiveSkinRef = (PlayerSkin)Child(_player, "Skin", typeof(PlayerSkin));
        skin.GrapplingHookRef = _player.Hook;
        skin.EnergyGage = Fill(_player.EnergyGage);
        // The player is filled only here, after the hook, cameras, gage and skin are assigned, so
        // those are kept and not replaced by generated children. The speed counter Fill creates
        // then gets two particle systems, both on children named Speed.
        Set(Fill(Fill(_player).SpeedCounterRef), "TargetSpeedParticles", new[] { (ParticleSystem)Child(_player, "Speed", typeof(ParticleSystem)), (ParticleSystem)Child(_player, "Speed", typeof(ParticleSystem)) });
        Fill(_player.GroundCheck);
        // Add fills the new LevelManager, but its PlayerController field stays null because that
        // type is in Unique, so Player is assigned on the next line.
        _level = Add<LevelManager>(root);
        _level.Player = _player;
        _level.LevelCamera = (Camera)Child(_level, "Camera", typeof(FMODUnity.StudioListener), typeof(Camera));
        // The level data is whatever GameManager.ActiveLevel holds at the moment the scene loads.
        _level.LevelDataSO = GameManager.ActiveLevel;
        _level.DefaultLevelBehavior = new TextAsset("") { name = nameof(LevelBehavior_Default) };
        // This position is set on the SpawnPoint transform the level manager holds after Add.
        _level.SpawnPoint.position = new Vector3(0f, 2f, 0f);
        Child(_level, "world_music", typeof(FMODUnity.StudioEventEmitter));
        // The music changer gets a single default step.
        Fill((MusicVariableChanger)Child(_level, "Music", typeof(MusicVariableChanger))).MusicStepsArray = new[] { new MusicStep() };

        _door = (LevelEndDoor)Child(_level, "End", typeof(LevelEndDoor));
        // The door, checkpoint and kill zone colliders are all triggers, which is what lets
        // OnTriggerEnter fire when the player reaches them.
        _door._colliderRef = _door.gameObject.AddComponent<BoxCollider>();
        _door._colliderRef.isTrigger = true;
        _checkPoint = Fill((CheckPoint)Child(_level, "CheckPoint", typeof(CheckPoint)));
        ((Collider)Child(_checkPoint, "Door", typeof(BoxCollider))).isTrigger = true;
        // The checkpoint respawns the player at (0, 10, 50).
        _checkPoint.RespawnPoint.position = new Vector3(0f, 10f, 50f);
        _killZone = (KillZone)Child(_level, "Kill", typeof(BoxCollider), typeof(KillZone));
        _killZone.GetComponent<Collider>().isTrigger = true;
    }

    // The player's button pressed and released, a frame each, the given number of times.
    protected static void Press(string action, int times = 1)
    {
        // Each press spans two frames, button down and then up, so Press(action, 3) runs six
        // frames.
        Rewired.Player input = Rewired.ReInput.players.GetPlayer("Player");
        for (int i = 0; i < times; i++)
        {
            input.SetButton(action, true);
            RunFrames(1);
            input.SetButton(action, false);
            RunFrames(1);
        }
    }

    // The levels' pack, which the managers load, and the levels' bundle names, as their assets hold them.
    protected static Levelpack Pack(params SO_Level[] levels)
    {
        // Each level's bundle name is built from its ID, so ID "a" gives "levels/000/level_a". All
        // the levels go into a single world numbered 0.
        foreach (SO_Level level in levels) level.AssetBundleName = "levels/000/level_" + level.LevelUniqueID;
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, levels));
        return pack;
    }

    // The managers scene, with the given managers beside the usual ones.
    protected void StartManagers(Levelpack pack, params Type[] more)
    {
        // The managers are added while the object is inactive, so all of them are present before
        // any wakes, and MainManager is pointed at the registered loader scene. Extra types are
        // added last. The call then waits until both the pack and the option data report loaded,
        // and fails the test otherwise.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Add<OptionManager>(managers);
        AddGameManager(managers, pack);
        MainManager main = managers.AddComponent<MainManager>();
        main.LoaderScenePath = "Loader Scene";
        managers.AddComponent<BundleManager>();
        ConsoleV console = managers.AddComponent<ConsoleV>();
        console.Layout = managers.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        Fill(console).PrevisionDiv.gameObject.AddComponent<CanvasGroup>();
        Add<StoryManager>(managers);
        Add<AchievementManager>(managers);
        foreach (Type type in more) managers.AddComponent(type);
        managers.SetActive(true);
        Assert.True(RunUntil(() => pack.IsLoaded && OptionManager.GameDataIsLoaded));
    }

    // The loader's and the level's animations, whose events the game waits for.
    protected bool Animate(Func<bool> condition)
    {
        // Meant as the per-frame RunUntil predicate, standing in for animation events. It
        // completes a fade-in or fade-out the loader is currently in and answers the level's
        // camera-start and countdown triggers once they are set, then returns the caller's
        // condition. Each trigger is reset as it is handled, so its event is sent once.
        LoadingInstance loader = LoadingInstance.Instance;
        if (loader != null && loader.ActiveState == LoadingInstanceState.FadeIn) loader.__Internal__FadeInDone();
        if (loader != null && loader.ActiveState == LoadingInstanceState.FadeOut) { loader.__Internal__FadeOutStart(); loader.__Internal__FadeOutDone(); }
        Animator animator = _level?.LevelAnimator;
        if (animator != null && animator.GetBool("StartCamAnim")) { animator.ResetTrigger("StartCamAnim"); _level.gameObject.SendMessage("OnStartCameraAnimationDone"); }
        if (animator != null && animator.GetBool("CountDown")) { animator.ResetTrigger("CountDown"); _level.OnCountDownOver(); }
        return condition();
    }
}
