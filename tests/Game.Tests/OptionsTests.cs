/*
 * Drives the options menu the way a player would. OptionsMenu builds the dynamic options panel
 * with the sub-panel, tab and row prefabs it generates its content from. OpenOptionsMenu starts
 * the managers and a game manager, waits until the panel has a first selected control, and opens
 * it. Field finds a generated row by the GameData field it edits. The tests change controls,
 * apply, and check the live effect, the loaded game data and what a restarted set of managers
 * loads back.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class OptionsTests : GameTest
{
    // The loaded game data is static: later tests start without it.
    public override void Dispose()
    {
        // The test fails if the loaded game data is still set when the next test starts.
        OptionManager.GameDataLoaded = null;
        base.Dispose();
    }

    internal static T Child<T>(Transform parent, string name = null) where T : Component
    {
        // Each object gets a RectTransform so it can sit in UI, and its name defaults to the
        // component type's name.
        GameObject child = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
        child.transform.SetParent(parent);
        return child.AddComponent<T>();
    }

    static StringParser Label(Transform parent) => Child<TextMeshProUGUI>(parent).gameObject.AddComponent<StringParser>();

    // A row prefab of the options menu: its title, the row's button and the control it edits.
    internal static TRow Row<TRow, TControl>(Transform assets) where TRow : OptionFieldUI<TControl> where TControl : Selectable
    {
        // OwnSelectable is the row's own Button, while TargetSelectable is the child control of
        // type TControl that the option edits.
        TRow row = Child<TRow>(assets);
        row.TitleStringParser = Label(row.transform);
        row.OwnSelectable = row.gameObject.AddComponent<Button>();
        row.TargetSelectable = Child<TControl>(row.transform);
        return row;
    }

    // The options menu as the main menu scene holds it, with the prefabs of its generated sub-panels and rows.
    internal static OptionPanel_Dynamic OptionsMenu()
    {
        Transform assets = new GameObject("Assets").transform;
        // The prefabs sit under an inactive object, so they stay dormant and only the panel's
        // copies of them run.
        assets.gameObject.SetActive(false);
        OptionSubPanel subPanel = Child<OptionSubPanel>(assets);
        subPanel.Container = new GameObject("Container", typeof(RectTransform)).transform;
        subPanel.Container.SetParent(subPanel.transform);
        subPanel.CanvasRef = subPanel.gameObject.AddComponent<Canvas>();
        OptionSubPanel_Button tab = Child<OptionSubPanel_Button>(assets);
        tab.TargetButton = tab.gameObject.AddComponent<Button>();
        tab.SelectableOverride = tab.gameObject.AddComponent<SelectableOverride>();
        tab.TitleStringParser = Label(tab.transform);
        OptionField_Enum dropdownRow = Row<OptionField_Enum, TMP_Dropdown>(assets);
        // The dropdown gets a template holding a ScrollRect with a content child.
        dropdownRow.TargetSelectable.template = Child<RectTransform>(dropdownRow.TargetSelectable.transform, "Template");
        dropdownRow.TargetSelectable.template.gameObject.AddComponent<ScrollRect>().content = Child<RectTransform>(dropdownRow.TargetSelectable.template, "Content");

        // The menu is inactive while it is wired, so the panel sees every reference when it first
        // runs.
        GameObject menu = new GameObject("Options", typeof(RectTransform), typeof(Animator));
        menu.SetActive(false);
        OptionPanel_Dynamic panel = menu.AddComponent<OptionPanel_Dynamic>();
        panel.SubPanelParent = Child<RectTransform>(menu.transform, "Panels");
        panel.SubPanelButtonParent = Child<RectTransform>(menu.transform, "Tabs");
        panel.DescriptionTitle = Label(menu.transform);
        panel.DescriptionText = Label(menu.transform);
        panel.ReturnButton = Child<Button>(menu.transform);
        panel.ApplyAnimator = Child<Animator>(menu.transform, "Apply");
        panel.ApplyFirstSelected = panel.ApplyAnimator.gameObject.AddComponent<Button>();
        panel.SubPanelPrefab = subPanel;
        panel.SubPanelButtonPrefab = tab;
        panel.SpacePrefab = Child<RectTransform>(assets, "Space").gameObject;
        // There is one row prefab per control kind: toggle, dropdown and text input.
        panel.OptionFieldsAvailable = new OptionFieldBase[] { Row<OptionField_Bool, Toggle>(assets), dropdownRow, Row<OptionField_String, TMP_InputField>(assets) };
        panel.CustomPanels = new OptionSubPanel[0];
        menu.SetActive(true);
        return panel;
    }

    /// <summary>
    /// Single fails unless exactly one generated row of that type edits the named field. Rows on
    /// inactive objects are included.
    /// </summary>
    static T Field<T>(OptionPanel_Dynamic panel, string name) where T : OptionFieldBase
        => panel.GetComponentsInChildren<T>(true).Single(f => f.TargetFieldInfo.Name == name);

    // The managers and the game manager started, the options menu opened.
    static OptionPanel_Dynamic OpenOptionsMenu(out PostProcessProfile world)
    {
        // The returned post-process profile is the one the graphics options act on.
        world = SaveLoadTests.StartManagers();
        GameObject game = new GameObject("Game");
        game.SetActive(false);
        AddGameManager(game, ScriptableObject.CreateInstance<Levelpack>());
        game.SetActive(true);
        OptionPanel_Dynamic panel = OptionsMenu();
        // A non-null FirstSelected marks that the panel has generated its content.
        Assert.True(RunUntil(() => panel.FirstSelected != null));
        panel.Open();
        return panel;
    }

    [Fact]
    public void OptionsChangedInTheMenuAndApplied_TakeEffect_AndAreLoadedAgainAtTheNextStart()
    {
        OptionPanel_Dynamic panel = OpenOptionsMenu(out PostProcessProfile world);

        // The player picks French on the first tab: the language changes at once, the saved options not yet.
        Field<OptionField_Enum>(panel, nameof(GameData.LanguageEnum)).TargetSelectable.value = (int)OptionEnums.AvailableLanguages.fr;
        Assert.Equal("fr", LanguageManager.Instance.LanguageKey);
        Assert.Equal(OptionEnums.AvailableLanguages.en, OptionManager.GameDataLoaded.LanguageEnum);
        // Going to the graphics tab asks to apply the change first; applying it opens the tab.
        OptionField_Bool motionBlur = Field<OptionField_Bool>(panel, nameof(GameData.MotionBlur));
        // Submitting the graphics tab's button while a change is pending opens the apply prompt
        // instead of the tab.
        motionBlur.ParentSubPanel.ParentButtonRef.TargetButton.OnSubmit(null);
        Assert.True(panel.ApplyAnimator.GetBool("Apply Open"));
        panel.ApplyModification();
        Assert.Equal(OptionEnums.AvailableLanguages.fr, OptionManager.GameDataLoaded.LanguageEnum);
        panel.OnMaskClose(); // sent by the tab's opening animation
        motionBlur.OwnSelectable.OnSubmit(null);
        Assert.True(world.GetSetting<MotionBlur>().active);

        // Leaving the menu asks again; applying sets the option in the game and saves it.
        panel.Close();
        Assert.True(panel.ApplyAnimator.GetBool("Apply Open"));
        panel.ApplyModification();
        Assert.False(panel.IsOpen);
        Assert.False(OptionManager.GameDataLoaded.MotionBlur);
        Assert.False(world.GetSetting<MotionBlur>().active);

        // The managers are started again after EngineLoop.Reset, so the options are read back from
        // the save as a new start would read them.
        EngineLoop.Reset();
        world = SaveLoadTests.StartManagers();
        Assert.False(OptionManager.GameDataLoaded.MotionBlur);
        Assert.Equal(OptionEnums.AvailableLanguages.fr, OptionManager.GameDataLoaded.LanguageEnum);
        Assert.Equal("fr", LanguageManager.Instance.LanguageKey);
        Assert.False(world.GetSetting<MotionBlur>().active);
    }

    [Fact]
    public void PlayerNameTypedInTheMenu_KeepsItsHyphens_AndLosesTheCharactersNotAllowed()
    {
        OptionPanel_Dynamic panel = OpenOptionsMenu(out _);

        // The hyphen and spaces are kept and the semicolon is dropped, giving "Jean-Luc the 2nd".
        Field<OptionField_String>(panel, nameof(GameData.DisplayedPlayerName)).TargetSelectable.text = "Jean-Luc; the 2nd";
        panel.ApplyModification();
        Assert.Equal("Jean-Luc the 2nd", OptionManager.GameDataLoaded.DisplayedPlayerName);
    }

    // The menu's button that clears the replays deletes the runs saved before.
    [Fact]
    public void ClearReplaysInTheMenu_DeletesTheSavedRuns()
    {
        OpenOptionsMenu(out _);
        OptionPanel panel = new GameObject("Data Options").AddComponent<OptionPanel>();
        // Saving one replay leaves exactly one file in the replay folder.
        new ReplayData("a").SaveLastReplay();
        string folder = SaveLoadManager.ReplaySaveRoot + SaveLoadManager.ReplaySaveFolderPath;
        Assert.Single(System.IO.Directory.GetFiles(folder));
        Button clear = new GameObject("Clear Replays").AddComponent<Button>();
        clear.onClick.AddListener(panel.ClearAllReplayData); // as the menu's scene wires it
        clear.onClick.Invoke();
        // The replay folder itself is removed, not just emptied.
        Assert.False(System.IO.Directory.Exists(folder));
    }
}
