/*
 * Drives a laser power through its animator. Init fires the Preview trigger, Activate and
 * Deactivate set the attack bool named by _attackParam, and ResetPower clears both of them. Awake
 * resets at once so the laser starts idle.
 */
using UnityEngine;

public class NumeroBossLaser : NumeroBossPower
{
    [SerializeField] protected GameObject _preview;

    [SerializeField] string _attackParam = "Attack";

    protected override void Awake()
    {
        base.Awake();

        ResetPower();
    }

    public override void ResetPower()
    {
        base.ResetPower();
        _animator.ResetTrigger("Preview");
        _animator.SetBool(_attackParam, false);
    }

    public override void Init(Vector3 targetPos)
    {
        base.Init(targetPos);
        _animator.SetTrigger("Preview");
    }

    public override void Activate()
    {
        base.Activate();
        _animator.SetBool(_attackParam, true);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        _animator.SetBool(_attackParam, false);
    }

    protected override void OnStopped()
    {
        // On stop, the preview's renderer is switched back on if the preview has one, before the
        // base handling runs.
        if(_preview.TryGetComponent(out Renderer render))
        {
            render.enabled = true;
        }
        base.OnStopped();
    }


    public override void UpdateTargetPos(Vector3 targetPos)
    {
        // The laser follows the target only horizontally, because its height is pinned to a fixed
        // 708.
        targetPos.y = 708;
        transform.position = targetPos;
    }
}
