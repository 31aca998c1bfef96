/*
 * Shootable button. A bullet hit records the time, plays sounds and particles, and on the first
 * hit stops the parent Rotater, swaps in the activated material and fires OnActivate. Update feeds
 * the remaining time to the ticking sound. It deactivates the button once DelayBeforeDeativation
 * has passed since the latest hit, unless the delay is negative or ForceStatus holds it.
 * Deactivate restores the rotation and material and fires OnDeactivate.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class TargetButton : MonoBehaviour, IBulletActivable, ILevelDynamic, IActivable
{
    private Rotater _targetRotater;
    private Renderer _targetRenderer;
    private Material _defaultMat;
    public Material ActivatedMaterial;
    [HideInInspector]
    public bool ActiveState;
    private bool _forcedstate = false;
    public ParticleSystem ParticleActivate;
    public SoundList _soundList;

    [Tooltip("Set to negative to prevent deactivation")]
    public float DelayBeforeDeativation = 1f;
    private float _timeStampActivated;

    [Space] 
    public UnityEvent OnActivate;
    public UnityEvent OnDeactivate;
    private bool _isInit;
    private void Awake()
    {
        _targetRotater = GetComponentInParent<Rotater>();
        _targetRenderer = GetComponent<Renderer>();
        // Reading .material gives this renderer its own material instance, which Deactivate puts
        // back.
        _defaultMat = _targetRenderer.material;
        _isInit = true;
    }

    private void Update()
    {
        // A negative delay turns off both the ticking parameter and the timed deactivation.
        if (DelayBeforeDeativation < 0)
            return;
        
        if (_soundList.HasEvent("Sound Ticking") && _soundList["Sound Ticking"].IsPlaying())
        {
            // Time left, clamped at 0, e.g. a hit at 10 s with a 1 s delay gives 0.5 at 10.5 s.
            _soundList["Sound Ticking"].SetParameter("button_time_left", 
                Mathf.Clamp(_timeStampActivated + DelayBeforeDeativation - Time.time, 0, 1000));
        }

        if (!ActiveState || _forcedstate)
            return;

        // Each new hit refreshes the timestamp, so repeated shots keep the button active.
        if (_timeStampActivated + DelayBeforeDeativation - Time.time < 0)
            Deactivate();
    }

    public void BulletActivation(RayCastCollisionCustom colli)
    {
        _timeStampActivated = Time.time;
        // A delay of exactly 0 plays no ticking but still deactivates on the next frame.
        if (DelayBeforeDeativation > 0 && _soundList["Sound Ticking"].IsPlaying() == false)
            _soundList["Sound Ticking"].Play();
      
       _soundList["Sound Activate"].Play();
        
       ParticleActivate.Play();

        if (ActiveState)
            return;
        ActiveState = true;
        _targetRotater.enabled = false;
        
        _targetRenderer.sharedMaterial = ActivatedMaterial;
        
        OnActivate.Invoke();
    }

    public void Deactivate()
    {
        // Stops Restart from calling in before Awake has cached the rotater and renderer.
        if (!_isInit) return;
        _targetRotater.enabled = true;
        _targetRenderer.sharedMaterial = _defaultMat;
        _soundList["Sound Deactivate"].Play();
        _soundList["Sound Ticking"].Stop();
        OnDeactivate.Invoke();
        ActiveState = false;
    }

    public void Restart(bool isHardReset)
    {
        _timeStampActivated = 0f;
        ActiveState = false;
        _forcedstate = false;
        // Deactivate still plays its sound and fires OnDeactivate when the button was already
        // inactive.
        Deactivate();
    }

    public bool GetStatus()
    {
        return ActiveState;
    }

    public void ForceStatus(bool status)
    {
        _forcedstate = status;
    }

    public bool GetBulletActivatedState()
    {
        // Reports false whatever ActiveState holds.
        return false;
    }
}
