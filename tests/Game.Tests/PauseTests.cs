using FMODUnity;
using TMPro;
using UnityEngine;
using Xunit;

// The pause menu during a level (the managers and level scenes of SceneTest): the pause input stops the game's time,
// the unpause input gives it back when the level's countdown ends.
public class PauseTests : SceneTest
{
    private static void Press(Rewired.Player input, string action)
    {
        input.SetButton(action, true);
        RunFrames(1);
        input.SetButton(action, false);
        RunFrames(30);
    }

    [Fact]
    public void PauseInput_StopsTheGamesTime_AndUnpauseGivesItBackWhenTheCountdownEnds()
    {
        SO_Level data = Level("a");
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { data }));
        StartManagers(pack);
        // The pause menu's parts: its sound, title, leaderboards and the options panel (closed, so left inactive).
        PauseManager pause = PauseManager.Instance;
        Set(pause, "_pauseSnapshot", Make<StudioEventEmitter>("Pause Snapshot", pause));
        pause.LevelTitlePause = Make<TextMeshProUGUI>("Title", pause).gameObject.AddComponent<StringParser>();
        OptionPanel_Dynamic options = Make<OptionPanel_Dynamic>("Options", pause);
        options.gameObject.SetActive(false);
        Set(pause, "_optionPanel", options);
        GameObject board = new GameObject("Leaderboards", typeof(Animator));
        board.SetActive(false);
        pause.LBContainer = board.AddComponent<LeaderboardContainer>();
        foreach (var rank in typeof(LeaderboardContainer).GetFields())
            if (rank.FieldType == typeof(TextMeshProUGUI)) rank.SetValue(pause.LBContainer, Make<TextMeshProUGUI>(rank.Name, board.transform));
        board.SetActive(true);

        GameObject scene = BuildLevel(nameof(LevelBehavior_Default));
        LevelInstance.LevelDataSO = data;
        scene.SetActive(true);
        Assert.True(RunUntil(() => LevelManager.IsReady && PauseManager.CanPause));
        // The level's intro camera animation ends (its animation event).
        LevelInstance.gameObject.SendMessage("OnStartCameraAnimationDone");
        RunFrames(30);

        Rewired.Player input = Rewired.ReInput.players.GetPlayer("Player");
        float time = Time.time;
        Press(input, "Pause");
        Assert.True(PauseManager.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(time + 1 / 60f, Time.time, 4);
        Assert.True(pause.GetComponentInChildren<Animator>().GetBool("Open"));
        Assert.False(Player.HudCam.enabled);

        // Unpausing plays the level's countdown; the game goes on when it ends (the countdown animation's event).
        Press(input, "UnPause");
        Assert.False(pause.GetComponentInChildren<Animator>().GetBool("Open"));
        Assert.True(LevelInstance.LevelAnimator.GetBool("CountDown"));
        Assert.True(PauseManager.IsPaused);
        LevelInstance.OnCountDownOver();
        RunFrames(30);
        Assert.False(PauseManager.IsPaused);
        Assert.True(Player.HudCam.enabled);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(time + 1 / 60f + 0.5f, Time.time, 4);
    }
}
