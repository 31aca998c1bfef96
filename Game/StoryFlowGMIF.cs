/*
 * Moves the active story progression forward from world completion: completing world 0 requests
 * index 1 and completing world 42 requests index 2. When the active progression has unseen story,
 * the scene for its requested index is stored. CheckCustomSceneToLoad launches that scene under
 * StoryKeys.Main and clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryFlowGMIF : StoryFlowBase
{
    string _customLevelToLoad;
    Dictionary<int, string> _scenesToLoadDico = new Dictionary<int, string>()
    {
        {1, "HUB_Intro_DLC"},
        {2, "HUB_IntroBoss"}
    };

    public StoryFlowGMIF(StoryManager targetManager) : base(targetManager)
    {
        
    }

    protected override void CheckStoryUpdate()
    {
        base.CheckStoryUpdate();

        // The comparison with true treats a missing world (null from the conditional access) as
        // not complete.
        if(GenericSingleton<GameManager>.Instance.LevelPack.GetWorld(0)?.AllLevelComplete() == true)
        {
            GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SafeSetRequestedIndex(1);
        }

        // Checked after world 0, so when both are complete the index ends at 2;
        // SafeSetRequestedIndex never lowers it.
        if (GenericSingleton<GameManager>.Instance.LevelPack.GetWorld(42)?.AllLevelComplete() == true)
        {
            GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SafeSetRequestedIndex(2);
        }

        if (GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().NeedShowStory())
        {
            Debug.Log("Need to show story !");
            // Requested indices without an entry (0, or 3 and above) set the name to null, so
            // nothing launches.
            _scenesToLoadDico.TryGetValue(GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().RequestedIndex, out _customLevelToLoad);
        }
    }


    public override bool CheckCustomSceneToLoad()
    {
        CheckStoryUpdate();

        bool hasOverridenMainScene = false;
        if (!string.IsNullOrWhiteSpace(_customLevelToLoad))
        {
            GenericSingleton<StoryManager>.Instance.GetSpecialStoryLevel(_customLevelToLoad, StoryKeys.Main).Launch(true, false);
            _customLevelToLoad = "";
            hasOverridenMainScene = true;
        }
        return hasOverridenMainScene;
    }
}
