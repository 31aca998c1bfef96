/*
 * Boss weak point that also drives an animator: a reset fires its Reset trigger, and destruction
 * clears that pending trigger before firing Explose.
 */
using DG.Tweening;
using UnityEngine;

public class BossCrystal : BossWeakPoint
{
    [SerializeField] private Animator _animator;
    public override void ResetActivation()
    {
        base.ResetActivation();
        _animator.SetTrigger("Reset");
    }
    protected override void ActivationCallback()
    {
        base.ActivationCallback();
        _animator.ResetTrigger("Reset");
        _animator.SetTrigger("Explose");
    }
}
