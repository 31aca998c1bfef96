using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The boss level: its first and second phases as the scene holds them (the boss, its states, and its three crystals or its arms and heart) run by the level's boss-fight behaviour.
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

    // The boss level's scene of the given phase, loaded beside the managers, whose pack holds the next phase's level.
    private GameObject StartPhase(int phase, out SO_Level next)
    {
        string scene = "BossPhase" + phase;
        next = ScriptableObject.CreateInstance<SO_Level>();
        next.name = next.LevelUniqueID = "phase" + (phase + 1);
        next.SceneLevel = new SceneField("BossPhase" + (phase + 1));
        SceneManager.RegisterBuildScene(scene);
        SceneManager.RegisterBuildScene(next.SceneLevel);
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { next }));
        StartManagers(pack);
        SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        Assert.True(RunUntil(() => SceneManager.GetSceneByName(scene).isLoaded && OptionManager.GameDataIsLoaded));
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        return BuildLevel(nameof(LevelBehavior_BossFight));
    }

    [Fact]
    public void PhaseOne_SpawnsACrystalPerHit_AndItsThirdCrystalEndsThePhase_LaunchingPhaseTwo()
    {
        GameObject scene = StartPhase(1, out SO_Level phase2);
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

    // An arm's part, as the arm's prefabs hold it: its level-design and art containers.
    private static BossArmPart ArmPart(Component parent)
    {
        BossArmPart part = Make<BossArmPart>("Arm Part", parent);
        part.AnimPositionCurve = part.AnimRotationCurve = part.AnimScaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        foreach (string container in new[] { "OpenLDContainer", "CloseLDContainer", "ArtContainer" }) Set(part, container, Make<Transform>(container, part));
        return part;
    }

    // An arm of the second phase at the given side of the boss: its parts, and its hand's blocks and crystal.
    private BossArm Arm(Component boss, float side)
    {
        BossArm arm = Make<BossArm>(side < 0 ? "Left Arm" : "Right Arm", boss);
        foreach (string part in new[] { "_backArm", "_foreArm", "_backArmPivot", "_foreArmPivot" }) Set(arm, part, Make<Transform>(part, arm));
        BossArmPart prefab = ArmPart(Prefabs);
        Set(Set(arm, "_backArmsPrefabs", new[] { prefab, prefab }), "_foreArmsPrefabs", new[] { prefab, prefab });
        SkinnedMeshRenderer mesh = arm.gameObject.AddComponent<SkinnedMeshRenderer>();
        mesh.sharedMaterial = new Material((Shader)null);
        Set(Set(arm, "_armRenderer", mesh), "_armParticles", new ParticleSystem[0]);
        Set(arm, "_explosionParticles", Make<ParticleSystem>("Explosion", arm));
        // The hand's blocks burst away from the shoulder, below them.
        CubesExplosion hand = Make<CubesExplosion>("Hand", arm);
        Set(Set(hand, "_blocksContainer", Make<Transform>("Blocks", hand)), "_additionalExplosionsPoint", new[] { arm.transform });
        var blocks = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            MeshRenderer cube = Make<MeshRenderer>("Block" + i, hand.BlocksContainer);
            cube.sharedMaterial = mesh.sharedMaterial;
            CubeMaterial block = cube.gameObject.AddComponent<CubeMaterial>();
            block.CubeDisplayState.HasCustomMat = true;
            block.gameObject.AddComponent<BoxCollider>();
            (blocks[i] = block.transform).localPosition = new Vector3(0, 0, i);
        }
        // The blocks' places, as the editor captured them in the scene.
        var places = new CubesExplosion.CubePositionList();
        places.CaptureObjectPosition(blocks);
        Set(hand, "BlocksInfo", places);
        // Placed once their children are made, which keep their place in the world.
        hand.transform.localPosition = new Vector3(0, -2, 0);
        arm.transform.localPosition = new Vector3(side, 0, 0);
        BossCrystal crystal = Make<BossCrystal>("Hand Crystal", hand);
        Set(crystal, "_animator", crystal.gameObject.AddComponent<Animator>());
        return Set(Set(arm, "_handWeakPoint", crystal), "_handExploder", hand);
    }

    // The second phase's boss, 60 m ahead of the player, with its states, its arms, its heart (shown when an arm is open) and four sub-phases,
    // each a heavy punch of the left arm, then of the right, in turn.
    private NumeroBossControllerPhase2 Phase2(Transform scene, out BossArm[] arms, out BossWeakPoint heart)
    {
        GameObject go = new GameObject("Boss Phase 2");
        go.SetActive(false);
        go.transform.SetParent(scene);
        go.AddComponent<Rigidbody>().isKinematic = true;
        NumeroBossControllerPhase2 boss = go.AddComponent<NumeroBossControllerPhase2>();
        boss.AnimatorBoss = go.AddComponent<Animator>();
        boss.CharacterData = ScriptableObject.CreateInstance<SO_NumeroBossData>();
        Set(boss, "_LD", new GameObject("LD"));
        Set(boss, "_hurtCinematicAnimator", Make<Animator>("Hurt Cinematic", boss));
        Set(boss, "_impactFX", Make<Animator>("Impact FX", Prefabs));
        Set(boss, "_playerRespawnPoint", Make<Transform>("Respawn", scene));
        Set(boss, "_impactZone", Make<Transform>("Impact Zone", scene));
        arms = new[] { Arm(boss, -10), Arm(boss, 10) };
        Set(Set(boss, "_leftArm", arms[0]), "_rightArm", arms[1]);
        heart = Make<BossWeakPoint>("Heart", Make<Transform>("Heart Root", boss));
        heart.gameObject.AddComponent<BoxCollider>();
        heart.transform.parent.gameObject.SetActive(false);
        Set(boss, "_heartWeakPoint", heart);
        var subPhases = new SO_NumeroBossSubPhaseActions[4];
        for (int i = 0; i < 4; i++)
        {
            SO_NumeroBossSubPhaseHeavyPunch punch = ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseHeavyPunch>();
            punch.leftPunch = i % 2 == 0;
            subPhases[i] = ScriptableObject.CreateInstance<SO_NumeroBossSubPhaseActions>();
            subPhases[i].Actions = new SO_NumeroBossSubPhaseAction[] { punch };
        }
        Set(boss, "_subPhases", subPhases);
        CharacterState[] states = { State<NumeroBossSpawningState>(boss), State<NumeroBossIdleState>(boss), State<NumeroBossHurtState>(boss), State<NumeroBossPreparePunchState>(boss),
            State<NumeroBossPunchingState>(boss), State<NumeroBossHeavyPunchingState>(boss), State<NumeroBossSpawnDronsState>(boss) };
        Set(boss, "_characterStatesRefs", states);
        boss.StartingState = states[0];
        go.transform.position = new Vector3(0, 0, 60);
        go.SetActive(true);
        return boss;
    }

    // The player's shot at the target: the game's bullet, from the player's aim.
    private void Shoot(Bullet prefab, Transform target)
    {
        Player.AimTransform.LookAt(target);
        Object.Instantiate(prefab, Player.AimTransform.position, Player.AimTransform.rotation).Shoot(Player);
    }

    // The second phase as the player plays it: each heavy punch weakens its arm's hand, the left, then the right, in turn; the player's bullet on a block
    // of that hand opens the arm and the boss falls, showing its heart; the bullet on the heart hurts it (its hurt cinematic), and the fourth hurt launches phase 3's level.
    [Fact]
    public void PhaseTwo_EachWeakenedHandShotOpensItsArm_AndTheFourthShotInTheHeartLaunchesPhaseThree()
    {
        GameObject scene = StartPhase(2, out SO_Level phase3);
        NumeroBossControllerPhase2 boss = Phase2(scene.transform, out BossArm[] arms, out BossWeakPoint heart);
        Bullet bullet = Make<Bullet>("Bullet", Prefabs);
        bullet.gameObject.AddComponent<TrailRenderer>();
        Set(Set(bullet, "BulletCollisionMask", (LayerMask)1), "BulletDestructionMask", (LayerMask)1);
        scene.SetActive(true);
        Assert.True(RunUntil(() => LevelManager.IsReady));
        LevelInstance.gameObject.SendMessage("OnStartCameraAnimationDone");
        Animator hurt = boss.transform.Find("Hurt Cinematic").GetComponent<Animator>();

        for (int i = 0; i < 4; i++)
        {
            Transform block = arms[i % 2].GetComponentInChildren<CubesExplosion>().Blocks[1];
            Assert.True(RunUntil(() => block.GetComponents<BossWeakPoint>().Length == 1 && !block.GetComponent<BossWeakPoint>().GetBulletActivatedState()));
            Shoot(bullet, block);
            Assert.True(RunUntil(() => boss.IsWeak, 60));
            Assert.True(RunUntil(() => boss.transform.position.y == -boss.NumeroBossData.HandHeight, 90));
            Shoot(bullet, heart.transform);
            Assert.True(RunUntil(() => hurt.gameObject.activeSelf, 90));
            boss.EndHurtCinematic();
        }
        Assert.True(RunUntil(() => GameManager.ActiveLevel == phase3, 300));
        Assert.False(SceneManager.GetSceneByName("BossPhase2").isLoaded);
    }

    // The boss arm's part, as the arm opens it when its hand is shot, lets its art cubes go one after another over one second.
    [Fact]
    public void ArmPartOpening_ReleasesItsArtCubesOverOneSecond()
    {
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        GameObject scene = BuildLevel(nameof(LevelBehavior_Default));
        scene.SetActive(true);
        BossArmPart arm = ArmPart(null);
        Transform art = arm.transform.Find("ArtContainer");
        for (int i = 0; i < 24; i++)
        {
            CubeMaterial cube = Make<MeshRenderer>("Cube" + i, art).gameObject.AddComponent<CubeMaterial>();
            cube.CubeDisplayState.HasCustomMat = true;
            cube.transform.localPosition = new Vector3(0, 0, i);
        }
        RunFrames(1);
        Rigidbody[] cubes = art.GetComponentsInChildren<Rigidbody>();

        arm.OpenArm();
        var released = new System.Collections.Generic.List<int>();
        for (int frame = 0; frame <= 60; frame++, RunFrames(1)) released.Add(System.Array.FindAll(cubes, c => !c.isKinematic).Length);
        Assert.Equal(1, released[0]);
        Assert.InRange(released[30], 11, 13);
        Assert.Equal(24, released[60]);
    }

    // The last phase loses health to each of the player's hits as its damage curve gives; the hit that spends its health ends the phase.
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
        for (int i = 0; i < 3; i++)
        {
            boss.BulletActivation(null);
            RunFrames(120);
            Assert.Equal(70 - 30 * i, bar.Amount, 3);
        }
        Assert.True(boss.AnimatorBoss.GetBool("Hit"));
        Assert.IsType<NumeroBossActionState>(boss.ActiveState);
        Assert.Equal(0, ended);
        boss.BulletActivation(null);
        Assert.IsType<NumeroBossIdleState>(boss.ActiveState);
        Assert.True(RunUntil(() => ended == 1, 30));
        RunFrames(120);
        Assert.Equal(0, bar.Amount, 3);
    }
}
