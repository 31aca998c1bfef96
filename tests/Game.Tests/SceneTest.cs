/*
 * Builds the managers scene and a level scene as live objects for the tests that derive from it.
 * StartManagers comes first, then BuildLevel or StartHub; BuildLevel fills LevelInstance, Player
 * and Dron, which the tests then drive. Each scene is put together on inactive objects and
 * activated only once its references are set, so its components start with their fields in place.
 * The dialog and sequence helpers build scripted sequences and wire each dialog's end event to the
 * sequence's next phase.
 */
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

// The managers scene and a level scene (level manager, player, drone) as their scene files hold them, for the story, tutorial and hub tests.
public abstract class SceneTest : GameTest
{
    /// <summary>
    /// An inactive root: objects made under it never start there, so they stay as templates, like
    /// the hub's intro and stage-select panel.
    /// </summary>
    protected readonly Transform Prefabs;
    /// <summary>
    /// Set by BuildLevel, and null until it runs.
    /// </summary>
    protected LevelManager LevelInstance;
    protected PlayerController Player;
    protected DronBehavior Dron;
    /// <summary>
    /// One speaker shared by every line that Line makes and by the drone.
    /// </summary>
    protected readonly DialogSpeaker Speaker = ScriptableObject.CreateInstance<DialogSpeaker>();

    protected SceneTest()
    {
        Prefabs = new GameObject("Prefabs").transform;
        Prefabs.gameObject.SetActive(false);
        Speaker.TypingSoundEvents = new DialogSpeaker.TypingData[0];
    }

    /// <summary>
    /// Each object gets a RectTransform, so asking for a component it already has, such as
    /// Transform, returns that one rather than adding another. A null parent leaves the object at
    /// the scene root.
    /// </summary>
    protected static T Make<T>(string name, Component parent = null) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent?.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    protected void StartManagers(Levelpack pack, params StorySequences_SO[] stories)
    {
        // Inactive while its components are added, so all of them wake together at SetActive(true)
        // with their fields set.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Set(managers.AddComponent<OptionManager>(), "_iconUpdaters", new TextInputIconUpdater[0]);
        AddGameManager(managers, pack);
        managers.AddComponent<MainManager>();
        managers.AddComponent<AchievementManager>().AchievementArray = new AchievementUnlock[0];
        PauseManager pause = managers.AddComponent<PauseManager>();
        // The pause menu's buttons, restart button and two animators are made as children of the
        // pause manager's object and set through its private fields.
        SelectablePanel buttons = Make<SelectablePanel>("Pause Buttons", pause);
        buttons.ChildrenSelectable = new Selectable[0];
        Set(pause, "PauseMenuButtonPanel", buttons);
        Set(pause, "PauseRestartButton", Make<Button>("Restart", pause));
        Set(pause, "PauseAnimator", Make<Animator>("Pause", pause));
        Set(pause, "VictoryAnimator", Make<Animator>("Victory", pause));
        pause.MarathonReplayDisallow = new GameObject[0];
        // The given stories are copied into a new list, which is empty when none are passed.
        Set(managers.AddComponent<StoryManager>(), "AllStories", new List<StorySequences_SO>(stories));
        managers.SetActive(true);
    }

    // A dialog line whose end event makes the sequence progress, and the lines after it (one of them, by its NextLineIndex).
    protected DialogLine Line(string textKey, params DialogLine[] next)
    {
        DialogMonoLine line = ScriptableObject.CreateInstance<DialogMonoLine>();
        line.Speaker = Speaker;
        // The single text key ends with the event "Next", the name that the trigger added by
        // Dialog listens for.
        line.LineTextKeys = new[] { new DialogLine.DialogTextLine(textKey, false, true, false) { EndLineEvent = "Next" } };
        line.NextLines = next;
        return line;
    }

