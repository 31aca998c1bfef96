/*
 * Checks that the SteamVR plug-in's pre-initialisation fills SteamVR_Input's static lists with the
 * game's two action sets and their actions, in order and each under its own path, reading the
 * lists by set, by action type and by path.
 */
using System.Linq;
using Valve.VR;
using Xunit;

public class SteamVRBindingsTests
{
    // The SteamVR plug-in pre-initialises the game's bindings: both action sets and their actions are registered by path.
    [Fact]
    public void PreInitialize_RegistersBothActionSetsAndTheirActionsUnderTheirPaths()
    {
        SteamVR_Actions.PreInitialize();

        Assert.Equal(new[] { "/actions/default", "/actions/Cyber_Hook" }, SteamVR_Input.actionSets.Select(set => set.fullPath));
        // The registered sets are the very objects of the generated SteamVR_Actions fields, with
        // default first and Cyber_Hook second.
        Assert.Same(SteamVR_Actions._default, SteamVR_Input.actionSets[0]);
        Assert.Same(SteamVR_Actions.Cyber_Hook, SteamVR_Input.actionSets[1]);
        Assert.Equal(19, SteamVR_Input.actions.Length);
        // Nineteen distinct paths among nineteen actions means that no two actions share a path.
        Assert.Equal(19, SteamVR_Input.actions.Select(action => action.fullPath).Distinct().Count());
        Assert.Contains(SteamVR_Actions.cyber_Hook_Shoot_Hook, SteamVR_Input.actionsBoolean);
        Assert.Equal("/actions/Cyber_Hook/in/Shoot Hook", SteamVR_Actions.cyber_Hook_Shoot_Hook.fullPath);
        // Single also proves that exactly one Vector2 action is registered.
        Assert.Equal("/actions/Cyber_Hook/in/Movement Direction", SteamVR_Input.actionsVector2.Single().fullPath);
        Assert.Equal("/actions/default/out/Haptic", SteamVR_Input.actionsOut.Cast<SteamVR_Action>().Single().fullPath);
        Assert.Equal(new[] { "/actions/default/in/Pose", "/actions/Cyber_Hook/in/Head" }, SteamVR_Input.actionsPose.Select(pose => pose.fullPath));
    }
}
