/*
 * Follows a story from earned stars to the hub: unlocking a level with a time makes the locked
 * world request its story, the story manager picks that sequence, and the hub spawns it, shows its
 * dialog line and saves it as shown.
 */
using UnityEngine;
using Xunit;

public class StoryTests : SceneTest
{
    [Fact]
    public void StarsUnlockingAWorld_RequestItsStory_WhichTheHubPlaysWithItsDialog_AndSavesAsShown()
    {
        SO_Level first = Level("a");
        first.IsAlwaysUnlocked = true;
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { first }));
        // The second world needs three stars and requests story index 1 when it opens, which
        // matches the index of the sequence below.
        pack.LocalWorldList.Add(new WorldDetail(1, new[] { Level("b") }) { UnlockStarsThreshold = 3, StoryIndexOnUnlock = 1 });
        StorySequence_Default story = Sequence<StorySequence_Default>(Prefabs);
        story.StoryIndex = 1;
        Set(story, "Dialogs", new[] { Dialog(story, Line("World two is open")) });
        StorySequences_SO stories = ScriptableObject.CreateInstance<StorySequences_SO>();
        stories.AllSequences = new System.Collections.Generic.List<StorySequence> { story };
        StartManagers(pack, stories);
        // The unlock below happens only once StoryManager has set CheckStoryUpdate.
        Assert.True(RunUntil(() => StoryManager.CheckStoryUpdate != null));

        // A time of 25 earns enough stars to reach the threshold of 3, so the requested index
        // turns to 1.
        pack.GetLevelFromID("a").SerializedData.ProcessUnlock(25f);
        StoryProgressData progress = StoryManager.Instance.GetActiveStoryProgression();
        Assert.Equal(1, progress.RequestedIndex);
        Assert.Same(story, StoryManager.Instance.GetStorySequenceToSpawn());

        StartHub();
        StorySequence_Default played = Spawned<StorySequence_Default>();
        Assert.True(RunUntil(() => Object.FindObjectOfType<DefaultHubSequence>() != null));
        Assert.Equal("World two is open", played.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(1, progress.ShownIndex);
        // The strings are compared because the data reloaded from disk is a separate object.
        Assert.Equal(progress.ToString(), SaveLoadManager.LoadGameDataFromDisk().StoryProgression.GetStory(StoryKeys.Main).ToString());
    }
}
