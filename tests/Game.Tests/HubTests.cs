/*
 * Starts the managers with a four-level world and a story list holding only the intro sequence,
 * enters the hub, and checks that the intro plays its dialog and then gives way to the default hub
 * sequence. Tutorial phase 3 and the story progress must be saved to disk, and pausing allowed
 * again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class HubTests : SceneTest
{
    [Fact]
    public void FirstEntry_PlaysTheIntroStory_ThenTheDefaultSequence_WhichEndsTheTutorialAndSavesIt()
    {
        // Four levels so that the check on the level at index 3 has a target.
        SO_Level[] levels = new SO_Level[4];
        for (int i = 0; i < levels.Length; i++) levels[i] = ScriptableObject.CreateInstance<SO_Level>();
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, levels));
        StorySequence_00 intro = Sequence<StorySequence_00>(Prefabs);
        intro.StoryIndex = 0;
        Set(intro, "Dialogs", new[] { Dialog(intro, Line("Welcome")) });
        StorySequences_SO stories = ScriptableObject.CreateInstance<StorySequences_SO>();
        stories.AllSequences = new List<StorySequence> { intro };
        StartManagers(pack, stories);

        StartHub();
        StorySequence_00 played = Spawned<StorySequence_00>();
        // Entering the hub leaves the level at index 3 of world 0 unlocked.
        Assert.True(pack.GetWorld(0).GetLevel(3).SerializedData.IsUnlocked);
        // Waits up to the default 600 frames for the intro to finish and set tutorial phase 3.
        Assert.True(RunUntil(() => OptionManager.GameDataLoaded.TutorialPhaseDone == 3));
        Assert.Equal("Welcome", played.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.NotNull(Object.FindObjectOfType<DefaultHubSequence>());
        // Read back from disk, not memory, so the tutorial phase and story index must actually
        // have been saved.
        GameData saved = SaveLoadManager.LoadGameDataFromDisk();
        Assert.Equal(3, saved.TutorialPhaseDone);
        // Shown index 0 is the intro's StoryIndex, recorded under the main story.
        Assert.Equal(0, saved.StoryProgression.GetStory(StoryKeys.Main).ShownIndex);
        Assert.True(PauseManager.CanPause);
    }
}
