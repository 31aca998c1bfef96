/*
 * Trailer helper that sets drone poses on keypress. Number keys start the matching phase. Phase 0
 * sets a judging look, phase 1 toggles talking, and phase 2 returns the drone to neutral.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerDronJudging : Tutorial_sequence
{
    private bool toggle;
    // Update is called once per frame
    protected override void Update ()
    {
        base.Update();

        for (int i = 0; i < 10; i++)
        {
            // i.ToString("[0]") gives names such as "[3]", Unity's key names for the numeric
            // keypad, so keypad 0 to 9 start phases 0 to 9.
            if (Input.GetKeyDown(i.ToString("[0]")))
            {
                StartPhase(i);
            }
        }
    }

    void Start()
    {
        ConsoleV.ActiveCheats.ShowSpecialAnimations = true;
    }

    [ScriptedPhaseAttribute(0)]
    IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);
        DronRef.SetFacialExpression(FacialExpression.Judging);
        yield return null;    
    }

    [ScriptedPhaseAttribute(1)]
    IEnumerator PhaseCoroutine_01()
    {
        toggle = !toggle;
        DronRef.ForceTalking(toggle ? 1 : 0);
        yield return null;
    }

    [ScriptedPhaseAttribute(2)]
    IEnumerator PhaseCoroutine_02()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);
        DronRef.SetFacialExpression(FacialExpression.Neutral);
        yield return null;
    }
}
