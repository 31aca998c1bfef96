/*
 * Sets up the managers with brainCloud and Discord added, builds a DiscordSidePanel with its divs
 * and buttons, and checks that clicking Link authenticates the user, marks the save as linked and
 * switches the panel to the player view showing the user's name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DiscordTests : SceneTest
{
    // The main menu's Discord side panel, with the Discord and brainCloud managers beside the saves: its Link button links the Discord client's
    // user, whom the panel then shows.
    [Fact]
    public void LinkButton_LinksTheDiscordUser_AndThePanelShowsIt()
    {
        StartManagers(ScriptableObject.CreateInstance<Levelpack>());
        GameObject managers = GenericSingleton<OptionManager>.Instance.gameObject;
        managers.AddComponent<BrainCloud.BrainCloudWrapper>();
        managers.AddComponent<BrainCloudManager>();
        managers.AddComponent<DiscordManager>();
        // Five frames let the added managers run their start-up before the panel exists.
        RunFrames(5);

        GameObject menu = new GameObject("Discord");
        // The menu stays inactive while every panel reference is assigned, so its start-up code
        // finds them set.
        menu.SetActive(false);
        DiscordSidePanel panel = menu.AddComponent<DiscordSidePanel>();
        panel.JoinDiv = new GameObject("Join");
        panel.LoadingDiv = new GameObject("Loading");
        panel.LinkAccountDiv = new GameObject("Link");
        panel.PlayerDiv = new GameObject("Player");
        panel.MainButton = new GameObject("Main").AddComponent<Button>();
        panel.LinkButton = panel.LinkAccountDiv.AddComponent<Button>();
        panel.LinkButton.onClick.AddListener(panel.LinkAccount); // as the scene wires it
        panel.PlayerAvatar = new GameObject("Avatar").AddComponent<Image>();
        panel.PlayerName = new GameObject("Name").AddComponent<TextMeshProUGUI>();
        menu.SetActive(true);
        // Before linking, the panel offers the link section.
        Assert.True(panel.LinkAccountDiv.activeSelf);

        panel.LinkButton.onClick.Invoke();
        RunFrames(5);

        // Both the manager's static flag and the loaded game data must record the link.
        Assert.True(DiscordManager.IsAuthenticated);
        Assert.True(OptionManager.GameDataLoaded.IsDiscordLinked);
        Assert.True(panel.PlayerDiv.activeSelf);
        Assert.False(panel.LinkAccountDiv.activeSelf || panel.LoadingDiv.activeSelf);
        // The expected name is the operating system's user name, as reported by
        // System.Environment.UserName.
        Assert.Equal(System.Environment.UserName, panel.PlayerName.text);
        Assert.Contains("Success auth discord", Log);
    }
}
