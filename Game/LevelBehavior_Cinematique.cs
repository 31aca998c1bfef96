/*
 * Plays the level music with pausing disabled and swaps in intro and loop-start coroutines that
 * end at once.
 */
using System.Collections;
using UnityEngine;

public class LevelBehavior_Cinematique : ALevelBehavior
{
    public LevelBehavior_Cinematique(LevelManager parentManager) : base(parentManager)
    {
    }

    public override void Init()
    {
        base.Init();

        PauseManager.CanPause = false;

        LevelSoundList["world_music"]?.Play();
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        yield break;
    }

    protected override IEnumerator EntryCoroutine()
    {
        yield break;
    }
}
