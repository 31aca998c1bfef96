using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The boss level: its first phase as the scene holds it (the boss, its states and its three crystals) run by the level's boss-fight behaviour.
public class BossTests : SceneTest
{
    private static T State<T>(Component boss) where T : CharacterState
    {
        T state = boss.gameObject.AddComponent<T>();
        state.enabled = false;
        return state;
    }

    private static BossCrystalContainer Crystal(Component parent, int index)
    {
        BossCrystalContainer container = Make<BossCrystalContainer>("Crystal" + index, parent);
        Set(container, "_shield", Make<ForceField>("Shield", container));
        Set(container, "_crystalAnimator", Make<Animator>("Crystal Animator", container));
        container.Crystal = Make<BossCrystal>("Heart", container);
        Set(container.Crystal, "_animator", container.Crystal.gameObject.AddComponent<Animator>());
        Set(container, "_shieldCurve", AnimationCurve.Linear(0, 0, 0.5f, 1));
        Set(container, "_crystalCurve", AnimationCurve.Linear(0, 0, 0.5f, 1));
        return container;
    }

    private static NumeroBossControllerPhase1 Phase1(Transform scene, out BossCrystalContainer[] crystals)
    {
        GameObject go = new GameObject("Boss Phase 1");
        go.SetActive(false);
        go.transform.SetParent(scene);
        NumeroBossControllerPhase1 boss = go.AddComponent<NumeroBossControllerPhase1>();
        boss.AnimatorBoss = go.AddComponent<Animator>();
        boss.CharacterData = ScriptableObject.CreateInstance<SO_NumeroBossData>();
        Set(boss, "_LD", new GameObject("LD"));
        Set(boss, "_hurtCinematicAnimator", Make<Animator>("Hurt Cinematic", boss));
        crystals = new[] { Crystal(boss, 1), Crystal(boss, 2), Crystal(boss, 3) };
        CharacterState[] states = { State<NumeroBossSpawningState>(boss), State<NumeroBossIdleState>(boss), Set(State<NumeroBossHurtState>(boss), "_hurtParam", "Hit"),
            State<NumeroBossInvoking1State>(boss), State<NumeroBossInvoking2State>(boss), State<NumeroBossInvoking3State>(boss) };
        for (int i = 0; i < 3; i++) Set(Set(states[3 + i], "_crystalContainer", crystals[i]), "MovementSplines", new FluffyUnderware.Curvy.CurvySpline[0]);
        Set(boss, "_characterStatesRefs", states);
        boss.StartingState = states[0];
        go.SetActive(true);
        return boss;
    }

