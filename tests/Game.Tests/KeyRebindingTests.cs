using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The controls tab of the options menu: a row's key button listens for the key the player presses next and binds it to its action.
public class KeyRebindingTests : GameTest
{
    // The loaded game data and the input players are static: later tests start without them.
    public override void Dispose()
    {
        OptionManager.GameDataLoaded = null;
        Rewired.ReInput.Reset();
        base.Dispose();
    }

    // The managers scene with its game manager.
    static void StartGame()
    {
        SaveLoadTests.StartManagers();
        GameObject game = new GameObject("Game");
        game.SetActive(false);
        AddGameManager(game, ScriptableObject.CreateInstance<Levelpack>());
        game.SetActive(true);
    }

    // A row of the controls tab binding keys to the action.
    static void ControlRow(OptionSubPanel_Controls controls, string action)
    {
        OptionField_Control row = OptionsTests.Row<OptionField_Control, Button>(controls.Container);
        row.SecondarySelectable = OptionsTests.Child<Button>(row.transform, "Secondary");
        Set(row, "_textMeshPrimary", OptionsTests.Child<TextMeshProUGUI>(row.transform, "Primary"));
        Set(row, "_textMeshSecondary", OptionsTests.Child<TextMeshProUGUI>(row.transform, "Secondary Text"));
        Set(row, "_animator", row.gameObject.AddComponent<Animator>());
        row.ActionName = action;
        row.CategoryName = "Default";
        controls.ChildOptionFields.Add(row);
    }

    // The options menu with its controls tab (a prefab holding the Jump row, and a row for the other action if given), opened on that tab: gives the Jump row.
    static OptionField_Control OpenControls(string otherAction = null)
    {
        OptionPanel_Dynamic panel = OptionsTests.OptionsMenu();
        Transform assets = new GameObject("Controls Assets").transform;
        assets.gameObject.SetActive(false);
        OptionSubPanel_Controls controls = OptionsTests.Child<OptionSubPanel_Controls>(assets);
        controls.gameObject.AddComponent<Animator>();
        controls.Container = OptionsTests.Child<RectTransform>(controls.transform, "Container");
        controls.CanvasRef = controls.gameObject.AddComponent<Canvas>();
        controls.ParentButtonRef = panel.SubPanelButtonPrefab;
        controls.PanelName = "Controls";
        ControlRow(controls, "Jump");
        if (otherAction != null) ControlRow(controls, otherAction);
        panel.CustomPanels = new OptionSubPanel[] { controls };
        Assert.True(RunUntil(() => panel.FirstSelected != null));

        panel.Open();
        controls = panel.GetComponentInChildren<OptionSubPanel_Controls>(true);
        controls.ParentButtonRef.TargetButton.OnSubmit(null);
        panel.OnMaskClose(); // sent by the tab's opening animation
        RunFrames(1);
        Assert.True(controls.IsOpen);
        return controls.GetComponentInChildren<OptionField_Control>(true);
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        RunFrames(1);
        Input.SetKey(key, false);
        RunFrames(1);
    }

    // Holds the key for a frame: whether the game's player then holds Jump and the game manager got an input event.
    static bool JumpHeldWith(KeyCode key)
    {
        GameManager.LastInputTimeStamp = -1f;
        Input.SetKey(key, true);
        RunFrames(1);
        bool held = GameManager.ActiveRewiredPlayer.GetButton("Jump") && GameManager.LastInputTimeStamp > 0f;
        Input.SetKey(key, false);
        RunFrames(1);
        return held;
    }

    [Fact]
    public void KeysBoundOnTheJumpRow_JumpInPlayAndAfterARestart_AndBackspaceClearsTheRowsPrimaryKey()
    {
        StartGame();
        OptionField_Control row = OpenControls();
        row.TargetSelectable.OnSubmit(null);
        Press(KeyCode.J);
        Assert.Contains("input is good => J - Positive", Log);
        row.SecondarySelectable.OnSubmit(null);
        Press(KeyCode.K);
        Assert.Equal("<sprite name=\"J\">", row.transform.Find("Primary").GetComponent<TextMeshProUGUI>().text);
        // Leaving the menu saves the maps.
        row.ParentSubPanel.ParentPanel.Close();
        row.ParentSubPanel.ParentPanel.OnMaskClose();
        Assert.True(JumpHeldWith(KeyCode.J));

        EngineLoop.Reset();
        Rewired.ReInput.Reset();
        StartGame();
        RunFrames(1);
        Assert.True(JumpHeldWith(KeyCode.J));

        // Backspace while the row's key button listens deletes its key: the secondary one is left.
        row = OpenControls();
        row.TargetSelectable.OnSubmit(null);
        Press(KeyCode.Backspace);
        Assert.Equal("<sprite name=\"K\">", row.transform.Find("Primary").GetComponent<TextMeshProUGUI>().text);
        Assert.True(row.TargetSelectable.interactable);
        Assert.False(JumpHeldWith(KeyCode.J));
        Assert.True(JumpHeldWith(KeyCode.K));
    }

    [Fact]
    public void KeyOfJump_PressedOnTheHookRow_IsRefused_AndStillJumps()
    {
        StartGame();
        OptionField_Control jump = OpenControls("Hook");
        OptionField_Control hook = jump.ParentSubPanel.GetComponentsInChildren<OptionField_Control>(true).Single(r => r.ActionName == "Hook");
        jump.TargetSelectable.OnSubmit(null);
        Press(KeyCode.J);
        hook.TargetSelectable.OnSubmit(null);
        Press(KeyCode.J);
        Assert.Equal("", hook.transform.Find("Primary").GetComponent<TextMeshProUGUI>().text);
        Assert.True(hook.TargetSelectable.interactable);
        Assert.True(JumpHeldWith(KeyCode.J));
    }
}
