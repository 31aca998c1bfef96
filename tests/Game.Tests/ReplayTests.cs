using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A level run recorded as the level behaviour records it, saved from the victory screen, and listed back by the replay menu's local div.
public class ReplayTests : GameTest
{
    // The references a scene or prefab holds: a child object with the component for each unset serialized component field.
    internal static T Fill<T>(T target) where T : Component
    {
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type t = f.FieldType;
            if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(target) != null
                || (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))) continue;
            GameObject go = new GameObject(f.Name);
            go.transform.SetParent(target.transform, false);
            f.SetValue(target, t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : go.AddComponent(t));
        }
        return target;
    }

    public override void Dispose()
    {
        LevelManager.Instance = null;
        OptionManager.GameDataLoaded = null;
        base.Dispose();
    }

    // The managers with the level's pack loaded, and the level scene as far as the recorder and the victory screen read it.
    private PauseManager LevelScene(SO_Level level, out PlayerController player)
    {
        Assert.StartsWith(Folder, SaveLoadManager.ReplaySaveRoot);
        OptionManager.GameDataLoaded = new GameData { DisplayedName = "Runner" };
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { level }));
        AddGameManager(managers, pack);
        managers.SetActive(true);
        Assert.True(RunUntil(() => pack.IsLoaded));

        GameObject scene = new GameObject("Level");
        scene.SetActive(false);
        player = scene.AddComponent<PlayerController>();
        player.PlayerCam = new GameObject("Cam").AddComponent<Camera>();
        player.PlayerCam.transform.SetParent(scene.transform);
        LevelManager.Instance = scene.AddComponent<LevelManager>();
        LevelManager.Instance.LevelDataSO = level;
        return Set(scene.AddComponent<PauseManager>(), "VictoryAnimator", scene.AddComponent<Animator>());
    }

    // The replay menu's local div, as the menu scene holds it, populated when the menu opens; true once its fields are there.
    private static bool OpenReplayMenu(out LocalSaveDiv div)
    {
        GameObject menu = new GameObject("Local");
        menu.SetActive(false);
        menu.AddComponent<Animator>();
        new GameObject("Scroll").AddComponent<ScrollRect>().transform.SetParent(menu.transform);
        LocalSaveDiv local = div = menu.AddComponent<LocalSaveDiv>();
        div.ScrollBarSelectAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        div.ReplayFieldPrefab = Fill(new GameObject("Field").AddComponent<ReplayField>());
        Fill(div).ActivatorButton.gameObject.AddComponent<Animator>();
        div.LoadMoreObj.AddComponent<Button>();
        div.LoadMoreObj.AddComponent<LoadMoreReplays>();
        menu.SetActive(true);
        div.CheckNeedPopulate();
        // The files are read by tasks on the thread pool, which the frames wait for; the page's fields and, past them,
        // "Load more" are added together once all are read.
        return RunUntil(() => { System.Threading.Thread.Sleep(2); return local.BodyDiv.GetComponentInChildren<ReplayField>() != null; }, 3000);
    }

    [Fact]
    public void RunRecorded_SavedFromTheVictoryScreen_IsListedByTheReplayMenuWithTheSameFrames()
    {
        SO_Level level = Level("a");
        PauseManager pause = LevelScene(level, out PlayerController player);

        // The run: begun, a frame recorded each level update (one jump), ended at the door.
        LevelData data = level.SerializedData;
        data.BeginRecord(player);
        for (int i = 1; i <= 30; i++)
        {
            RunFrames(1);
            player.transform.position = new Vector3(i, 1f, 0f);
            player.PlayerCam.transform.rotation = Quaternion.Euler(0f, i, 0f);
            if (i == 10) TimeStampLevelData.SetIsJumping();
            data.RecordPlayer(player, i / 60f);
        }
        data.RecordPlayer(player, 0.55f, true);
        data.EndRecording();
        TimeStampLevelData[] recorded = data.ActiveReplay.RecordHistory;
        Assert.Equal(0.55f, data.BestTime);
        pause.SaveReplay();
        Assert.Single(Directory.GetFiles(SaveLoadManager.ReplaySaveRoot + SaveLoadManager.ReplaySaveFolderPath, "*.shr"));

        Assert.True(OpenReplayMenu(out LocalSaveDiv div));

        ReplayField field = div.BodyDiv.GetComponentInChildren<ReplayField>();
        ReplayData loaded = field.LoadedReplay;
        Assert.Equal("Runner", field.transform.Find("PlayerName").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(0.55f.ToTimerString(), field.transform.Find("Time").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { "a" }, loaded.LevelIDList);
        Assert.Equal(0.55f, loaded.FinalTime);
        Assert.Equal(recorded.Select(r => (r.TimeStamp, r.PlayerPos[0], r.CameraRotation[1], r.IsJumping)),
            loaded.RecordHistory.Select(r => (r.TimeStamp, r.PlayerPos[0], r.CameraRotation[1], r.IsJumping)));
        Assert.Contains(loaded.RecordHistory, r => r.IsJumping);
    }

    // 51 runs saved from the victory screen, one more than the menu's page of 50: the menu lists a page of them, each file
    // read into its own slot, and offers "Load more", which lists the one past the page.
    [Fact]
    public void MoreRunsSavedThanAPageHolds_TheReplayMenuListsAPageOfThem_AndLoadMoreListsTheRest()
    {
        SO_Level level = Level("a");
        PauseManager pause = LevelScene(level, out PlayerController player);
        for (int run = 1; run <= 51; run++)
        {
            level.SerializedData.BeginRecord(player);
            RunFrames(1);
            level.SerializedData.RecordPlayer(player, run / 100f, true);
            level.SerializedData.EndRecording();
            pause.SaveReplay();
        }

        Assert.True(OpenReplayMenu(out LocalSaveDiv div));
        Assert.Equal(50, div.BodyDiv.GetComponentsInChildren<ReplayField>().Select(f => f.LoadedReplay.FinalTime).Distinct().Count());
        LoadMoreReplays more = div.BodyDiv.GetComponentInChildren<LoadMoreReplays>();
        Button button = more.GetComponent<Button>();
        button.onClick.AddListener(more.LoadMore); // as the prefab wires it
        button.onClick.Invoke();
        Assert.True(RunUntil(() => { System.Threading.Thread.Sleep(2); return div.BodyDiv.GetComponentsInChildren<ReplayField>().Length > 50; }, 3000));
        RunFrames(5);
        Assert.Equal(Enumerable.Range(1, 51).Select(run => run / 100f), div.BodyDiv.GetComponentsInChildren<ReplayField>().Select(f => f.LoadedReplay.FinalTime).OrderBy(t => t));
        Assert.Null(div.BodyDiv.GetComponentInChildren<LoadMoreReplays>());
    }
}