    [Fact]
    public void PhaseOne_SpawnsACrystalPerHit_AndItsThirdCrystalEndsThePhase_LaunchingPhaseTwo()
    {
        SceneManager.RegisterBuildScene("BossPhase1");
        SceneManager.RegisterBuildScene("BossPhase2");
        SO_Level phase2 = ScriptableObject.CreateInstance<SO_Level>();
        phase2.name = phase2.LevelUniqueID = "phase2";
        phase2.SceneLevel = new SceneField("BossPhase2");
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { phase2 }));
        StartManagers(pack);
        SceneManager.LoadSceneAsync("BossPhase1", LoadSceneMode.Additive);
        Assert.True(RunUntil(() => SceneManager.GetSceneByName("BossPhase1").isLoaded && OptionManager.GameDataIsLoaded));
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("BossPhase1"));

        GameObject scene = BuildLevel(nameof(LevelBehavior_BossFight));
        NumeroBossControllerPhase1 boss = Phase1(scene.transform, out BossCrystalContainer[] crystals);
        // The player's parts the fight uses: its left hand and the helper that sends ghosts along the way to the crystal.
        Player.HandRoot = Make<Transform>("Hand", Player);
        GhostHelperSpawner helper = Make<GhostHelperSpawner>("Ghost Helper", Player);
        helper.GhostPrefab = Make<SplineFollower>("Ghost", Prefabs);
        helper.GhostPrefab.gameObject.AddComponent<Rigidbody>();
        Set(Player, "_bossHelperSpawner", helper);
        scene.SetActive(true);
        Assert.True(RunUntil(() => LevelManager.IsReady));
        LevelInstance.gameObject.SendMessage("OnStartCameraAnimationDone");

        for (int i = 0; i < 3; i++)
        {
            // The crystal rises; its animation's end event ends the cinematic.
            Assert.True(RunUntil(() => crystals[i].Crystal.gameObject.activeInHierarchy && crystals[i].Crystal.transform.localScale == Vector3.one));
            crystals[i].EndCinematic();
            RunFrames(90);
            Assert.True(boss.HasSpawnFirstCrystal);
            Assert.IsAssignableFrom<NumeroBossInvokingState>(boss.ActiveState);
            // The player's bullet destroys it: the boss is hurt (the hurt cinematic's events), then invokes the next one.
            crystals[i].Crystal.BulletActivation(null);
            if (i == 2) break;
            RunFrames(60);
            Animator hurt = boss.transform.Find("Hurt Cinematic").GetComponent<Animator>();
            Assert.True(hurt.gameObject.activeSelf && hurt.GetBool("Hurt" + (i + 1)));
            Assert.NotNull(Object.FindObjectOfType<SplineFollower>());
            boss.GetHurt();
            Assert.IsType<NumeroBossHurtState>(boss.ActiveState);
            boss.EndHurtCinematic();
            Assert.Equal(i == 0 ? typeof(NumeroBossInvoking2State) : typeof(NumeroBossInvoking3State), boss.ActiveState.GetType());
        }
        Assert.True(RunUntil(() => GameManager.ActiveLevel == phase2, 300));
        Assert.False(SceneManager.GetSceneByName("BossPhase1").isLoaded);
    }

    // The second phase plays its sub-phase's actions in turn, over and over, until it is hurt past its sub-phases.
    [Fact]
    public void PhaseTwo_CyclesThroughItsSubPhaseActions_ThenIdlesPastItsLastSubPhase()
    {
        GameObject go = new GameObject("Boss Phase 2");
        go.SetActive(false);
        NumeroBossControllerPhase2 boss = go.AddComponent<NumeroBossControllerPhase2>();
        boss.CharacterData = ScriptableObject.CreateInstance<SO_NumeroBossData>();
        foreach (CharacterState state in new CharacterState[] { go.AddComponent<NumeroBossIdleState>(), go.AddComponent<NumeroBossPreparePunchState>(),
            go.AddComponent<NumeroBossPunchingState>(), go.AddComponent<NumeroBossHeavyPunchingState>(), go.AddComponent<NumeroBossSpawnDronsState>() }) state.Init(boss);
        SO_NumeroBossSubPhaseActions subPhase = ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseActions>();
        subPhase.Actions = new SO_NumeroBossSubPhaseAction[] { ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseLowPunch>(),
            ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseSpawnDrons>(), ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseHeavyPunch>() };
        Set(boss, "_subPhases", new[] { subPhase });
        Set(boss, "_health", 4);

        for (int i = 0; i < 7; i++)
        {
            NumeroBossState next = boss.GetNextPattern();
            Assert.Same(subPhase.Actions[i % 3], boss.SubPhaseAction);
            Assert.IsType(i % 3 == 1 ? typeof(NumeroBossSpawnDronsState) : typeof(NumeroBossPreparePunchState), next);
        }
        Set(boss, "_health", 3);
        Assert.IsType<NumeroBossIdleState>(boss.GetNextPattern());
    }

    // The boss arm's part, as the arm opens it when its hand is shot, lets its art cubes go one after another over one second.
    [Fact]
    public void ArmPartOpening_ReleasesItsArtCubesOverOneSecond()
    {
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        GameObject scene = BuildLevel(nameof(LevelBehavior_Default));
        scene.SetActive(true);
        GameObject go = new GameObject("Arm Part");
        go.SetActive(false);
        BossArmPart arm = go.AddComponent<BossArmPart>();
        arm.AnimPositionCurve = arm.AnimRotationCurve = arm.AnimScaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        foreach (string container in new[] { "OpenLDContainer", "CloseLDContainer", "ArtContainer" }) Set(arm, container, Make<Transform>(container, arm));
        Transform art = go.transform.Find("ArtContainer");
        for (int i = 0; i < 24; i++)
        {
            CubeMaterial cube = Make<MeshRenderer>("Cube" + i, art).gameObject.AddComponent<CubeMaterial>();
            cube.CubeDisplayState.HasCustomMat = true;
            cube.transform.localPosition = new Vector3(0, 0, i);
        }
        go.SetActive(true);
        RunFrames(1);
        Rigidbody[] cubes = art.GetComponentsInChildren<Rigidbody>();

        arm.OpenArm();
        var released = new System.Collections.Generic.List<int>();
        for (int frame = 0; frame <= 60; frame++, RunFrames(1)) released.Add(System.Array.FindAll(cubes, c => !c.isKinematic).Length);
        Assert.Equal(1, released[0]);
        Assert.InRange(released[30], 11, 13);
        Assert.Equal(24, released[60]);
    }

    // The last phase loses health to each of the player's hits as its damage curve gives; the hit after its health is spent ends the phase.
    [Fact]
    public void PhaseThree_LosesHealthToTheHits_AndTheFinalHitEndsThePhase()
    {
        GameObject go = new GameObject("Boss Phase 3");
        go.SetActive(false);
        NumeroBossControllerPhase3 boss = go.AddComponent<NumeroBossControllerPhase3>();
        boss.AnimatorBoss = go.AddComponent<Animator>();
        boss.CharacterData = ScriptableObject.CreateInstance<SO_NumeroBossData>();
        Make<FMODUnity.StudioEventEmitter>("sfx_boss_take_damage_light", boss);
        Set(boss, "_eye", Make<Transform>("Eye", boss));
        FillBar bar = Make<FillBar>("Health", boss);
        Set(bar, "_fillBars", new System.Collections.Generic.List<UnityEngine.UI.Image> { Make<UnityEngine.UI.Image>("Fill", bar) });
        Set(boss, "_healthBar", bar);
        Set(boss, "DamagePerDPSCurve", AnimationCurve.Constant(0, 10, 30));
        NumeroBossActionState actions = go.AddComponent<NumeroBossActionState>();
        Set(actions, "_actions", new NumeroBossAction[0]);
        Set(boss, "_characterStatesRefs", new CharacterState[] { boss.StartingState = go.AddComponent<NumeroBossSpawningState>(), go.AddComponent<NumeroBossIdleState>(), actions });
        int ended = 0;
        boss.OnEndPhase += () => ended++;
        go.SetActive(true);

        Assert.True(RunUntil(() => boss.ActiveState == actions));
        for (int i = 0; i < 4; i++)
        {
            boss.BulletActivation(null);
            RunFrames(120);
            Assert.Equal(i < 3 ? 70 - 30 * i : 0, bar.Amount, 3);
        }
        Assert.True(boss.AnimatorBoss.GetBool("Hit"));
        Assert.IsType<NumeroBossActionState>(boss.ActiveState);
        Assert.Equal(0, ended);
        boss.BulletActivation(null);
        Assert.IsType<NumeroBossIdleState>(boss.ActiveState);
        Assert.True(RunUntil(() => ended == 1, 30));
    }
}
