/*
 * Starts every pattern laser at once after _prepareOffset seconds of preparation, counts those
 * still running, and recovers when the last one reports finished; recovery then waits
 * _recoverOffset.
 */
using UnityEngine;

public class NumeroBossLaserPatternAction : NumeroBossAction
{
    [SerializeField] float _prepareOffset = 1;
    [SerializeField] float _recoverOffset = 1;
    [SerializeField] private NumeroBossPatternLaser[] _lasers;

    int _nWaiting;

    public override void ResetAction(bool hardReset = false)
    {
        base.ResetAction(hardReset);
        for (int i = _lasers.Length - 1; i >= 0; i--)
        {
            // Unsubscribing first means a restart does not subscribe twice.
            _lasers[i].OnFinished -= NumeroBossLaserPatternAction_OnFinished;
            _lasers[i].ResetLaser();
        }

        _nWaiting = 0;
    }

    protected override void DoActionPrepare()
    {
        if (_timeSinceDoAction >= _prepareOffset)
        {
            doAction = null;
            StartLaserPattern();
        }
    }

    protected override void DoActionRecover()
    {
        if (_timeSinceDoAction >= _recoverOffset)
            base.DoActionRecover();
    }

    private void StartLaserPattern()
    {
        // Set before any laser starts, so a laser finishing inside StartPattern still counts down
        // from the full total.
        _nWaiting = _lasers.Length;
        for (int i = _nWaiting - 1; i >= 0; i--)
        {
            _lasers[i].OnFinished += NumeroBossLaserPatternAction_OnFinished;
            _lasers[i].StartPattern();
        }
    }

    private void NumeroBossLaserPatternAction_OnFinished(NumeroBossPatternLaser laser)
    {
        // Each laser unsubscribes itself, so it is counted once.
        laser.OnFinished -= NumeroBossLaserPatternAction_OnFinished;
        if (--_nWaiting == 0)
            Recover();
    }
}
