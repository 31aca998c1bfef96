/*
 * Drives the second boss phase as a punch-and-counter fight. GetNextPattern reads the sub-phase
 * for the damage taken so far and steps through its actions, which lead either to drone spawning
 * or to a prepare-punch state followed by a low or heavy punching state. Public methods such as
 * ComputeTargetPos, Punch and HitPunch aim and land each blow. A heavy punch that misses weakens
 * the arm, and opening that arm lowers the boss and exposes its heart. OnHurtCallBack then plays
 * the hurt cinematic, after which either the next round or the transition follows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class NumeroBossControllerPhase2 : NumeroBossController
{
    [Space]
    [SerializeField, Min(1)]
    protected int _maxHealth = 4;
    [SerializeField]
    private Transform _playerRespawnPoint;
    [SerializeField]
    private Animator _impactFX;
    [SerializeField]
    private Animator _hurtCinematicAnimator;
    public bool ForceHeavy;

    [Space]
    [SerializeField]
    private SO_NumeroBossSubPhaseActions[] _subPhases;

    [Space]
    [SerializeField]
    private Transform _eye;
    [SerializeField]
    private BossArm _leftArm;
    [SerializeField]
    private BossArm _rightArm;
    [SerializeField]
    private BossWeakPoint _heartWeakPoint;

    [SerializeField]
    private Transform _impactZone;

    /// <summary>
    /// Punching state chosen by GetNextPattern and entered by Punch; it is null after a drone
    /// pattern.
    /// </summary>
    protected NumeroBossPunchingState _punchingState;

    /// <summary>
    /// Arm used by the latest punch; WeakenHand, ReinforceHand, GetHit and OnHurtCallBack all act
    /// on it.
    /// </summary>
    protected BossArm _currentArm;
    protected Animator _impactAC;

    public event System.Action<Transform> OnWeakPointHit;

    protected Coroutine _moveHeightCoroutine;

    protected Quaternion _targetRot;
    protected Vector3 _basePosition;
    protected Vector3 _targetPos;
    protected Vector3 _startAimPos;

    protected int _health;
    /// <summary>
    /// Position in the current sub-phase's action list; OnHurtCallBack resets it to 0 so each new
    /// sub-phase starts at its first action.
    /// </summary>
    protected int _actionIndex;

    protected float _punchOffset;

    protected bool _isHeavyPunch;
    protected bool _isWeak;

    protected System.Type _lowPunchActionType = typeof(SO_NumeroBossSubPhaseLowPunch);
    protected System.Type _heavyPunchActionType = typeof(SO_NumeroBossSubPhaseHeavyPunch);
    protected System.Type _spawnDronsActionType = typeof(SO_NumeroBossSubPhaseSpawnDrons);

    private SO_NumeroBossSubPhaseAction _subPhaseAction;

    public bool IsWeak { get { return _isWeak; } }

    public Transform PhaseSpawnPoint { get { return _playerRespawnPoint; } }

    public Vector3 ImpactPos => _impactZone.position;

    public SO_NumeroBossSubPhaseAction SubPhaseAction => _subPhaseAction;

    protected override IEnumerator Init()
    {
        AnimatorBoss.updateMode = AnimatorUpdateMode.Normal;
        _basePosition = transform.position;
        // Horizontal distance from the boss's start position to the impact zone, later kept
        // between the boss and each punch target. The zone is then unparented so it can be placed
        // without following the boss.
        _punchOffset = Vector3.ProjectOnPlane(_impactZone.transform.position - _basePosition, Vector3.up).magnitude;
        _impactZone.parent = null;
        // The impact effect is a copy of the assigned animator scaled up five times; DisplayHitFX
        // moves it onto the impact zone.
        _impactAC = Instantiate(_impactFX);
        _impactAC.transform.localScale *= 5f;
        _health = _maxHealth;
        _heartWeakPoint.OnDestroyed += GetHurt;
        _leftArm.Init();
        _rightArm.Init();
        _hurtCinematicAnimator.gameObject.SetActive(false);

        return base.Init();
    }

    public override void ResetBoss(bool hardReset = false)
    {
        // Cancels any punch in progress: preview and impact effect reset, and a running fall or
        // recovery stopped before Recover(0). Because a zero duration skips the loop in
        // MoveHeight, Recover(0) snaps the boss to base height within the same call.
        if (_impactZone)
            _impactZone.transform.localScale = Vector3.zero;
        AnimatorBoss.speed = 1f;
        if (_impactAC)
            _impactAC.SetTrigger("Reset");
        if (_moveHeightCoroutine != null)
            StopCoroutine(_moveHeightCoroutine);
        Recover(0);
        ToggleHitPreview(false);
        GetState<NumeroBossSpawnDronsState>().KillDrons();
        // The boss is turned to face the player on the horizontal plane.
        transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(PlayerRef.transform.position - transform.position, Vector3.up), Vector3.up);
        // Only a hard reset refills health, so a soft reset keeps the sub-phase already reached.
        if (hardReset)
            _health = _maxHealth;
        _actionIndex = 0;
        _isWeak = false;
        _isHeavyPunch = false;
        _leftArm.ResetArm(hardReset);
        _rightArm.ResetArm(hardReset);
        // The base reset always runs as a soft reset.
        base.ResetBoss(false);
    }

    public override void SetSecondState()
    {
        if (ForceTransition)
        {
            StartTransition();
            return;
        }

        ChangeState(GetNextPattern());
    }


    /// <summary>
    /// After 0.2 s a fade starts. About 0.25 s later, under the fade, the player is moved to the
    /// respawn point facing the boss, the heart is hidden, the player is frozen and the hurt clip
    /// plays.
    /// </summary>
    private IEnumerator StartHurtCinematic()
    {
        PauseManager.CanPause = false;
        PlayerRef.AllowInput = false;

        yield return new WaitForSeconds(0.2f);
        AutoFade.StartFade(0.2f, 0.1f, 0.2f);

        yield return new WaitForSeconds(0.25f);

        PlayerRef.SetAllCameraEnabled(false);
        TpPlayer(transform.position);
        HideBossHeart();
        PlayerRef.ChangeState<PlayerFrozenState>();
        _hurtCinematicAnimator.gameObject.SetActive(true);
        _hurtCinematicAnimator.SetTrigger("Hurt");
    }

    /// <summary>
    /// Fades again and hides the cinematic 0.25 s in. With health left, the fight resumes through
    /// InvokeOnEndCinematic and pausing returns; otherwise the heart is hidden and the transition
    /// starts.
    /// </summary>
    private IEnumerator EndHurtCinematicCoroutine()
    {
        AutoFade.StartFade(0.2f, 0.1f, 0.2f);

        yield return new WaitForSeconds(0.25f);
        _hurtCinematicAnimator.ResetTrigger("Hurt");
        _hurtCinematicAnimator.gameObject.SetActive(false);

        if(_health > 0)
        {
            InvokeOnEndCinematic();
            PauseManager.CanPause = true;
        }
        else
        {
            HideBossHeart();
            StartTransition();
        }
    }

    /// <summary>
    /// Damage taken (_maxHealth minus _health) picks the sub-phase, and once it equals the
    /// sub-phase count there is no entry left, so the boss idles. Example: max 4 and health 3 give
    /// sub-phase 1; with three actions and _actionIndex 1, action 1 is used and the index becomes 2
    /// for the next call.
    /// </summary>
    public NumeroBossState GetNextPattern()
    {
        if (_health <= 0)
            return GetState<NumeroBossIdleState>();

        if (_maxHealth - _health == _subPhases.Length)
            return GetState<NumeroBossIdleState>();

        // Clamping keeps the stored index inside this sub-phase's action list.
        _actionIndex = Mathf.Min(_actionIndex, _subPhases[_maxHealth - _health].Actions.Length - 1);
        _subPhaseAction = _subPhases[_maxHealth - _health].Actions[_actionIndex];
        System.Type _actionType = _subPhaseAction.GetType();

        // ForceHeavy steps forward to the first heavy punch at or after the index, stopping on the
        // last action if none is found.
        if (ForceHeavy)
        {
            while (_actionType != _heavyPunchActionType && _actionIndex < _subPhases[_maxHealth - _health].Actions.Length - 1)
            {
                _subPhaseAction = _subPhases[_maxHealth - _health].Actions[++_actionIndex];
                _actionType = _subPhaseAction.GetType();
            }
        }
        ++_actionIndex;
        // LoopAround receives the first and last indices of the action list as bounds for the
        // advanced index.
        _actionIndex = _actionIndex.LoopAround(0, _subPhases[_maxHealth - _health].Actions.Length - 1);

        if(_actionType == _spawnDronsActionType)
        {
            _punchingState = null;
            return GetState<NumeroBossSpawnDronsState>();
        }
        else
        {
            // Any action other than drone spawning is treated as a punch: heavy when its type is
            // the heavy punch type, low otherwise. Its data is loaded before the prepare state
            // begins.
            _isHeavyPunch = _actionType == _heavyPunchActionType;

            _punchingState = _isHeavyPunch ? GetState<NumeroBossHeavyPunchingState>() : GetState<NumeroBossPunchingState>();

            _punchingState.SetPunchData();
            return GetState<NumeroBossPreparePunchState>();
        }
    }

    private void TpPlayer(Vector3 lookPos)
    {
        // Without a respawn point the player is not moved. Speed is zeroed so no momentum carries
        // past the teleport.
        if (!_playerRespawnPoint)
            return;

        PlayerRef.ActiveSpeed = Vector3.zero;
        PlayerRef.transform.position = _playerRespawnPoint.position;
        ForcePlayerRot(lookPos);
    }

    private void ForcePlayerRot(Vector3 targetPos)
    {
        PlayerRef.ApplyCameraRotation(Quaternion.LookRotation(targetPos - PlayerRef.transform.position, Vector3.up));
    }

    /// <summary>
    /// The direction blends 80% of the player's displacement since StartAiming with 20% of the
    /// current velocity; the length is current speed times the given seconds. Example: speed 10
    /// over 0.5 s gives 5 units along that blend, and a still player gives zero.
    /// </summary>
    private Vector3 GetEstimatedNextPlayerMovement(float inSeconds = 1f)
    {
        return Vector3.Lerp(PlayerRef.transform.position - _startAimPos, PlayerRef.ActiveSpeed, 0.2f).normalized * PlayerRef.ActiveSpeed.magnitude * inSeconds;
    }

    public Vector3 GetEstimatedNextPlayerPos(float inSeconds = 1f)
    {
        return PlayerRef.transform.position + GetEstimatedNextPlayerMovement(inSeconds);
    }

    public void ToggleHitPreview(bool visible)
    {
        StartCoroutine(ResizePreview(visible, visible ? 1 : 0.1f));
    }

    /// <summary>
    /// Scales the zone from its current size toward one or zero over duration, in boss delta time.
    /// The check comes after the write, so the last pass lands exactly on the end scale because
    /// Lerp clamps t, and a shrink ends with the zone deactivated.
    /// </summary>
    private IEnumerator ResizePreview(bool grow, float duration = 1f)
    {
        _impactZone.gameObject.SetActive(true);
        Vector3 startScale = _impactZone.localScale;
        Vector3 endScale = grow ? Vector3.one : Vector3.zero;
        float elapsedTime = 0;

        while (true)
        {
            _impactZone.localScale = Vector3.Lerp(startScale, endScale, elapsedTime / duration);
            if (elapsedTime >= duration)
                break;
            elapsedTime += CustomDeltaTime;
            yield return null;
        }

        _impactZone.gameObject.SetActive(grow);
    }

    public void StartAiming()
    {
        _startAimPos = PlayerRef.transform.position;
    }

    public void Punch(bool left)
    {
        string triggerName = "Punch_";
        if (!_isHeavyPunch)
            triggerName = "Low_" + triggerName;
        _currentArm = left ? _leftArm : _rightArm;
        triggerName += left ? "Left" : "Right";

        AnimatorBoss.SetTrigger(triggerName);

        ChangeState(_punchingState);
    }

    public void DisplayHitFX()
    {
        _impactAC.ResetTrigger("Reset");
        _impactAC.transform.position = _impactZone.position;
        _impactAC.SetTrigger("Start_Impact");
    }

    /// <summary>
    /// Checks a sphere 85% of the size of the zone's child collider, using its world half-width on
    /// x. A player inside is killed and the method returns at once, leaving the preview shown and
    /// the hand unweakened. A miss hides the preview, and a heavy miss weakens the current arm.
    /// </summary>
    public void HitPunch()
    {
        SphereCollider _col = _impactZone.GetComponentInChildren<SphereCollider>();
        if (_col != null)
        {
            Collider[] _colliders = Physics.OverlapSphere(_impactZone.position, _col.bounds.extents.x * 0.85f);
            if (_colliders != null)
            {
                for (int i = 0; i < _colliders.Length; i++)
                {
                    if (_colliders[i].TryGetComponent(out PlayerController player))
                    {
                        player.OnKill.Invoke(gameObject);
                        return;
                    }
                }
            }
        }

        ToggleHitPreview(false);

        if (_isHeavyPunch)
            WeakenHand();
    }

    /// <summary>
    /// Places the impact zone at the player's predicted spot after previewOffset seconds, kept at
    /// the zone's height and clamped to 855 units from the world origin, and aims the boss at it.
    /// The boss's stop point lies on the flat line from _basePosition to the target, _punchOffset
    /// short of it: a target 100 units away with offset 30 gives a stop 70 units out. A target
    /// nearer than _punchOffset makes the factor negative and puts the stop behind the base.
    /// </summary>
    public void ComputeTargetPos(float previewOffset)
    {
        _targetPos = Vector3.ClampMagnitude(PlayerRef.transform.position + GetEstimatedNextPlayerMovement(previewOffset), 855f);
        _targetRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(_targetPos - transform.position, Vector3.up), Vector3.up);
        _targetPos.y = _impactZone.position.y;
        _impactZone.position = _targetPos;
        Vector3 _fromPosToTarget = Vector3.ProjectOnPlane(_targetPos - _basePosition, Vector3.up);
        _targetPos = _basePosition + _fromPosToTarget * (1 - _punchOffset / _fromPosToTarget.magnitude);
        ToggleHitPreview(true);
    }


    public void MoveTranformToTarget()
    {
        // Each call closes 5 × delta of the remaining gap, so it must run every frame to ease in,
        // and it never lands exactly on the target.
        transform.position = Vector3.Lerp(transform.position, _targetPos, CustomDeltaTime * 5f);
        transform.rotation = Quaternion.Lerp(transform.rotation, _targetRot, CustomDeltaTime * 5f);
    }

    public void MoveTranformToPlayer()
    {
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.ProjectOnPlane(PlayerRef.transform.position - transform.position, Vector3.up), Vector3.up), CustomDeltaTime * 5f);
    }

    /// <summary>
    /// A weakened arm calls GetHit when it opens; ReinforceHand removes that hook.
    /// </summary>
    public void WeakenHand()
    {
        _currentArm.WeakenHand();
        _currentArm.OnOpenArm += GetHit;
    }
    public void ReinforceHand()
    {
        _currentArm.ReinforceHand();
        _currentArm.OnOpenArm -= GetHit;
    }


    /// <summary>
    /// Unhooks itself so one opening counts only once. It then exposes the heart, plays Hit, lowers
    /// the boss by HandHeight over one second, and after about 2.33 s freezes the animator through
    /// PauseAnim if the boss is still weak.
    /// </summary>
    private void GetHit()
    {
        _currentArm.OnOpenArm -= GetHit;
        _isWeak = true;
        _heartWeakPoint.transform.parent.gameObject.SetActive(true);
        _heartWeakPoint.ResetActivation();
        AnimatorBoss.SetTrigger("Hit");
        Invoke("PauseAnim", 2.3333333f);
        Fall();
    }

    public void PauseAnim()
    {
        if (_isWeak)
            AnimatorBoss.speed = 0;
    }


    private void Fall()
    {
        Vector3 endPos = transform.position - Vector3.up * NumeroBossData.HandHeight;
        _moveHeightCoroutine = StartCoroutine(MoveHeight(endPos));
    }

    private void Recover(float duration = 1f)
    {
        Vector3 endPos = transform.position;
        endPos.y = _basePosition.y;
        _moveHeightCoroutine = StartCoroutine(MoveHeight(endPos, duration));
    }

    /// <summary>
    /// Moves in a straight line to endPos in boss delta time and always finishes exactly on endPos.
    /// </summary>
    private IEnumerator MoveHeight(Vector3 endPos, float duration = 1f)
    {
        Vector3 startPos = transform.position;
        float elapsedTime = 0;

        while (elapsedTime < duration)
        {
            transform.position = Vector3.Lerp(startPos, endPos, elapsedTime / duration);
            elapsedTime += CustomDeltaTime;
            yield return null;
        }

        transform.position = endPos;
    }

    protected override void OnHurtCallBack()
    {
        // Undoes the weak pose: animator speed is restored, since PauseAnim may have set it to 0,
        // and the boss rises back to base height.
        AnimatorBoss.speed = 1f;
        Recover();

        // On the first hit, while health is still at max, the respawn point's CheckPoint, if it
        // has one, becomes the level checkpoint.
        if(_health == _maxHealth && _playerRespawnPoint != null && _playerRespawnPoint.TryGetComponent(out CheckPoint _checkPoint))
            LevelManager.Instance.SetCheckPoint(_checkPoint);

        --_health;
        OnWeakPointHit?.Invoke(_eye);
        _actionIndex = 0;
        _isWeak = false;
        // The arm explodes with its flag set once health falls below 2; the hurt cinematic starts
        // afterwards.
        _currentArm.ExplodeArm(_health < 2);
        StartCoroutine(StartHurtCinematic());
        base.OnHurtCallBack();
    }

    private void HideBossHeart()
    {
        _heartWeakPoint.transform.parent.gameObject.SetActive(false);
    }

    protected override void StartTransitionCallback()
    {
        // Both arms are disabled before the base transition handling runs.
        _leftArm.Disable();
        _rightArm.Disable();
        base.StartTransitionCallback();
    }

    public void EndHurtCinematic()
    {
        StartCoroutine(EndHurtCinematicCoroutine());
    }

}
