/*
 * Adds a second progression under StoryKeys.DLC_01 on top of the main-story flow. Star changes
 * feed DLC packs into the DLC progression. Story checks reconcile the main and DLC progressions,
 * then pick a scene name keyed by the DLC requested index. CheckCustomSceneToLoad runs that check,
 * launches the chosen scene as a special story level and clears the name.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryFlowDLC : StoryFlowNormal
{
    string _customLevelToLoad;
    /// <summary>
    /// Maps the DLC requested index to a scene; for an index with no entry, TryGetValue sets
    /// _customLevelToLoad to null, which CheckCustomSceneToLoad treats as nothing to launch.
    /// </summary>
    Dictionary<int, string> _scenesToLoadDico = new Dictionary<int, string>()
    {
        {0, "HUB_Intro_DLC"},
        {1, "HUB_IntroBoss"},
        {2, "Scene_Ending"},
    };

    public StoryFlowDLC(StoryManager targetManager) : base(targetManager)
    {

    }

    protected override void OnStarCountChange(Levelpack levelpackTarget, int beforeStars, int afterStars)
    {
        base.OnStarCountChange(levelpackTarget, beforeStars, afterStars);
        var mainProgression = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main);
        var dlcProgression = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.DLC_01);

        if (levelpackTarget.PackTag == StoryKeys.DLC_01)
        {
            int myIndex = dlcProgression.RequestedIndex;
            // Gives the highest StoryIndexOnUnlock among the pack's worlds whose threshold was
            // crossed by this change, or -1 when none was.
            int unlockIndex = CheckLevelPackForUnlocks(levelpackTarget, beforeStars, afterStars);

            myIndex = myIndex > unlockIndex ? unlockIndex : myIndex;
            dlcProgression.SafeSetRequestedIndex(myIndex);
        }
        
    }

    protected override void CheckStoryUpdate()
    {
        base.CheckStoryUpdate();
        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.DLC_01).CheckIndexIsValid();


        var mainStory = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main);
        var secondStoryStory = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.DLC_01);


        // Once the main story has reached 8, the DLC has never been shown (-1) and the tutorial
        // phase is at least 3, main is set to 8/8 and DLC is raised to 0; NeedShowStory then
        // reports it because 0 > -1.
        if (mainStory.RequestedIndex >= 8 && secondStoryStory.ShownIndex == -1 && OptionManager.GameDataLoaded.TutorialPhaseDone >= 3)
        {
            // Sets both values directly rather than only raising them, so a main requested index
            // above 8 is brought back to 8.
            mainStory.SetStoryRequestedNShown(8, 8);
            secondStoryStory.SafeSetRequestedIndex(0);
        }

        // Keeps the main story at 8/8 whenever the DLC has already reached index 1.
        if(secondStoryStory.RequestedIndex == 1 && mainStory.RequestedIndex < 8)
        {
            mainStory.SetStoryRequestedNShown(8, 8);
        }


        if(secondStoryStory.NeedShowStory())
        {
            Debug.Log("Need to show DLC story because => " + secondStoryStory.RequestedIndex + " / " + secondStoryStory.ShownIndex);
            // Runs only when the DLC has unseen story; for example, requested 0 with shown -1
            // selects "HUB_Intro_DLC".
            _scenesToLoadDico.TryGetValue(secondStoryStory.RequestedIndex, out _customLevelToLoad);
        }
    }

    public override bool CheckCustomSceneToLoad()
    {
        CheckStoryUpdate();

        bool hasOverridenMainScene = false;
        if (!string.IsNullOrWhiteSpace(_customLevelToLoad))
        {
            GenericSingleton<StoryManager>.Instance.GetSpecialStoryLevel(_customLevelToLoad, StoryKeys.DLC_01).Launch(true, false);
            // Clearing the name means only a later story check can select a scene again.
            _customLevelToLoad = "";
            hasOverridenMainScene = true;
        }
        return hasOverridenMainScene;
    }
}