    // The dialog box a sequence plays.
    protected static DialogInstance Dialog(ScriptedSequence sequence, DialogLine first)
    {
        DialogInstance dialog = Make<DialogInstance>("Dialog", sequence);
        Make<TextMeshProUGUI>("Text", dialog).gameObject.AddComponent<DialogTextDisplay>();
        // Its event starts with no listeners; Wire adds the sequence's ProgressPhase to it.
        AnimationTriggerName trigger = dialog.gameObject.AddComponent<AnimationTriggerName>();
        trigger.EventName = "Next";
        trigger.EventToTrigger = new UnityEvent();
        dialog.StartingLine = first;
        return dialog;
    }

    // The dialogs' end events call the sequence, as the inspector wires them (the stand-in's events keep only listeners added at run time).
    protected static T Wire<T>(T sequence) where T : ScriptedSequence
    {
        // Searches inactive children too, and each call adds one more listener, so a sequence
        // wired twice progresses twice per event.
        foreach (AnimationTriggerName trigger in sequence.GetComponentsInChildren<AnimationTriggerName>(true)) trigger.EventToTrigger.AddListener(sequence.ProgressPhase);
        return sequence;
    }

    // The sequence the game instantiates from its prefab.
    protected static T Spawned<T>() where T : ScriptedSequence
    {
        T sequence = null;
        // Frames run until one is found; FindObjectOfType skips inactive objects, so a template
        // under Prefabs is not the one returned.
        Assert.True(RunUntil(() => (sequence = Object.FindObjectOfType<T>()) != null));
        return Wire(sequence);
    }

    protected static T Sequence<T>(Component parent) where T : ScriptedSequence
    {
        T sequence = Make<T>(typeof(T).Name, parent);
        // The three reference keys have no objects behind them, and OnAfterDeserialize builds the
        // dictionary from the list as loading it would.
        var references = new SerializableDictionaryStringGameObject();
        foreach (string key in new[] { "LevelInstanceManagerRef", "PlayerRef", "DronRef" })
            references.structList.Add(new StringGameObjectStruct { Key = key });
        references.OnAfterDeserialize();
        Set(sequence, "DynamicReferences", references);
        Set(sequence, "Dialogs", new DialogInstance[0]);
        // A story sequence starts as soon as it loads, with no line overrides.
        if (sequence is StorySequence story)
        {
            story.StartOnLoad = true;
            story.DialogLineOverrides = new DialogLine[0];
        }
        return sequence;
    }

