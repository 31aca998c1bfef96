/*
 * Trailer helper for a drone shot. Keypad numbers start phases, and phase 1 plays the scene
 * animator with the drone talking and the camera on it for about 2 s. A level restart resets the
 * drone and the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerGoFastScripting : Tutorial_sequence
{
    private void Start()
    {
        // Removing before adding keeps exactly one registration on this static event.
        LevelManager.OnLevelRestart -= OnRestart;
        LevelManager.OnLevelRestart += OnRestart;
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into a destroyed object.
        LevelManager.OnLevelRestart -= OnRestart;
    }

    void OnRestart()
    {
        DronRef.StopLookAt();
        DronRef.ForceTalking(0);
        DronRef.SetFacialExpression(FacialExpression.Neutral);
        GetComponent<Animator>().SetTrigger("Reset");
    }

    // Update is called once per frame
    protected override void Update ()
    {
        base.Update();

        for (int i = 0; i < 10; i++)
        {
            if (Input.GetKeyDown(i.ToString("[0]")))
            {
                StartPhase(i);
            }
        }
    }

    [ScriptedPhaseAttribute(0)]
    IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return null;    
    }

    [ScriptedPhaseAttribute(1)]
    IEnumerator PhaseCoroutine_01()
    {
        GetComponent<Animator>().SetTrigger("Go");
        DronRef.ForceTalking(1);
        yield return new WaitForSecondsRealtime(1f);
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);
        yield return new WaitForSecondsRealtime(1f);

        DronRef.ForceTalking(0);
        StopPlayerLookTarget();
    }
}
