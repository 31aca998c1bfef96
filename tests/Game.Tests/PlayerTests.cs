using UnityEngine;
using Xunit;

// The player of a level played from input: the engine moves it by its speed and the ground and hook find the level's colliders.
public class PlayerTests : LevelSceneTest
{
    private readonly Rewired.Player _input = Rewired.ReInput.players.GetPlayer("Player");
    private BoxCollider _floor;

    // Frames, with the ground check's trigger touching the floor while the player's feet are on it, as the physics step reports it.
    private bool Play(System.Func<bool> condition, int frames = 300)
    {
        for (int i = 0; i < frames && !condition(); i++)
        {
            if (_player.transform.position.y - _floor.bounds.max.y <= _player.GroundCheck.GroundDistance) _player.GroundCheck.gameObject.SendMessage("OnTriggerStay", _floor);
            RunFrames(1);
        }
        return condition();
    }

    private void Press(string action)
    {
        _input.SetButton(action, true);
        Play(() => false, 1);
        _input.SetButton(action, false);
        Play(() => false, 1);
    }

    private static T Box<T>(string name, Vector3 position, Vector3 size, bool trigger = false) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        (box.size, box.isTrigger) = (size, trigger);
        T component = go.GetComponent<T>() ?? Add<T>(go);
        go.SetActive(true);
        return component;
    }

    // A level launched, its player falling with the input on.
    void LaunchLevel()
    {
        SO_Level level = Level("a");
        StartManagers(Pack(level));
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
    }

    [Fact]
    public void PlayerFromInput_LandsWalksJumpsAirDashesOnce_IsPulledByTheHookToAWall_AndLeavesNestedGravityZones()
    {
        LaunchLevel();
        // The level's ground and a wall ahead, on the layer the ground check and the hook collide with.
        _floor = Box<BoxCollider>("Floor", new Vector3(0f, -1f, 0f), new Vector3(200f, 1f, 200f));
        _player.GroundCheck.GroundMask = _player.Hook.CollisionMask = LayerMask.GetMask("Default");

        Assert.True(Play(() => _player.ActiveState is PlayerGroundedState));
        Assert.Equal(-0.5f + 1.56f, _player.transform.position.y, 2);

        _input.SetAxis("Move Y", 1f);
        Play(() => false, 30);
        _input.SetAxis("Move Y", 0f);
        Assert.True(_player.transform.position.z > 2f);
        Assert.IsType<PlayerGroundedState>(_player.ActiveState);

        Press("Jump");
        Assert.IsType<PlayerAirborneState>(_player.ActiveState);
        Assert.InRange(_player.RigidbodyRef.velocity.y, 6f, 8f);
        Play(() => _player.RigidbodyRef.velocity.y < 3f);
        Press("AirDash");
        Assert.InRange(_player.RigidbodyRef.velocity.y, 8f, 10f);
        Play(() => _player.RigidbodyRef.velocity.y < 3f);
        Press("AirDash"); // refused: one dash until the player lands
        Assert.True(_player.RigidbodyRef.velocity.y < 3f);
        Assert.True(Play(() => _player.ActiveState is PlayerGroundedState));

        Transform wall = Box<BoxCollider>("Wall", _player.transform.position + new Vector3(0f, 0f, 20f), new Vector3(40f, 40f, 1f)).transform;
        Press("Hook");
        Assert.True(Play(() => _player.Hook.IsLocked, 60));
        float distance = wall.position.z - _player.transform.position.z;
        _input.SetButton("Pull", true);
        Play(() => false, 30);
        _input.SetButton("Pull", false);
        Assert.True(wall.position.z - _player.transform.position.z < distance - 5f);
        // The wall breaks while the hook holds it: the hook lets go and comes back.
        Object.Destroy(wall.gameObject);
        Assert.True(Play(() => _player.Hook.ActiveState == GrapplingHookState.Idle, 60));
        Assert.False(_player.Hook.IsLocked);

        // Zones A, B (upside down) and C entered in turn: leaving C gives back B's gravity, the zone still around the player, then A's.
        Collider hitbox = (Collider)Child(_player, "GravityHitbox", typeof(BoxCollider));
        (hitbox.isTrigger, hitbox.tag) = (true, "GravityHitbox");
        GravityZone[] zones = { Box<GravityZone>("A", Vector3.zero, Vector3.one * 300f, true), Box<GravityZone>("B", Vector3.zero, Vector3.one * 200f, true), Box<GravityZone>("C", Vector3.zero, Vector3.one * 100f, true) };
        zones[1].transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        foreach (GravityZone zone in zones) zone.gameObject.SendMessage("OnTriggerEnter", hitbox);
        Assert.Equal(zones[2].GravityModifier, _player.PlayerData._gravityModifier);
        zones[2].gameObject.SendMessage("OnTriggerExit", hitbox);
        Assert.Equal(zones[1].GravityModifier, _player.PlayerData._gravityModifier);
        Assert.True(zones[1].GravityModifier.y > 0.99f);
        zones[1].gameObject.SendMessage("OnTriggerExit", hitbox);
        Assert.Equal(zones[0].GravityModifier, _player.PlayerData._gravityModifier);
    }

    // Held by a scripted sequence, as the story and the tutorial hold the player, it does not walk.
    [Fact]
    public void PlayerHeldByAScriptedSequence_DoesNotWalk()
    {
        LaunchLevel();
        _floor = Box<BoxCollider>("Floor", new Vector3(0f, -1f, 0f), new Vector3(200f, 1f, 200f));
        _player.GroundCheck.GroundMask = LayerMask.GetMask("Default");
        Assert.True(Play(() => _player.ActiveState is PlayerGroundedState));
        _player.AllowMovement = false;
        Vector3 held = _player.transform.position;
        _input.SetAxis("Move Y", 1f);
        Play(() => false, 30);
        _input.SetAxis("Move Y", 0f);
        Assert.Equal(held.z, _player.transform.position.z, 2);
    }

    // Falling past the lockout that leaving the ground starts, the player holding Jump beside a wall rides it.
    [Fact]
    public void PlayerHoldingJumpBesideAWall_RidesItOnceTheLockoutIsOver()
    {
        LaunchLevel();
        _player.WallRideColliders = new[] { (CapsuleCollider)Child(_player, "Side", typeof(CapsuleCollider)) };
        _player.VaultLayerMask = LayerMask.GetMask("Default");
        RunFrames(30);
        Box<CubeMaterial>("Wall", _player.transform.position + new Vector3(0.5f, 0f, 0f), new Vector3(0.5f, 40f, 40f));
        _input.SetButton("Jump", true);
        bool rides = RunUntil(() => _player.ActiveState is PlayerWallRideState, 10);
        _input.SetButton("Jump", false);
        Assert.True(rides);
    }

    // Two of the level's propulsion zones: the player held in one, as the physics step reports it, sees that zone's vignette, which the idle zone leaves alone.
    [Fact]
    public void PlayerHeldInOneOfTwoPropulsionZones_SeesThatZonesVignette()
    {
        LaunchLevel();
        PropulsionZone[] zones = { Box<PropulsionZone>("Zone", Vector3.zero, new Vector3(4f, 40f, 4f), true), Box<PropulsionZone>("Idle Zone", new Vector3(0f, 0f, 60f), new Vector3(4f, 40f, 4f), true) };
        Collider body = _player.GetComponent<Collider>();
        for (int i = 0; i < 30; i++)
        {
            zones[0].gameObject.SendMessage("OnTriggerStay", body);
            RunFrames(1);
        }
        Assert.Equal(zones[0].VignetteEffect, _player.PropulsionZoneEffect.DistanceMultiplier, 2);
    }
}
