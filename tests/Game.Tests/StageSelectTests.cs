using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The stage select panel as the hub opens it, over the hub's level: instantiated from its prefab, it builds a world
// button and a tile per level; a tile's click shows its level in the detail, whose play button launches the level.
public class StageSelectTests : LevelSceneTest
{
    [Fact]
    public void StageSelect_ShowsAWorldTilePerLevel_WhoseClickShowsItsDetail_AndPlayLaunchesTheLevel()
    {
        SO_Level a = Level("a"), b = Level("b"), hub = Level("hub");
        a.IsAlwaysUnlocked = true; // the first level, which opens the world
        Levelpack pack = Pack(a, b);
        pack.HubWorld = hub;
        hub.AssetBundleName = "levels/hub";
        SceneManager.RegisterBuildScene("Level_hub");
        StartManagers(pack, typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager));
        Assert.True(hub.Launch()); // the hub's level scene, built as a level
        Assert.True(RunUntil(() => Animate(() => LevelManager.IsReady)));
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The panel's prefab, and the prefabs of its world buttons and level tiles.
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        GameObject prefab = new GameObject("Stage Select", typeof(RectTransform), typeof(GraphicRaycaster), typeof(Animator));
        prefab.transform.SetParent(prefabs);
        StageSelectPanel panel = prefab.AddComponent<StageSelectPanel>();
        panel.WorldButtonPrefab = Fill((WorldButton)Child(prefabs, "World", typeof(Button), typeof(Animator), typeof(WorldButton)));
        Child(panel.WorldButtonPrefab, "Name", typeof(TextMeshProUGUI), typeof(StringParser));
        UILevelDiv tile = (UILevelDiv)Child(prefabs, "Tile", typeof(UILevelDiv));
        tile.TargetTime = (TextMeshProUGUI)Child(Child(tile, "Target", typeof(Transform)), "Time", typeof(TextMeshProUGUI)); // the boxes it shows or hides
        tile.GlobalRank = (TextMeshProUGUI)Child(Child(tile, "Rank", typeof(Transform)), "Global", typeof(TextMeshProUGUI));
        panel.LevelDivPrefab = Fill(tile);
        panel.ScrollBarSelectAnimation = AnimationCurve.Linear(0, 0, 0.5f, 1);
        Fill(panel, 3);

        panel = Object.Instantiate(prefab).GetComponentInChildren<StageSelectPanel>(true);
        LevelDetail detail = panel.TargetLevelDetail;
        detail.ButtonPlay.onClick.AddListener(detail.LoadLevel); // as the prefab wires it: the stand-in's events keep only listeners added at run time
        panel.Open();
        Assert.True(RunUntil(() => panel.IsOpen && panel.GetComponentsInChildren<UILevelDiv>(true).Length == 2));
        UILevelDiv[] tiles = panel.GetComponentsInChildren<UILevelDiv>();
        Assert.Equal(new[] { "a", "b" }, System.Array.ConvertAll(tiles, t => t.TargetLevel.LevelUniqueID));
        Assert.Equal(new[] { false, true }, System.Array.ConvertAll(tiles, t => t.IsLocked));
        Assert.Single(panel.GetComponentsInChildren<WorldButton>());

        RunFrames(60);
        Assert.True(panel.StageSelectAnimator.GetBool("WorldIsOpen"));

        tiles[0].TargetButton.onClick.Invoke();
        Assert.Same(tiles[0].TargetLevel, detail.TargetLevel);
        Assert.True(detail.StageSelectAnimator.GetBool("Detail IsOpen"));
        detail.ButtonPlay.onClick.Invoke();
        Assert.True(RunUntil(() => Animate(() => _level.LevelDataSO.LevelUniqueID == "a" && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
    }

    // Started offline: the detail panel woken before the sign-in shows the player's flag once the connection is back and the retried sign-in ends.
    [Fact]
    public void LevelDetail_WokenBeforeTheSignIn_ShowsThePlayersFlagOnceSignedIn()
    {
        Sprite us = Sprite.Create(null, new Rect(0, 0, 16, 11), Vector2.zero);
        us.name = "us";
        Resources.Add("Flags/us", us);
        System.Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", "1");
        StartManagers(Pack(Level("a")), typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager));
        LevelDetail detail = Add<LevelDetail>(new GameObject("Detail", typeof(RectTransform)));
        System.Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", null);
        Assert.True(RunUntil(() => BrainCloudManager.IsReady, 1200));
        Assert.Same(us, detail.CountryFlag.sprite);
    }
}