// A recorded run launched from the replay menu's field plays back in the level's replay behaviour, moving the player along the recorded positions to the victory screen.
public class ReplayPlaybackTests : LevelSceneTest
{
    public override void Dispose()
    {
        GameManager.IsInReplay = false;
        GameManager.ReplayDataActive = null;
        base.Dispose();
    }

    [Fact]
    public void ReplayLaunchedFromItsField_MovesThePlayerAlongTheRecordedPositions_ThenOpensTheVictoryScreen()
    {
        SO_Level level = Level("a");
        StartManagers(Pack(level), typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager));
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        for (int i = 1; i <= 30; i++) // the run, as the level records it: along x
        {
            _player.transform.position = new Vector3(i, 2f, 0f);
            RunFrames(1);
        }
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        RunFrames(2);
        ReplayData replay = _level.LevelDataSO.SerializedData.GetLastReplay();
        Assert.Equal(30f, replay.RecordHistory.Last().PlayerPos[0]);

        // The replay menu's field, filled with the replay as the local div fills it, and its play button.
        GameObject go = new GameObject("Field");
        go.SetActive(false);
        ReplayField field = ReplayTests.Fill(go.AddComponent<ReplayField>());
        go.SetActive(true);
        field.Init(_level.LevelDataSO, replay, null);
        field.LaunchReplay();
        Assert.True(GameManager.IsInReplay);
        Assert.True(RunUntil(() => Animate(() => _level.ActiveBehavior is LevelBehavior_Replay && _player.transform.position.x > 1f)));
        var seen = new List<float>();
        Assert.True(RunUntil(() => { seen.Add(_player.transform.position.x); return Animate(() => PauseManager.Instance.VictoryIsOpen); }));
        Assert.Equal(seen.OrderBy(x => x), seen);
        Assert.InRange(seen.Last(), 29f, 31.5f); // the last recorded speed carries the player on for a step, falling a little
        Assert.InRange(_player.transform.position.y, 1.8f, 2f);
        Assert.False(_player.AllowInput);
    }
}
