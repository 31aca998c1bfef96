/*
 * Base story flow: construction subscribes CheckStoryUpdate to StoryManager's static event, and
 * subclasses override both hooks.
 */
using UnityEngine;

public class StoryFlowBase
{
    public StoryFlowBase(StoryManager targetManager)
    {
        StoryManager.CheckStoryUpdate += CheckStoryUpdate;
    }

    protected virtual void CheckStoryUpdate()
    {

    }

    public virtual bool CheckCustomSceneToLoad() { return false; }
}