    // The level scene, inactive until its objects are all there: its manager with the given behaviour, the player and the drone.
    protected GameObject BuildLevel(string behavior)
    {
        // Left inactive: the caller activates it after setting what the level needs, such as its
        // data.
        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        LevelInstance = Make<LevelManager>("LevelInstanceManager", scene.transform);
        LevelInstance.gameObject.AddComponent<Animator>();
        LevelInstance.LevelCamera = Make<Camera>("Level Camera", LevelInstance);
        LevelInstance.LevelCamera.gameObject.AddComponent<StudioListener>();
        LevelInstance.LevelSpline = Make<FluffyUnderware.Curvy.CurvySpline>("Spline", LevelInstance);
        LevelInstance.LevelNameText = Make<StringParser>("Level Name", LevelInstance);
        LevelInstance.SpawnPoint = Make<Transform>("Spawn", LevelInstance);
        LevelInstance.LevelSoundList = new SoundList();
        LevelInstance.EnvPostProcess = LevelInstance.gameObject.AddComponent<PostProcessLayer>();
        LevelInstance.LevelCanvas = Make<Canvas>("Canvas", LevelInstance);
        // A plain ScriptableObject that carries only the behaviour's name.
        LevelInstance.DefaultLevelBehavior = ScriptableObject.CreateInstance<ScriptableObject>();
        LevelInstance.DefaultLevelBehavior.name = behavior;
        MusicVariableChanger music = Make<MusicVariableChanger>("Music", LevelInstance);
        music.TargetEmitter = Make<StudioEventEmitter>("world_music", LevelInstance);
        music.MusicStepsArray = new[] { new MusicStep() };

        Player = Make<PlayerController>("Player", scene.transform);
        Player.gameObject.AddComponent<Rigidbody>();
        Player.PlayerCam = Make<Camera>("Player Camera", Player);
        Player.PlayerCam.gameObject.AddComponent<StudioListener>();
        Player.HudCam = Make<Camera>("HUD Camera", Player);
        Player.PlayerCamRotationX = Make<Transform>("Rotation X", Player);
        Player.PlayerCamRotationY = Make<Transform>("Rotation Y", Player);
        Player.GroundCheck = Make<GroundCheck>("Ground Check", Player);
        Player.GunAnimator = Player.gameObject.AddComponent<Animator>();
        Player.EnvPostProcessLayer = Player.gameObject.AddComponent<PostProcessLayer>();
        Player.PlayerCamShakerCustom = Player.gameObject.AddComponent<CustomShaker>();
        Player.PlayerShakes = ScriptableObject.CreateInstance<ShakePack>();
        // The player's states are not built here: the reference their start gives the player's data is set in their place.
        Player.CharacterData = ScriptableObject.CreateInstance<SO_PlayerData>();
        ((SO_PlayerData)Player.CharacterData)._rewiredPlayer = Rewired.ReInput.players.GetPlayer("Player");
        Player.HudGlitchCanvasGroup = Make<CanvasGroup>("HUD", Player);
        Player.TimerCanvasGroup = Make<CanvasGroup>("Timer", Player);
        Player.HookMesh = new GameObject("Hook Mesh");
        Player.FPSRenderers = new GameObject[0];
        // The hook's own parts are not built here: it stays on an inactive object.
        Transform gun = Make<Transform>("Gun", Player);
        gun.gameObject.SetActive(false);
        Player.Hook = Make<GrapplingHook>("Hook", gun);
        Make<StudioEventEmitter>("character_enter_0", Player);
        Make<StudioEventEmitter>("character_timewarp", Player);
        Set(Player, "_dangerUIEffect", Make<Image>("Danger", Player));
        Set(Player, "_characterStatesRefs", new CharacterState[0]);
        LevelInstance.Player = Player;

        // The drone, with its body, face animator and the shared speaker.
        Dron = Make<DronBehavior>("Dron", scene.transform);
        Dron.gameObject.AddComponent<Animator>();
        Dron.Body = Make<Transform>("Body", Dron);
        Dron.FaceAnimator = Dron.Body.gameObject.AddComponent<Animator>();
        Dron.Body.gameObject.AddComponent<LookAtLerp>();
        Dron.DialogSpeakerSelf = Speaker;
        return scene;
    }

    // The hub scene: the level with the hub's manager, its default sequence and its stage-select panel's prefab.
    protected HubManager StartHub()
    {
        GameObject scene = BuildLevel("LevelBehavior_HUB");
        // BuildLevel leaves the scene inactive, so the hub manager joins it before anything
        // starts.
        HubManager hub = Make<HubManager>("Hub", scene.transform);
        // The intro is made under the inactive Prefabs root, so it does not start there.
        hub.DefaultIntro = Sequence<DefaultHubSequence>(Prefabs);
        // The panel shows when opened: it stays on an inactive object until then.
        hub.LevelSelectPrefab = Make<StageSelectPanel>("Panel", Make<Transform>("Stage Select", Prefabs));
        hub.LevelSelectPrefab.gameObject.SetActive(false);
        hub.PlayerTarget = Player;
        hub._stageSelectorCrystal = Make<LevelCrystal>("Crystal", hub);
        hub._miniNumeroRef = new GameObject("Mini Numero");
        // These are the same three keys that Sequence gives a sequence's references, here bound to
        // the level's objects.
        hub.SceneReferences = new SerializableDictionaryStringGameObject { { "LevelInstanceManagerRef", LevelInstance.gameObject }, { "PlayerRef", Player.gameObject }, { "DronRef", Dron.gameObject } };
        // Activated last, so the hub and the rest of the level start with all their fields set.
        scene.SetActive(true);
        return hub;
    }
}
