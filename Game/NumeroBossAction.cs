/*
 * Runs a boss action as a three-stage state machine driven from Update. Prepare, Execute and
 * Recover each store a stage handler in doAction and zero the stage timer. Each Update first adds
 * NumeroBossController.CustomDeltaTime to that timer and then calls the stored handler. By default
 * each stage moves straight on to the next. Subclasses override the handlers to stay in a stage
 * until the timer passes a threshold. Init must run first so that _bossController is set.
 */
using UnityEngine;
public abstract class NumeroBossAction : MonoBehaviour
{
    [SerializeField]
    protected int _cost = 2;

    protected NumeroBossControllerPhase3 _bossController;
    protected System.Action doAction;
    protected float _timeSinceDoAction;

    public int Cost => _cost;

    public event System.Action<NumeroBossAction> OnRecovered;
    public event System.Action<NumeroBossAction> OnFinished;

    #region Core
    public virtual void Init(NumeroBossControllerPhase3 phaseController)
    {
        _bossController = phaseController;
    }

    public virtual void ResetAction(bool hardReset = false)
    {
        doAction = null;
        _timeSinceDoAction = 0f;
    }

    public virtual void Prepare()
    {
        doAction = DoActionPrepare;
        _timeSinceDoAction = 0f;
    }

    public virtual void Execute()
    {
        doAction = DoActionNormal;
        _timeSinceDoAction = 0f;
    }

    public virtual void Recover()
    {
        doAction = DoActionRecover;
        _timeSinceDoAction = 0f;
    }

    private void Update()
    {
        // The timer keeps growing while doAction is null, but each stage switch resets it, so
        // handlers always read the time since their own stage began.
        _timeSinceDoAction += NumeroBossController.CustomDeltaTime;
        doAction?.Invoke();

    }

    protected virtual void DoActionPrepare() => Execute();

    protected virtual void DoActionNormal() => Recover();

    /// <summary>
    /// Clearing doAction stops further ticks; OnRecovered is raised before OnFinished.
    /// </summary>
    protected virtual void DoActionRecover()
    {
        doAction = null;
        InvokeOnRecovered();

        InvokeOnFinished();
    }

    protected void InvokeOnRecovered() => OnRecovered?.Invoke(this);

    protected void InvokeOnFinished() => OnFinished?.Invoke(this);
    #endregion

}
