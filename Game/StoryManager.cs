/*
 * Chooses which story sequence, special level or custom scene to use, based on story progress
 * stored in the loaded game data. Start waits for the option and game managers and their data,
 * rebuilds a progression from the save when none exists, then picks a DLC or normal story flow and
 * fires CheckStoryUpdate. Lookups go from a StoryKeys tag to its StorySequences_SO in AllStories
 * and to its progress entry, falling back to DefaultIntro.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoryManager : GenericSingleton<StoryManager>
{
    public static Dictionary<string, GameObject> SpeakerDico = new Dictionary<string, GameObject>();

    /// <summary>
    /// Chooses the progression entry that GetActiveStoryProgression returns.
    /// </summary>
    [SerializeField]
    private StoryKeys ActiveStoryString = StoryKeys.Main;

    public static GameObject TryGetSpeakerRef(string speakerName)
    {
        GameObject returnValue;
        // An unknown name returns null because TryGetValue leaves the out value at its default; a
        // null name throws ArgumentNullException.
        SpeakerDico.TryGetValue(speakerName, out returnValue);
        return returnValue;
    }

    [SerializeField]
    StorySequence DefaultIntro;
    [SerializeField]
    List<StorySequences_SO> AllStories;
    /// <summary>
    /// Stays null until Start finishes, so CheckCustomSceneToLoad returns false before then.
    /// </summary>
    StoryFlowBase ActiveStoryFlow = null;

    protected override void Init()
    {
        base.Init();
    }

    void InitStoryFlow()
    {
        if (BundleManager.HasDLC("dlc_01"))
        {
            ActiveStoryFlow = new StoryFlowDLC(this);
        }
        else
        {
            ActiveStoryFlow = new StoryFlowNormal(this);
        }

        Debug.Log("Active story is => " + ActiveStoryFlow.GetType());
        Debug.Log("Main story start is => " + GetActiveStoryProgression());
        CheckStory();
    }

    public static Action<StoryProgressData> OnStoryUpdated;
    public static Action CheckStoryUpdate;

    public static void CheckStory()
    {
        CheckStoryUpdate?.Invoke();
    }

    IEnumerator Start()
    {
        
        yield return new WaitForManager<OptionManager>();
        yield return new WaitForManager<GameManager>();

        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);
        yield return new WaitUntil(() => GenericSingleton<GameManager>.Instance.LevelPack.IsLoaded);

        // A save without story progression gets a fresh one built from the rest of the loaded
        // data, so later progression lookups have an object to read.
        if (OptionManager.GameDataLoaded.StoryProgression == null)
        {
            Debug.Log("Story progression was null, resetting");
            OptionManager.GameDataLoaded.StoryProgression = new StoryProgressObj();
            OptionManager.GameDataLoaded.StoryProgression.InitFromData(OptionManager.GameDataLoaded);
        }
        
        InitStoryFlow();
    }

    StorySequences_SO GetStorySo(StoryKeys storyTag = StoryKeys.Main)
    {
        // Returns the first entry with a matching Tag, or null when none matches.
        return AllStories.Find(a => a.Tag == storyTag);
    }

    public SO_Level GetSpecialStoryLevel(string levelName, StoryKeys storyTag = StoryKeys.Main)
    {
        return GetStorySo(storyTag)?.SpecialLevels.Find(a => a.SceneLevel.SceneName == levelName);
    }

    public StorySequence GetStorySequenceToSpawn(StoryKeys storyTag = StoryKeys.Main)
    {
        if (!GetTargetStoryProgression(storyTag).NeedShowStory())
        {
            return DefaultIntro;
        }

        // For example, RequestedIndex 2 spawns the sequence whose StoryIndex is 2; when no
        // sequence has that index, DefaultIntro is used.
        return GetStorySo(storyTag).AllSequences.Find(a => a.StoryIndex == GetTargetStoryProgression(storyTag).RequestedIndex) ?? DefaultIntro;
    }

    public bool AnyStoryNeedDisplay()
    {
        // Checks every stored story, not only the active one.
        return OptionManager.GameDataLoaded.StoryProgression.NeedToDisplayAnyStory();
    }

    public StoryProgressData GetActiveStoryProgression()
    {
        return GetTargetStoryProgression(ActiveStoryString);
    }

    public StoryProgressData GetTargetStoryProgression(StoryKeys storyTag)
    {
        return OptionManager.GameDataLoaded.StoryProgression.GetStory(storyTag);
    }

    // return false if using default scene load
    public bool CheckCustomSceneToLoad()
    {
        return ActiveStoryFlow?.CheckCustomSceneToLoad() ?? false;
    }
}
