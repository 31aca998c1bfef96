/*
 * Base behaviour for boss hazards built from particles, sounds, a renderer and an optional child
 * KillZone. Init plays the charge sound and aims the hazard. Activate shows the hazard and enables
 * the kill zone after _colliderActivationOffset through Invoke. Deactivate and ResetPower cancel
 * any pending enable and turn the kill zone off at once. Stop goes through OnStopped, which resets
 * by default. A child PlayerDetector, if present, flags danger on the player on entry and exit.
 */
using UnityEngine;

public class NumeroBossPower : MonoBehaviour
{
    [Header("Animations")]
    [SerializeField]
    protected Animator _animator;
    [SerializeField]
    protected GameObject _renderer;

    protected KillZone _killZone;
    protected SoundList SoundListPower = new SoundList();
    protected float _colliderActivationOffset = .5f;
    protected float _activationDuration = .5f;
    protected float _deactivationDuration = .5f;

    private ParticleSystem[] _particles;
    /// <summary>
    /// Collected once on first use, so it works even before Awake; child particle systems added
    /// later are not included.
    /// </summary>
    private ParticleSystem[] _Particles
    {
        get
        {
            if (_particles == null)
            {
                _particles = transform.GetComponentsInChildren<ParticleSystem>();
            }
            return _particles;
        }
    }

    public float ActivationDuration => _activationDuration;
    public float DeactivationDuration => _deactivationDuration;
    public bool Active { get; protected set; }

    protected virtual void Awake()
    {
        for (int i = 0; i < _Particles.Length; i++)
        {
            _Particles[i].Stop();
        }

        var detector = GetComponentInChildren<PlayerDetector>();
        // Passing false skips inactive children.
        _killZone = GetComponentInChildren<KillZone>(false);

        SoundListPower.Init(gameObject);
        if (detector != null)
        {
            detector.OnPlayerEnter += OnPlayerEntryDetected;
            detector.OnPlayerExit += OnPlayerExitDetected;
        }
    }

    public virtual void ResetPower()
    {
        for (int i = 0; i < _Particles.Length; i++)
        {
            _Particles[i].Stop();
        }
        if (_animator)
        {
            _animator.SetTrigger("Reset");
        }
        // Cancelling first stops a delayed enable from re-arming the kill zone after a reset
        // inside the activation delay.
        CancelInvoke(nameof(EnableCollider));
        SetColliderStatus(false);
        _renderer.gameObject.SetActive(false);
        Active = false;
    }
    public virtual void Init(Vector3 targetPos)
    {
        SoundListPower["ChargeSound"]?.Play();
        UpdateTargetPos(targetPos);
    }

    public virtual void Activate()
    {
        for (int i = 0; i < _Particles.Length; i++)
        {
            _Particles[i]?.Play();
        }
        SetColliderStatus(true, _colliderActivationOffset);

        SoundListPower["ChargeSound"]?.Stop();
        SoundListPower["FireSound"]?.Play();
        _renderer.gameObject.SetActive(true);
        Active = true;
    }

    public virtual void Deactivate()
    {
        for (int i = 0; i < _Particles.Length; i++)
        {
            _Particles[i].Stop();
        }
        CancelInvoke(nameof(EnableCollider));
        SetColliderStatus(false);

        SoundListPower["EndSound"]?.Play();
        Active = false;
    }

    public virtual void Stop()
    {
        OnStopped();
        // Active is cleared here too, because an OnStopped override need not call ResetPower.
        Active = false;
    }

    protected virtual void OnStopped()
    {
        ResetPower();
    }

    public virtual void UpdateTargetPos(Vector3 targetPos) { }

    protected void SetColliderStatus(bool enabled)
    {
        if (_killZone)
        {
            _killZone.enabled = enabled;
        }
    }
    protected void SetColliderStatus(bool enabled, float offset)
    {
        if (_killZone == null) return;

        // Builds the name EnableCollider or DisableCollider for a delayed Invoke, so those method
        // names must stay unchanged; nothing is scheduled without a kill zone.
        Invoke((enabled ? "En" : "Dis") + "ableCollider", offset);
    }

    void EnableCollider() => SetColliderStatus(true);

    void DisableCollider() => SetColliderStatus(false);
    void OnPlayerEntryDetected(PlayerController playerRef) => playerRef.AddDanger(true);
    void OnPlayerExitDetected(PlayerController playerRef) => playerRef.AddDanger(false);
}
