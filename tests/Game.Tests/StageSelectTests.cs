using BrainCloud;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class StageSelectTests : GameTest
{
    public class TilePanel : StageSelectPanel
    {
        public UILevelDiv NewTile() => CreateNewLevelDiv<UILevelDiv>(null, transform);
    }

    public class Tile : UILevelDiv
    {
        public void Show(SO_Level level) => _targetLevel = level;
    }

    [Fact]
    public void LevelTile_ClickOpensItsLevelInTheDetail_AndSelectionShowsTheTilesDetail()
    {
        BrainCloudManager.BCRef = new GameObject("BrainCloud").AddComponent<BrainCloudWrapper>();
        TilePanel panel = new GameObject("Stage Select", typeof(RectTransform), typeof(Animator)).AddComponent<TilePanel>();
        panel.ScrollrectContainer = panel.gameObject.AddComponent<ScrollRect>();
        LevelDetail detail = new GameObject("Level Detail").AddComponent<LevelDetail>();
        detail.StageSelectAnimator = detail.gameObject.AddComponent<Animator>();
        detail.StageSelectAnimator.SetBool("Detail IsOpen", true);
        panel.TargetLevelDetail = detail;
        panel.enabled = detail.enabled = false;

        Tile prefab = new GameObject("Level Tile", typeof(RectTransform)).AddComponent<Tile>();
        prefab.TargetButton = new GameObject("Button", typeof(RectTransform)).AddComponent<Button>();
        prefab.TargetButton.transform.SetParent(prefab.transform);
        SentSenderLevelDiv relay = prefab.TargetButton.gameObject.AddComponent<SentSenderLevelDiv>();
        relay.OnSelectEvent = new UnityEvent();
        relay.OnDeSelectEvent = new UnityEvent();
        prefab.DetailAnimator = prefab.gameObject.AddComponent<Animator>();
        prefab.LockedDiv = new GameObject("Locked");
        prefab.LockedDiv.SetActive(false);
        panel.LevelDivPrefab = prefab;

        Tile tile = (Tile)panel.NewTile();
        SO_Level level = ScriptableObject.CreateInstance<SO_Level>();
        level.SerializedData = new LevelData(level.LevelUniqueID);
        tile.Show(level);
        for (int i = 0; i < 30; i++) EngineLoop.RunFrame();

        tile.TargetButton.onClick.Invoke();
        Assert.Same(level, detail.TargetLevel);
        Assert.True(detail.StageSelectAnimator.GetBool("Detail Reload"));

        tile.TargetButton.GetComponent<SentSenderLevelDiv>().OnSelect(null);
        Assert.True(tile.DetailAnimator.GetBool("DetailOpen"));
        Assert.Same(tile.TargetButton, UILevelDiv.LastSelected);
        tile.TargetButton.GetComponent<SentSenderLevelDiv>().OnDeselect(null);
        Assert.False(tile.DetailAnimator.GetBool("DetailOpen"));
    }
}
