using System.Linq;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Infinite mode: the level scene with its infinite manager, patterns and wall as the scene holds them; sections made ahead
// as the player advances, the passed ones removed behind the wall, and the wall reaching the player ends the run with its time.
public class InfiniteTests : LevelSceneTest
{
    private LevelPattern _start;
    private InfiniteWall _wall;

    public InfiniteTests() => SceneManager.sceneLoaded += AddInfinite;

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= AddInfinite;
        base.Dispose();
    }

    // A section: its entry box and its one end 50 m ahead, with the spline the wall follows from the section's start to that end.
    private static LevelPattern Section(string name, Transform parent)
    {
        BoxCollider box = (BoxCollider)Child(parent, name, typeof(BoxCollider));
        box.isTrigger = true;
        box.center = new Vector3(0f, 0f, 25f);
        box.size = new Vector3(20f, 20f, 50f);
        Transform end = Child(Child(box, "Ends", typeof(Transform)), "End", typeof(Transform)).transform;
        end.localPosition = new Vector3(0f, 0f, 50f);
        CurvySpline spline = (CurvySpline)Child(end, "Spline", typeof(CurvySpline));
        spline.transform.localPosition = new Vector3(0f, 0f, -50f);
        spline.Add();
        spline.Add().SetLocalPosition(end.localPosition);
        return Set(box.gameObject.AddComponent<LevelPattern>(), "_endsContainer", end.parent);
    }

    // The level scene's infinite part, built inactive and switched on once its references are set.
    private void AddInfinite(Scene scene, LoadSceneMode mode)
    {
        if (!scene.name.StartsWith("Level_")) return;
        _level.DefaultLevelBehavior = new TextAsset("") { name = nameof(LevelBehavior_Infinite) };
        Transform root = Child(_level, "Infinite", typeof(Transform)).transform;
        root.gameObject.SetActive(false);
        Transform prefabs = Child(_level, "Prefabs", typeof(Transform)).transform; // the patterns' prefabs, which the manager instantiates
        prefabs.gameObject.SetActive(false);
        SO_PatternList list = ScriptableObject.CreateInstance<SO_PatternList>();
        list.Patterns = Enumerable.Range(0, 3).Select(i => Section("Pattern " + i, prefabs)).ToList();
        _start = Section("Start", root);

        _wall = (InfiniteWall)Child(root, "Wall", typeof(Rigidbody), typeof(Animator), typeof(BoxCollider), typeof(KillZone), typeof(InfiniteWall));
        _wall.GetComponent<BoxCollider>().size = new Vector3(20f, 20f, 2f);
        Transform spawn = Child(root, "Wall Spawn", typeof(Transform)).transform;
        spawn.position = _wall.transform.position = new Vector3(0f, 0f, -10f);
        Set(_wall, "_spawnPoint", spawn);
        Set(_wall, "_startSpline", _start.GetComponentInChildren<CurvySpline>(true));
        Set(_wall, "_rigidBody", _wall.GetComponent<Rigidbody>());
        Set(_wall, "_animator", _wall.GetComponent<Animator>());
        Set(_wall, "_speed", AnimationCurve.Linear(0f, 25f, 60f, 25f));
        Set(_wall, "destructionParticles", Child(root, "Destruction", typeof(ParticleSystem)));
        _wall.gameObject.SetActive(false); // shown by the intro

        InfiniteManager manager = root.gameObject.AddComponent<InfiniteManager>();
        Set(manager, "_patternsSO", list);
        Set(manager, "_playerStart", _level.SpawnPoint);
        Set(manager, "_startPattern", _start);
        Set(manager, "_wall", _wall);
        root.gameObject.SetActive(true);
    }

    private LevelPattern[] Sections() => Object.FindObjectsOfType<LevelPattern>().Where(p => p != _start).OrderBy(p => p.transform.position.z).ToArray();

    [Fact]
    public void InfiniteRun_MakesSectionsAheadOfThePlayer_RemovesThePassedOnes_AndTheWallReachingThePlayerEndsTheRun()
    {
        SO_Level level = Level("a");
        StartManagers(Pack(level));
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        RunFrames(60); // the start's two sections are made a second apart
        Assert.Equal(new[] { 50f, 100f }, Sections().Select(s => s.transform.position.z));

        // The player runs into each section in turn: entering it makes one more at the far end.
        LevelPattern first = Sections()[0];
        for (int i = 0; i < 2; i++)
        {
            LevelPattern section = Sections()[i];
            _player.transform.position = section.transform.position + new Vector3(0f, 2f, 25f);
            section.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
            Assert.Equal(new[] { 50f, 100f, 150f, 200f }.Take(3 + i), Sections().Select(s => s.transform.position.z));
        }

        // The wall, woken after its delay, follows the sections' path: the section it has passed is removed (the player held in place, as their rigidbody might move them).
        Vector3 at = _player.transform.position;
        Assert.True(RunUntil(() => { _player.transform.position = at; return first == null; }, 900));
        Assert.Equal(new[] { 100f, 150f, 200f }, Sections().Select(s => s.transform.position.z));

        // The player turns back into the wall: at their contact, its kill zone ends the run, and the victory screen shows its time.
        Collider wall = _wall.GetComponent<Collider>();
        Assert.True(RunUntil(() => { _player.transform.position = at -= Vector3.forward; return Vector3.Distance(wall.ClosestPointOnBounds(at), at) < 1f; }));
        float time = InfiniteManager.InfiniteTime;
        _wall.gameObject.SendMessage("OnTriggerStay", _player.GetComponent<Collider>());
        Assert.True(RunUntil(() => Animate(() => PauseManager.Instance.VictoryIsOpen)));
        Assert.Equal(time, _level.TimeSinceStart);
        Assert.Equal(time, _level.LevelDataSO.SerializedData.BestTime);
        Assert.Equal(time, _level.LevelDataSO.SerializedData.GetLastReplay().FinalTime);
        RunFrames(1);
        Assert.Empty(Sections());
    }
}
