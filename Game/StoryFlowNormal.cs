/*
 * Ties main-story progress to world unlocks. Construction subscribes to
 * GameManager.OnStarCountChange; each star change scans the pack's worlds for thresholds crossed
 * between the old and new totals, force-unlocks those worlds and feeds their story index into the
 * main progression. CheckStoryUpdate validates the main index, then replays unlocks for every
 * star-unlocked world and raises the matching story progression to the highest unlock index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoryFlowNormal : StoryFlowBase
{
    public StoryFlowNormal(StoryManager targetManager) : base(targetManager)
    {
        GameManager.OnStarCountChange += OnStarCountChange;

    }

    protected virtual void OnStarCountChange(Levelpack levelpackTarget, int beforeStars, int afterStars)
    {
        List<WorldDetail> localWorldList = GenericSingleton<GameManager>.Instance.LevelPack.LocalWorldList;

        var storyProgress = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main);

        if (storyProgress == null)
            return;
        int storyToShow = storyProgress.RequestedIndex;
        // With shown at 7, the candidate becomes 8: for example, requested 7 and a crossed world
        // with index 8 give min(8, 8) = 8, which SafeSetRequestedIndex raises to.
        if (GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).ShownIndex == 7) //Special case where last story message was never shown, when world 4 wasn't yet unlocked
            storyToShow = 8;

        int testIndex = CheckLevelPackForUnlocks(GenericSingleton<GameManager>.Instance.LevelPack, beforeStars, afterStars);

        storyToShow = storyToShow > testIndex ? testIndex : storyToShow;

        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).SafeSetRequestedIndex(storyToShow);


    }

    /// <summary>
    /// Returns the largest StoryIndexOnUnlock of the crossed worlds, or -1. Worlds at 10 stars
    /// (index 3) and 20 stars (index 5), going from 8 to 25 stars, give 5; going from 12 to 15
    /// gives -1.
    /// </summary>
    protected int CheckLevelPackForUnlocks(Levelpack targetPack, int starsBefore, int starsAfter)
    {
        int maxId = -1;

        List<WorldDetail> localWorldList =targetPack.LocalWorldList;
        for (int i = 0; i < localWorldList.Count; i++)
        {
            if (CheckWorldIsUnlocked(localWorldList[i], starsBefore, starsAfter))
            {
                maxId = localWorldList[i].StoryIndexOnUnlock > maxId ? localWorldList[i].StoryIndexOnUnlock : maxId;
            }
        }

        return maxId;
    }

    protected bool CheckWorldIsUnlocked(WorldDetail world, int starsBefore, int starsAfter)
    {
        
        // A world counts only when this change crosses its threshold: at threshold 10, going from
        // 9 to 10 counts, but going from 10 to 12 does not.
        if (world.UnlockStarsThreshold > starsBefore && world.UnlockStarsThreshold <= starsAfter)
        {
            // A newly unlocked world also sets the tutorial phase to 3 and saves; a world that is
            // already unlocked still returns true.
            if(!world.IsUnlocked(true))
            {
                world.ForceUnlockWorld();
                OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
                OptionManager.GameDataLoaded.Save();
            }
            return true;
        }

        return false;
    }

    public void CheckStoryConsistency(Levelpack targetPack)
    {
        // This is a lazy query: Count, the foreach and Last each re-run the filter and the sort
        // below.
        var unlockedWorlds = targetPack.LocalWorldList.Where(a => a != null && a.IsUnlockedWithStars());

        if (unlockedWorlds == null || unlockedWorlds.Count() == 0)
            return;

        // Sorts ascending by story index, so Last yields the world with the highest index.
        unlockedWorlds = unlockedWorlds.OrderBy(a =>
        {
            if(a == null)
            {
                Debug.LogError("World was null when checking storyConsistency");
                return -100;
            }
            else
            {
                return a.StoryIndexOnUnlock;
            }
            
        });

        foreach(var entry in unlockedWorlds)
        {
            // Passing 0 as the earlier total counts every world with a positive threshold up to
            // the pack's current stars; a threshold of 0 never counts because 0 > 0 is false.
            CheckWorldIsUnlocked(entry, 0, targetPack.GetPackStarsUnlocked(false));
        }

        var lastWorldUnlocked = unlockedWorlds.Last();

        // Only logs when the progression is behind; the call below raises it and does nothing
        // otherwise.
        if (GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(lastWorldUnlocked.StoryTagUnlocking).RequestedIndex < lastWorldUnlocked.StoryIndexOnUnlock)
        {
            Debug.LogWarning("Forced unlock story unlock through check =>  " + lastWorldUnlocked.StoryIndexOnUnlock);
        }

        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(lastWorldUnlocked.StoryTagUnlocking).SafeSetRequestedIndex(lastWorldUnlocked.StoryIndexOnUnlock);

    }


    protected override void CheckStoryUpdate()
    {
        base.CheckStoryUpdate();
        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).CheckIndexIsValid();

        CheckStoryConsistency(GenericSingleton<GameManager>.Instance.LevelPack);
    }
}
