/*
 * Base boss controller that sets up hurt routing and the transition cinematic, and provides a
 * boss-specific time scale. Init hooks OnHurt to the active state. StartTransition either ends the
 * phase immediately or freezes the player, swaps animators and starts the transition.
 * InvokeOnEndPhase hides the transition cameras and notifies listeners.
 */
using System;
using System.Collections;
using UnityEngine;

public class NumeroBossController : ACharacterController
{
    public bool SkipTransition = true;
    public bool SkipPhase;
    public bool ForceTransition;

    /// <summary>
    /// Unscaled frame time multiplied by CustomTimeScale; a frame longer than 1 s counts as 0, so a
    /// hitch does not jump animations.
    /// </summary>
    public static float CustomDeltaTime => CustomTimeScale * (Time.unscaledDeltaTime > 1 ? 0 : Time.unscaledDeltaTime);
    public static float CustomFixedDeltaTime => CustomTimeScale * Time.fixedUnscaledDeltaTime;
    /// <summary>
    /// A timeScale of 0 gives 0. Otherwise [0.2, 1] maps to [0.05, 1], clamped at both ends: a
    /// timeScale of 0.6 gives 0.525, and values of 0.2 or less give 0.05.
    /// </summary>
    public static float CustomTimeScale => Time.timeScale == 0 ? 0 : Mathf.Lerp(0.05f, 1, Mathf.InverseLerp(0.2f, 1, Time.timeScale));

    [Header("Refs")]
    public Animator AnimatorBoss;
    [SerializeField] protected GameObject _LD;

    [Header("Transition")]
    [SerializeField]
    private GameObject _transitionCamerasParent;
    public Animator AnimatorTransitionBoss;
    [SerializeField]
    private RuntimeAnimatorController _transitionAC;

    public Action OnHurt;
    public Action OnEndPhase;
    public event Action OnEndCinematic;

    protected SoundList SoundListBoss = new SoundList();

    protected SO_NumeroBossData __castedNumeroBossData = null;
    public SO_NumeroBossData NumeroBossData
    {
        get
        {
            // The cast result is cached; the explicit cast throws InvalidCastException if
            // CharacterData is another type.
            if (__castedNumeroBossData != null)
                return __castedNumeroBossData;

            __castedNumeroBossData = (SO_NumeroBossData)CharacterData;
            return __castedNumeroBossData;
        }
    }

    protected PlayerController _playerRef;
    /// <summary>
    /// The player is looked up once by FindObjectOfType and then cached.
    /// </summary>
    public PlayerController PlayerRef => _playerRef == null ? _playerRef = FindObjectOfType<PlayerController>() : _playerRef;

    protected bool _transitionStarted { get; private set; }

    protected override IEnumerator Init()
    {
        // Removing before adding keeps a single subscription if Init runs again.
        OnHurt -= OnHurtCallBack;
        OnHurt += OnHurtCallBack;
        SoundListBoss?.Init(gameObject);

        if (ForceTransition)
            StartTransitionCallback();
        else if (_transitionCamerasParent)
            _transitionCamerasParent.SetActive(false);

        return base.Init();
    }

    public virtual void ResetBoss(bool hardReset = false)
    {
        _transitionStarted = false;
        AnimatorBoss.SetTrigger("Reset");
        ChangeState<NumeroBossSpawningState>();
    }

    public virtual void SetSecondState()
    {
        if (ForceTransition)
        {
            StartTransition();
            return;
        }

        ChangeState<NumeroBossIdleState>();
    }

    public void GetHurt() => OnHurt?.Invoke();
    /// <summary>
    /// Forwards the hurt event to the active state; the cast throws if that state isn't a
    /// NumeroBossState.
    /// </summary>
    protected virtual void OnHurtCallBack() => ((NumeroBossState)_activeState)?.OnHurt();

    public void SwitchLD(bool visible) => _LD.SetActive(visible);

    public void StartTransition()
    {
        // Even when the transition is skipped, OnEndPhase still fires, so listeners always
        // advance.
        if (SkipTransition || !AnimatorTransitionBoss)
        {
            InvokeOnEndPhase();
            return;
        }

        _transitionStarted = true;
        // Pausing and player input stay disabled from here; nothing in this class turns them back
        // on.
        PauseManager.CanPause = false;

        PlayerRef.AllowInput = false;
        PlayerRef.ChangeState<PlayerFrozenState>();
        PlayerRef.SetAllCameraEnabled(false);

        if (_transitionAC)
            AnimatorBoss.runtimeAnimatorController = _transitionAC;

        StartTransitionCallback();
        AnimatorTransitionBoss.SetTrigger("Start");
    }

    protected virtual void StartTransitionCallback()
    {
        if (_transitionCamerasParent)
            _transitionCamerasParent.SetActive(true);
    }

    protected void InvokeOnEndCinematic() => OnEndCinematic?.Invoke();
    public void InvokeOnEndPhase()
    {
        if (_transitionCamerasParent)
            _transitionCamerasParent.SetActive(false);

        OnEndPhase?.Invoke();
    }
}
