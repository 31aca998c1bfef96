/*
 * Base for scripted story scenes built as numbered phases on ScriptedSequence. Awake applies
 * per-dialog starting-line overrides before the base setup runs. Start can launch either the init
 * phase (-1) or phase 0 directly. The init phase finds the player, fades in once loading ends,
 * aligns the camera and starts the world music, then hands over to the subclass's phase 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class StorySequence : ScriptedSequence
{

    public bool StartOnLoad;

    [Space]
    public int StoryIndex = -1;

    public bool InitPhaseOnStart = true;

    [Space]
    public DialogLine[] DialogLineOverrides;

    protected override void Awake()
    {
        // Slot i only affects Dialogs[i], and a shorter array or a null slot keeps the dialog's
        // own line; with three dialogs and one override, only Dialogs[0] changes.
        for (int i = 0; i < Dialogs.Length; i++)
        {
            if (DialogLineOverrides.Length > i && DialogLineOverrides[i] != null)
            {
                Dialogs[i].StartingLine = DialogLineOverrides[i];
            }
        }

        // Overrides are written before base.Awake, so whatever the base setup does already sees
        // the replaced starting lines.
        base.Awake();
    }

    void Start()
    {
        if (StartOnLoad)
        {
            StartPhase(InitPhaseOnStart ? -1 : 0);
        }
    }

    [ScriptedPhaseAttribute(-1)]
    protected virtual IEnumerator InitPhase()
    {
        // References come from the hub's scene list when a HubManager exists, and otherwise from
        // this sequence's own table. If there is still no player after that, the phase ends and
        // phase 0 never starts.
        if (TargetPlayer == null)
        {
            if (GenericSingleton<HubManager>.IsInstantiated)
            {
                PopulateDynamicReferences(GenericSingleton<HubManager>.Instance.SceneReferences);
            }
            else
            {
                PopulateDynamicReferences(DynamicReferences);
            }
        }

        if (TargetPlayer == null)
            yield break;

        if (TargetPlayer != null)
        {
            TargetPlayer.AllowInput = false;
        }

        AutoFade.YieldFade(0.1f, new WaitUntil(()=> !LoadingInstance.IsLoading), 2, Color.black);
        yield return new WaitForSecondsRealtime(0.1f);

        TargetPlayer.ApplyCameraRotation(LevelManager.Instance.transform.rotation);

        yield return new WaitUntil(() => !LoadingInstance.IsLoading);
        TargetManager.LevelSoundList["world_music"]?.Play();
        TargetManager.LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);
        TargetManager.LevelSoundList["world_music"]?.SetParameter("camera_progress", 1);
        // Player input is still off here, and the subclass phases decide when to give it back.
        StartPhase(0);        
    }

    public void LookAtTargetTimed(Transform target)
    {
        PlayerLookTarget(target, 0.5f, true);
        // Invoke finds the method by name, so the look lasts about 1.5 s before
        // StopPlayerLookTarget releases it.
        Invoke("StopPlayerLookTarget", 1.5f);
    }

    public void LookAtTargetTimed(string refName)
    {
        if(DynamicReferences.ContainsKey(refName))
        {
            PlayerLookTarget(DynamicReferences[refName].GetComponent<Transform>(), 0.5f, true);
            Invoke("StopPlayerLookTarget", 1.5f);
        }
        else
        {
            Debug.LogErrorFormat("No reference with name \"{0}\" found in lookAtTarget", refName);
        }
    }
}
