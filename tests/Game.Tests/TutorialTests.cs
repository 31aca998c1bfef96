/*
 * Tests two tutorial sections. Each one saves its tutorial phase once the game data is loaded,
 * even when it is entered while loading is still under way. Section two judges the previous run
 * from a stored time, then starts the time-warp lesson with a prompt, a blocking zone and a
 * respawn point, and saves phase 1 after the player warps time.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests : SceneTest
{
    // The sections wait for the game data through a static event: later tests start without it.
    public override void Dispose()
    {
        OptionManager.OnGameDataLoaded = null;
        base.Dispose();
    }

    // A section entered while the game still loads its data (its loading screen up) saves its phase once the data is loaded.
    [Theory]
    [InlineData(typeof(Tutorial_sect_02_behavior), 1)]
    [InlineData(typeof(Tutorial_sect_03_behavior), 2)]
    public void Section_EnteredWhileTheDataLoads_SavesItsTutorialPhaseOnceItIsLoaded(System.Type type, int phase)
    {
        // With the loading screen marked as up, the game data is still unloaded when the section
        // wakes.
        LoadingInstance.IsLoading = true;
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        // The level and the intro line are set only when the added component is a
        // Tutorial_sect_02_behavior.
        if (scene.AddComponent(type) is Tutorial_sect_02_behavior section)
        {
            section.PreviousLevel = Level("previous");
            section.JudgmentIntroLine = Line("Your run");
        }
        scene.SetActive(true);
        // This shows that the section started before the data, so the test covers the waiting
        // path.
        Assert.False(OptionManager.GameDataIsLoaded);

        Assert.True(RunUntil(() => OptionManager.GameDataIsLoaded));
        // The expected phase comes from the inline data: 1 for section two and 2 for section
        // three.
        Assert.Equal(phase, SaveLoadManager.LoadGameDataFromDisk().TutorialPhaseDone);
    }

    [Fact]
    public void SectionTwo_JudgesThePreviousRun_TeachesTheTimeWarp_AndSavesItsTutorialPhase()
    {
        SO_Level previous = Level("previous");
        // The static last time of 25 decides the judgement, and with it the dialog should reach
        // the "Perfect" reply.
        Tutorial_sect_02_behavior.LastTime = 25f;
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        Assert.True(RunUntil(() => OptionManager.GameDataIsLoaded));

        GameObject scene = BuildLevel("LevelBehavior_Tutorial");
        Tutorial_sect_02_behavior section = Make<Tutorial_sect_02_behavior>("Tutorial", scene.transform);
        section.gameObject.AddComponent<Animator>();
        section.PreviousLevel = previous;
        // The intro branches into three replies, two of them with a "Go on" follow-up, and the run
        // time picks one of the replies.
        section.JudgmentIntroLine = Line("Your run", Line("Slow", Line("Go on")), Line("Fine"), Line("Perfect", Line("Go on")));
        section.CustomRespawnPoint = Make<Transform>("Respawn", section);
        section.DronBlockingZone = Make<BlockingZone>("Dron Zone", section);
        section.SafetyBlockingZone = Make<BlockingZone>("Safety Zone", section);
        // With empty body lists and both zones disabled, the lesson's enabling of the safety zone
        // can be seen.
        section.DronBlockingZone.TargetBodies = section.SafetyBlockingZone.TargetBodies = new Rigidbody[0];
        section.DronBlockingZone.enabled = section.SafetyBlockingZone.enabled = false;
        InputPrompt prompt = Make<InputPrompt>("Prompt", Prefabs);
        prompt.gameObject.AddComponent<Animator>();
        prompt.TargetText = Make<TextMeshProUGUI>("Text", prompt);
        // The prompt prefab and the dialogs are stored in fields that are set by name.
        Set(section, "InputPromptPrefab", prompt);
        DialogInstance judgement = Dialog(section, section.JudgmentIntroLine);
        Set(section, "Dialogs", new[] { judgement, Dialog(section, Line("Warp time")), Dialog(section, Line("Now go")) });
        Wire(section);
        scene.SetActive(true);

        TextMeshProUGUI text = judgement.GetComponentInChildren<TextMeshProUGUI>();
        Assert.True(RunUntil(() => text.text == "Perfect"));
        Assert.True(RunUntil(() => text.text == "Go on" && !Speaker.IsInDialog));
        // The finished dialog gets sixty frames before the next phase starts.
        RunFrames(60);
        // The trigger the player reaches next starts the time-warp lesson.
        section.StartPhase(1);
        Assert.True(RunUntil(() => Object.FindObjectOfType<InputPrompt>() != null));
        Assert.True(section.SafetyBlockingZone.enabled);
        Assert.Same(section.CustomRespawnPoint, Player.CharacterData._respawnPoint);
        Assert.True(Player.PlayerData._allowTimeWarp);
        // The Timewarp button stays held until the music step value reaches 1, and the release
        // then leaves both zones off and phase 1 saved.
        Rewired.ReInput.players.GetPlayer("Player").SetButton("Timewarp", true);
        Assert.True(RunUntil(() => LevelInstance.MusicVariableChanger.StepValue == 1));
        Rewired.ReInput.players.GetPlayer("Player").SetButton("Timewarp", false);
        Assert.False(section.SafetyBlockingZone.enabled || section.DronBlockingZone.enabled);
        Assert.Equal(1, SaveLoadManager.LoadGameDataFromDisk().TutorialPhaseDone);
    }
}
