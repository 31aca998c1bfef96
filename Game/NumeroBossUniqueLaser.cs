/*
 * One-shot laser: deactivating also stops it, and stopping destroys its object 2.5 seconds later
 * instead of resetting it.
 */
using UnityEngine;

public class NumeroBossUniqueLaser : NumeroBossLaser
{
    public override void Deactivate()
    {
        base.Deactivate();
        Stop();
    }

    protected override void OnStopped()
    {
        Destroy(gameObject, 2.5f);
    }
}
