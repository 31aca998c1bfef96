/*
 * Target that reacts once to a bullet: the first BulletActivation latches _isActivated, plays the
 * destruction particles and raises OnDestroyed, and later hits are ignored. ResetActivation clears
 * the latch and re-enables child renderers. AutoDestroy sets the latch and hides child renderers
 * but raises no OnDestroyed.
 */
using System;
using UnityEngine;

public class BossWeakPoint : MonoBehaviour, IBulletActivable
{
    [SerializeField] protected ParticleSystem _destructionParticles;
    public Action OnDestroyed;

    protected bool _isActivated;
    
    public void BulletActivation(RayCastCollisionCustom collision)
    {
        if (_isActivated)
            return;
        _isActivated = true;
        
        ActivationCallback();
    }

    protected virtual void ActivationCallback()
    {
        _destructionParticles?.Play();
        OnDestroyed?.Invoke();
    }

    public virtual void ResetActivation()
    {
        _isActivated = false;
        
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            var r = transform.GetChild(i);
            if (r.TryGetComponent(out Renderer renderer))
            {
                renderer.enabled = true;
            }
        }
    }

    public virtual void AutoDestroy()
    {
        _isActivated = true;

        _destructionParticles?.Play();
        
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            var r = transform.GetChild(i);
            // The particle system's own transform is skipped so its renderer stays visible while
            // the effect plays.
            if ((_destructionParticles == null || r != _destructionParticles.transform) && r.TryGetComponent(out Renderer renderer))
                renderer.enabled = false;
        }
    }

    public bool GetBulletActivatedState()
    {
        return _isActivated;
    }
}
