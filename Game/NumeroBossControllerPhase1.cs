/*
 * Runs the first boss phase as three rounds keyed on a float health that starts at 3, each round
 * being one invoking state chosen from the current health. When an invoking state reports its
 * crystal destroyed, the controller plays a hurt cinematic or, on the last point, starts the
 * transition out. EndHurtCinematic then hooks the crystal and cinematic events onto the next
 * invoking state and enters it. Pausing is blocked from crystal destruction until a cinematic ends
 * with health left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossControllerPhase1 : NumeroBossController
{
    /// <summary>
    /// Starting value for _health; with it at 3, health 3, 2 and 1 map to invoking states 1, 2 and
    /// 3.
    /// </summary>
    private int _maxHealth = 3;

    [SerializeField]
    private Animator _hurtCinematicAnimator;

    public System.Action<Transform> OnInvokeCrystal;

    public bool HasSpawnFirstCrystal { get { return _hasSpawnFirstCrystal; } }

    private Coroutine _spawnCrystalCoroutine;

    private Vector3 particleStart;

    private float _health;

    private bool _hasSpawnFirstCrystal;

    protected override IEnumerator Init()
    {
        _health = _maxHealth;

        _hurtCinematicAnimator.gameObject.SetActive(false);
        AnimatorBoss.SetBool("Phase_1", true);
        AnimatorBoss.SetBool("Phase_2", false);
        yield return base.Init();
        // The event hooks are attached only after the base initialisation coroutine has finished.
        GetState<NumeroBossInvoking1State>().OnCrystalDestroyed += InvokingState_OnCrystalDestroyed;
        GetState<NumeroBossInvoking1State>().OnEndSpawnCinematic += InvokingState_OnEndSpawnCinematic;
    }

    public override void ResetBoss(bool hardReset = false)
    {
        // A hard reset rebuilds the round cycle in place: animator reset, all three invoking
        // states reset, the first state's events hooked again and health refilled. A soft reset is
        // left to the base controller.
        if (hardReset)
        {
            AnimatorBoss.SetTrigger("Reset");
            GetState<NumeroBossInvoking1State>().ResetState();
            GetState<NumeroBossInvoking2State>().ResetState();
            GetState<NumeroBossInvoking3State>().ResetState();
            GetState<NumeroBossInvoking1State>().OnCrystalDestroyed += InvokingState_OnCrystalDestroyed;
            GetState<NumeroBossInvoking1State>().OnEndSpawnCinematic += InvokingState_OnEndSpawnCinematic;
            _hasSpawnFirstCrystal = false;
            _health = _maxHealth;
        }
        else
            base.ResetBoss(hardReset);
    }

    public override void SetSecondState()
    {
        if(ForceTransition)
        {
            StartTransition();
            return;
        }

        // Health is compared as exact floats, so any value other than 3, 2 or 1 leaves the state
        // unchanged.
        switch (_health)
        {
            case 3f:
                ChangeState<NumeroBossInvoking1State>();
                break;

            case 2f:
                ChangeState<NumeroBossInvoking2State>();
                break;

            case 1f:
                ChangeState<NumeroBossInvoking3State>();
                break;

            default:
                break;
        }

    }

    private void Debug()
    {
        Invoke("InvokeOnEndPhase", 5f);
    }


    public void SpawnFirstCrystal()
    {
        ChangeState<NumeroBossInvoking1State>();
        PlayerRef.ChangeState<PlayerFrozenState>();
    }


    /// <summary>
    /// Waits 0.2 s and starts a fade. About 0.25 s later, under the fade, it stops time warp,
    /// switches the player cameras off, freezes the player and plays the clip for the current
    /// round.
    /// </summary>
    private IEnumerator StartHurtCinematic()
    {
        PlayerRef.AllowInput = false;

        yield return new WaitForSeconds(0.2f);
        AutoFade.StartFade(0.2f, 0.1f, 0.2f);

        yield return new WaitForSeconds(0.25f);
        
        PlayerRef.ForceTimeWarpStop();
        PlayerRef.SetAllCameraEnabled(false);
        PlayerRef.ChangeState<PlayerFrozenState>();
        _hurtCinematicAnimator.gameObject.SetActive(true);
        // Example: at full health 3 the trigger is Hurt1, and at health 2 it is Hurt2.
        _hurtCinematicAnimator.SetTrigger("Hurt" + (_maxHealth - _health + 1));
    }

    protected override void OnHurtCallBack()
    {
        // Health is decremented before the check, so a call at 0 drops it to -1 and returns
        // without the base hurt handling.
        if ((_health -= 1) < 0)
            return;

        base.OnHurtCallBack();
    }

    private void InvokingState_OnCrystalDestroyed()
    {
        PauseManager.CanPause = false;

        // With more than one point left the hurt cinematic plays; on the last point the phase goes
        // straight to the transition.
        if (_health > 1)
            StartCoroutine(StartHurtCinematic());
        else
            StartTransition();
    }

    private void InvokingState_OnEndSpawnCinematic()
    {
        _hasSpawnFirstCrystal = true;
        InvokeOnEndCinematic();
    }

    public void EndHurtCinematic()
    {
        _hurtCinematicAnimator.gameObject.SetActive(false);
        // Health 0 ends the phase. Health 1 or 2 first attaches this controller's handlers to
        // invoking state 3 or 2 and then enters it, so the next destroyed crystal is reported
        // here.
        switch (_health)
        {
            case 0f:
                StartTransition();
                break;

            case 1f:
                NumeroBossInvokingState _castedState = GetState<NumeroBossInvoking3State>();
                _castedState.OnCrystalDestroyed += InvokingState_OnCrystalDestroyed;
                _castedState.OnEndSpawnCinematic += InvokingState_OnEndSpawnCinematic;
                ChangeState(_castedState);
                break;

            case 2f:
                _castedState = GetState<NumeroBossInvoking2State>();
                _castedState.OnCrystalDestroyed += InvokingState_OnCrystalDestroyed;
                _castedState.OnEndSpawnCinematic += InvokingState_OnEndSpawnCinematic;
                ChangeState(_castedState);
                break;

            default:
                break;
        }

        if (_health > 0)
            PauseManager.CanPause = true;
    }
}
