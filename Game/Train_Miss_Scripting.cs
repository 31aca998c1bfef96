using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Train_Miss_Scripting : Tutorial_sequence
{
    public Transform Train = default;
    public Animator TrainAnimator = null;


    [ScriptedPhase(1)]
    IEnumerator PhaseCoroutine_01()
    {
        // Make the player and the dron look at each other
        PlayerLookTarget(DronRef.Body, 0.5f, true);

        TargetPlayer.AllowInput = false;

        // wait a little
        yield return new WaitForSeconds(0.2f);

        // Launch the dialog
        Dialogs[0].LaunchDialog();


        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        base.StartCoroutine(MiniDelayTrain());

        // wait for complete
        yield return new WaitUntil(() => HasMadeProgress);

        // wait a little
        yield return new WaitForSeconds(0.2f);

        StopPlayerLookTarget();
        PlayerLookTarget(Train, 6f, true);

        yield return new WaitForSeconds(0.2f);

        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        // left the player move
        TargetPlayer.AllowInput = true;

        yield return new WaitForSeconds(0.75f);

        yield return new WaitForSecondsRealtime(0.5f);

        StopPlayerLookTarget();
    }
    IEnumerator MiniDelayTrain()
    {
        yield return new WaitForSeconds(1.5f);

        TrainAnimator.SetTrigger("Go");
    }
}
