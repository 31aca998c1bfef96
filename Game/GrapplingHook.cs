/*
 * Drives a grappling hook that flies from a head anchor to an aimed surface, locks onto hookable
 * geometry, wraps its chain around obstacles and retracts. The hook state sits behind a setter
 * that raises OnNewState before storing the new value, and OnStateChange reacts by clearing
 * points, starting the retract or reparenting. ShootHook runs HookRangeTest, which tries a
 * raycast, then an aim-assist sphere cast, then an inward ray. It then starts IsDeployingCoroutine
 * and, on a valid hit, LockedCoroutine, which adds, slides and removes wrap points each fixed
 * step. LateUpdate dispatches a per-state handler through an array indexed by the enum and redraws
 * the chain. Shoot is a separate, rate-limited bullet fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class GrapplingHook : MonoBehaviour
{

	//Fire rate limit
	[SerializeField]
	private float _FPS = 4;


    /// <summary>
    /// Sphere radius used by CastSphereForLaunching when the player is not on a gamepad; a radius
    /// of zero for the current input device turns the aim-assist cast off.
    /// </summary>
    [SerializeField]
    private float _hookSpereCastRadiusKeyboard = 0.5f;

    /// <summary>
    /// Gamepad radius, cut to 30% while the player is grounded, so 1.5 becomes 0.45.
    /// </summary>
    [SerializeField]
    private float _hookSpereCastRadiusGamepad = 1.5f;

	public PlayerController TargetPlayer;
	public LayerMask CollisionMask;

	/// <summary>
	/// Also sizes the chain-link pool built in Awake: 30 / 0.1 padding gives 300 links.
	/// </summary>
	public float MaxChainLength = 30;
	public float MinChainLength = 1;
	/// <summary>
	/// Lower clamp for ActiveLockedChainLength in SetLockedActiveChainLength; GetPullDirection
	/// returns zero when the locked length equals this exactly.
	/// </summary>
	public float MinChainPull = 1.5f;
	public float TimeWarpChainBonus = 5;

	public float WarpedChainLength
	{
		get
		{
			// The bonus grows as Time.timeScale drops: none at timeScale 0.9 or above, all of it
			// at 0. For timeScale 0.45: 1 - 0.45 = 0.55, InverseLerp(0.1, 1, 0.55) = 0.5, so 30 +
			// 2.5 = 32.5.
			return MaxChainLength + Mathf.Lerp(0, TimeWarpChainBonus, Mathf.InverseLerp(0.1f, 1, 1 - Time.timeScale));
		}
	}
	public float MaxChainLengthWithTimeWarp
	{
		get
		{
			// Upper bound that ignores the current timeScale; used to clamp the locked length.
			return MaxChainLength + TimeWarpChainBonus;
		}
	}
	/// <summary>
	/// Pool of chain-link objects under _chainDiv; ProcessChain adds links when the chain needs
	/// more and hides the extras instead of destroying them.
	/// </summary>
	private List<GameObject> _chainPartBuffers = new List<GameObject>();
	/// <summary>
	/// World-space spacing between consecutive chain links.
	/// </summary>
	private float _chainPadding = 0.1f;

	[SerializeField] private Bullet _bullet;
	/// <summary>
	/// Unscaled seconds left before Shoot may fire again; LateUpdate counts it down.
	/// </summary>
	private float _shotDelay = 0;

	public GrapplingHookState ActiveState {  get { return _activeStateInternal; } }
	/// <summary>
	/// The setter raises OnNewState before storing the value, so handlers that read ActiveState
	/// during the callback still see the previous state. Assigning the same state raises the event
	/// again.
	/// </summary>
	private GrapplingHookState _activeState
	{
		get
		{
			return _activeStateInternal;
		}
		set
		{
			OnNewState?.Invoke(this, value, _activeStateInternal);
			_activeStateInternal = value;
		}
	}
	private GrapplingHookState _activeStateInternal;

	/// <summary>
	/// Wrap points from the hooked surface at index 0 toward the player; the last entry is
	/// ActiveRotationPoint. LockedCoroutine caps the list at _maxRotationPoints.
	/// </summary>
	private List<RotationPoint> _rotationPointList = new List<RotationPoint>();
	private List<ParticleSystem> _rotationPointParticles = new List<ParticleSystem>();
	/// <summary>
	/// Only the first ten wrap points get a particle emitter.
	/// </summary>
	private int _maxRotationParticlesEmitters = 10;
	private int _maxRotationPoints = 15;


	/// <summary>
	/// Passing Count makes GetChainLengthAtPoint sum every segment plus the distance from
	/// CenterTransf to the last point; the result is 0 in Idle.
	/// </summary>
	public float ChainLength
	{
		get
		{
			return GetChainLengthAtPoint(_rotationPointList.Count);
		}
	}

	[Space]
	[SerializeField] private Transform _chainDiv;
	[SerializeField] private Transform TargetShooter;
	public Transform RotationPivot;
	public Transform CenterTransf;
	public Transform ChainAnchor;
	public Transform HeadAnchor;
	public Transform BulletSpawnPoint;

	/// <summary>
	/// Scratch polyline that ProcessChain rebuilds every frame.
	/// </summary>
	private List<Vector3> _pointsToLink = new List<Vector3>();

	[Header("Chain")]
	public GameObject ChainPartPrefab;
	public LineRenderer ChainLine;

	[HideInInspector]
	public float ActiveLockedChainLength;

	private Coroutine _retractCoroutine;

	[Header("Particles")]
	public ParticleSystem TravelParticle;
	public ParticleSystem TravelResidualParticle;
	public ParticleSystem ImpactParticle;
	public ParticleSystem PreventedParticle;
	public ParticleSystem RetractedParticle;
	public ParticleSystem RotationPointParticle;

	/// <summary>
	/// Emission modules cached in Awake and toggled each LateUpdate by the current state.
	/// </summary>
	private ParticleSystem.EmissionModule _TravelEmissionModule;
	private ParticleSystem.EmissionModule _TravelResidualEmissionModule;

	[HideInInspector]
	public bool IsLocked;

	[HideInInspector]
	public bool Frozen;

	/// <summary>
	/// Collider of the first hit; LockedCoroutine retracts once it becomes null, disabled or
	/// inactive.
	/// </summary>
	private Collider _lockedCollider;
	public Collider HookedColliderPrimary { get { return _lockedCollider; } }

	private Light _hookLight;

	/// <summary>
	/// With no wrap points, this returns the shared default point, moved to the hook's own position
	/// on every call.
	/// </summary>
	public RotationPoint ActiveRotationPoint
	{
		get
		{
			if (_rotationPointList.Count == 0)
			{
				_defaultRotationPoint.SetWorldOrigin(transform.position, transform);
				_defaultRotationPoint.UpdateLastPositionCheck();

				return _defaultRotationPoint;
			}
			return _rotationPointList.Last();
		}
	}

	/// <summary>
	/// Indexed by (int)GrapplingHookState and filled for the four states in Awake, so the enum
	/// values must run from 0 to 3.
	/// </summary>
	private System.Action[] _hookStateArray = new System.Action[4];

	/// <summary>
	/// Sums the magnitude changes between consecutive wrap points, adds the active point's change
	/// relative to center, and scales the pull direction by that total.
	/// </summary>
	public Vector3 GetPullDynamicMovementDirection(Vector3 center)
	{
		float changeInMag = 0;

		for (int i = 1; i < _rotationPointList.Count; i++)
		{
			changeInMag += _rotationPointList[i - 1].GetMagnitudeChange(_rotationPointList[i]);
		}

		changeInMag += ActiveRotationPoint.GetMagnitudeChange(center, center);


		if (Mathf.Abs(changeInMag) > 1)
		{
			Debug.Log("oh oh => " + changeInMag);
		}

		return GetPullDirection(center) * changeInMag;
	}

	/// <summary>
	/// Calls UpdateLastPositionCheck on every wrap point and on the default and active points;
	/// ShootHook does this before starting LockedCoroutine.
	/// </summary>
	public void UpdateAllDynamicRotationPoints()
	{
		for (int i = 0; i < _rotationPointList.Count; i++)
		{
			_rotationPointList[i].UpdateLastPositionCheck();
		}

		_defaultRotationPoint.UpdateLastPositionCheck();
		ActiveRotationPoint.UpdateLastPositionCheck();
	}

	/// <summary>
	/// Points from the active point toward center. Its length is the locked length (at least
	/// MinChainLength) minus the sum of all wrap segments, clamped to 0.1..1000. For example, a
	/// locked length of 10 with segments summing to 6 gives 4.
	/// </summary>
	public Vector3 GetMaxDistance(Vector3 center)
	{
		return ((center - (Vector3)ActiveRotationPoint).normalized * Mathf.Clamp(Mathf.Max(ActiveLockedChainLength, MinChainLength) -(GetChainLengthAtPoint(_rotationPointList.Count - 1)),0.1f,1000));
	}

	/// <summary>
	/// True when the locked length is at most MinChainPull times multiplier, e.g. 1.5 * 2 = 3.
	/// </summary>
	public bool IsMinPullDistance(float multiplier) {
		return ActiveLockedChainLength <= (MinChainPull * multiplier);
	}

	public Action OnHookMiss;
	public Action OnHookHit;
	public Action OnHookHitInvalid;
	public Action OnShoot;
	public Action OnChainCut;
	public ChainStateChange OnNewState;

	/// <summary>
	/// HookRangeTest caches its result per Time.fixedTime; ShootHook resets the timestamp to 0 to
	/// force a fresh test.
	/// </summary>
	private int _hookRangeBufferValue = 0;
	private float _hookRangeBufferLastFixedUpdate = 0;

	private RotationPoint _defaultRotationPoint = new RotationPoint();

	/// <summary>
	/// The state handler is registered before any state is set, and the dispatch array is filled
	/// before the first LateUpdate needs it.
	/// </summary>
	void Awake()
	{

		_defaultRotationPoint.ForceIsDynamic(transform);

		_TravelResidualEmissionModule = TravelResidualParticle.emission;
		_TravelEmissionModule = TravelParticle.emission;

		_hookLight = GetComponentInChildren<Light>(true);
		if (RotationPivot == null)
			RotationPivot = CenterTransf;

		// Detached at the world origin so the pooled links take world positions as given.
		_chainDiv.parent = null;
		_chainDiv.position = Vector3.zero;
		_chainDiv.rotation = Quaternion.identity;

		OnNewState += OnStateChange;

		// Prefills enough links to cover MaxChainLength at the current padding.
		int partCount = Mathf.CeilToInt(MaxChainLength / _chainPadding);
		for (int i = 0; i < partCount; i++)
		{
			_chainPartBuffers.Add(Instantiate(ChainPartPrefab, _chainDiv, false));
			_chainPartBuffers[i].SetActive(false);
		}

		_hookStateArray[(int)GrapplingHookState.Idle] = UpdateIdle;
		_hookStateArray[(int)GrapplingHookState.Launching] = UpdateLaunching;
		_hookStateArray[(int)GrapplingHookState.Locked] = UpdateLocked;
		_hookStateArray[(int)GrapplingHookState.Retracting] = UpdateRetracting;
	}


	/// <summary>
	/// When Frozen, the hook is pinned to its parent and everything else is skipped, including the
	/// shot-cooldown countdown.
	/// </summary>
	void LateUpdate()
	{

		if (Frozen)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			return;
		}

		if (_activeState == GrapplingHookState.Idle || _activeState == GrapplingHookState.Retracting)
		{
			// Eases the pivot back to its parent's rotation at a rate of 20 * deltaTime.
			RotationPivot.localRotation = Quaternion.Lerp(RotationPivot.localRotation, Quaternion.identity, 20 * Time.deltaTime);
		}
		else if (_activeState == GrapplingHookState.Launching)
		{
			// The pivot only turns toward the target once the chain is longer than MinChainLength.
			if (ChainLength > MinChainLength)
				RotationPivot.rotation = Quaternion.Lerp(RotationPivot.rotation, Quaternion.LookRotation(((Vector3)ActiveRotationPoint - RotationPivot.position).normalized, TargetShooter.transform.up), 15 * Time.deltaTime);
		}
		else
		{
			// Locked: the hook body sits on the first wrap point (the hooked surface) and the
			// pivot faces the last one.
			if(_rotationPointList.Count>0)
				transform.position = _rotationPointList[0].GetWorldPoint();
			RotationPivot.LookAt(ActiveRotationPoint, TargetShooter.transform.up);
		}

		_TravelEmissionModule.enabled = _activeState == GrapplingHookState.Launching;
		_TravelResidualEmissionModule.enabled = _activeState == GrapplingHookState.Retracting;

		// Every state value needs an entry in the array, or this call fails.
		_hookStateArray[(int)_activeState]();

		// Runs after the state handler so the chain uses this frame's positions.
		ProcessChain();
		ProcessParticles();

		if (_hookLight != null)
			_hookLight.gameObject.SetActive(IsLocked);

		// Counted in unscaled time so the fire rate is not affected by time warp.
		_shotDelay-=Time.unscaledDeltaTime;
    }

    #region Hook state

    /// <summary>
    /// Keeps the hook at its parent's origin while idle.
    /// </summary>
    private void UpdateIdle()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    private void UpdateRetracting()
    {

    }

    private void UpdateLaunching()
    {

    }

	private void UpdateLocked()
	{

	}

    /// <summary>
    /// Entering Retracting clears the wrap points and lock and starts the retract even when the
    /// previous state was also Retracting. The coroutine is stored so ShootHook can stop it.
    /// </summary>
    private void OnStateChange(GrapplingHook hookChanging, GrapplingHookState newState, GrapplingHookState previousState)
    {

        if (newState == GrapplingHookState.Retracting)
        {
            _rotationPointList.Clear();
            _lockedCollider = null;
            IsLocked = false;
            _retractCoroutine = StartCoroutine(RetractCoroutine());
        }
        else if (newState!=previousState)
        {
            if (newState == GrapplingHookState.Locked)
            {
                // Adds 0.3 of slack. ActiveState still reports the previous, non-Idle state here,
                // so ChainLength is not zeroed.
                ActiveLockedChainLength = ChainLength + 0.3f;
			}
            else  if(newState == GrapplingHookState.Idle)
            {
                // Reattaches the hook to HeadAnchor.
                transform.parent = HeadAnchor;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                if (previousState == GrapplingHookState.Retracting)
                {
                    // Plays only after a finished retract, not when ShootHook forces Idle from
                    // another state.
                    RetractedParticle.Play();
				}
			}
        }
    }

    #endregion

    #region Visuals and Particles

    /// <summary>
    /// Builds the polyline as the wrap points followed by ChainAnchor, with the hook position first
    /// when there are no points. It feeds that polyline to the LineRenderer, then walks it at
    /// _chainPadding intervals to place pooled links.
    /// </summary>
    private void ProcessChain()
	{

		_pointsToLink.Clear();

        if (_rotationPointList.Count == 0)
        {
            _pointsToLink.Add(transform.position);
        }

		ChainLine.positionCount = _rotationPointList.Count + 1;
		for (int i = 0; i < _rotationPointList.Count; i++)
		{
			_pointsToLink.Add(_rotationPointList[i]);
			ChainLine.SetPosition(i, _rotationPointList[i]);
		}

		ChainLine.SetPosition(_rotationPointList.Count, ChainAnchor.position);
		_pointsToLink.Add(ChainAnchor.position);

		int pointIndex = 1;
		Vector3 segment = _pointsToLink[pointIndex] - _pointsToLink[pointIndex - 1];
		float currentDist = 0;
		float maxPosition = 0;
		bool ChainActive;
		// Measured from HeadAnchor rather than CenterTransf.
		float chainLength = GetChainLengthAtPoint(_rotationPointList.Count, true);
		if (_chainPadding == 0)
			_chainPadding = 1;
		bool firstUpdate = true;
		// Runs over both the links the length needs and the whole pool, so surplus links are
		// switched off.
		for (int i = 0; i < Mathf.CeilToInt(chainLength / _chainPadding) || i < _chainPartBuffers.Count; i++)
		{
			maxPosition = _chainPadding * (i + 1);

			if (firstUpdate){
				// Once false it stays false, so every link past the chain end is hidden. For a
				// length of 2.35 at 0.1 padding, links 0..22 (positions 0.1..2.3) are active and
				// link 23 (2.4) is not.
				firstUpdate = GetChainLengthAtPoint(_rotationPointList.Count, true) > maxPosition;
			}
			ChainActive = firstUpdate;

			if (_chainPartBuffers.Count <= i)
			{
				_chainPartBuffers.Add(Instantiate(ChainPartPrefab, _chainDiv, false));
			}
			_chainPartBuffers[i].SetActive(ChainActive);
			if (ChainActive)
			{
				// Moves on to the next polyline segment when this link's distance passes the
				// cumulative length at pointIndex; it advances at most one segment per link.
				if (maxPosition > GetChainLengthAtPoint(pointIndex, true))
				{
					pointIndex++;
					currentDist += segment.magnitude;
					segment = _pointsToLink[pointIndex] - _pointsToLink[pointIndex - 1];
				}
				_chainPartBuffers[i].transform.position = (_pointsToLink[pointIndex - 1] + (segment.normalized * (maxPosition - currentDist)));
				// Vector3.Lerp clamps t, so a link within 0.01 of ChainAnchor has zero scale and
				// reaches full size (1.5, 1.5, 3) at 0.11.
				_chainPartBuffers[i].transform.localScale= (Vector3.Lerp(Vector3.zero, new Vector3(1.5f, 1.5f, 3f), -.1f+((_chainPartBuffers[i].transform.position - ChainAnchor.position).magnitude / .1f)));
				// Odd-numbered links are turned 90 degrees about the chain axis.
				_chainPartBuffers[i].transform.localRotation = Quaternion.FromToRotation(Vector3.forward, -segment) * Quaternion.Euler(0, 0, 90 * (i % 2));
			}
		}
	}

    /// <summary>
    /// Grows the emitter pool up to min(point count, 10) and places each emitter on its point; the
    /// emitter for index 0, the hooked surface, is never shown.
    /// </summary>
    private void ProcessParticles()
    {
        for (int i = _rotationPointParticles.Count; i < Mathf.Min(_rotationPointList.Count, _maxRotationParticlesEmitters); i++)
        {
            _rotationPointParticles.Add(Instantiate(RotationPointParticle));
        }

        for (int i = 0; i < _rotationPointParticles.Count; i++)
        {
            if (_rotationPointList.Count > i)
                _rotationPointParticles[i].transform.position = _rotationPointList[i].GetWorldPoint();
            _rotationPointParticles[i].gameObject.SetActive(i != 0 && _rotationPointList.Count > i);
        }
    }

    #endregion

    #region Hook Behaviour
    /// <summary>
    /// Unit vector from center toward the active wrap point.
    /// </summary>
    public Vector3 GetPullDirection(Vector3 center)
	{
		if (ActiveLockedChainLength == MinChainPull)
			return Vector3.zero;

		return -GetMaxDistance(center).normalized;
	}

    public static float _rotationContactOffset = 0.03f;

    /// <summary>
    /// Sum of all wrap segments plus the given distance, clamped to
    /// MinChainPull..MaxChainLengthWithTimeWarp; segments of 8 plus a distance of 5 give 13.
    /// </summary>
    public void SetLockedActiveChainLength(float distanceToRotationPoint)
    {
        ActiveLockedChainLength = Mathf.Clamp(GetChainLengthAtPoint(_rotationPointList.Count - 1) + distanceToRotationPoint, MinChainPull, MaxChainLengthWithTimeWarp);
    }

    /// <summary>
    /// The cooldown is set before the TargetPlayer check, so a call with no player still uses up
    /// the shot window.
    /// </summary>
    public void Shoot()
    {
        if(_shotDelay>0)
        return;
        
		//min time between two shots (controls fire rate)
		_shotDelay = 1 / _FPS;

        if (TargetPlayer == null)
            return;

        Instantiate(_bullet, BulletSpawnPoint.position, TargetPlayer.AimTransform.rotation).Shoot(TargetPlayer);
        OnShoot?.Invoke();
    }

    /// <summary>
    /// Ignored while launching. Otherwise it stops any retract, resets a hooked or retracting hook
    /// to Idle, detaches the hook, aims the full warped range, and shortens the flight to the hit
    /// point whenever something was hit.
    /// </summary>
    public void ShootHook()
    {
        if (_activeState == GrapplingHookState.Launching)
        {
            return;
        }
        if (_retractCoroutine != null)
        {
            StopCoroutine(_retractCoroutine);
        }

        transform.position = HeadAnchor.position;
        transform.rotation = HeadAnchor.rotation;

        if (_activeState != GrapplingHookState.Idle)
        {
            StopAllCoroutines();
            _rotationPointList.Clear();
            _lockedCollider = null;
            IsLocked = false;
            _activeState = GrapplingHookState.Idle;
        }
        transform.parent = null;

        _hookRangeBufferLastFixedUpdate = 0;

        Vector3 direction = TargetShooter.transform.forward * WarpedChainLength;

        RaycastHit newPoint;
        int hookResult = HookRangeTest(out newPoint, direction);

        RotationPoint newRotPoint = null;
        if (hookResult > 0)
        {
            // Any hit, including invalid ones and drones, shortens the flight to the surface,
            // lifted off it by _rotationContactOffset along the normal.
            newRotPoint = new RotationPoint(_hitRef, default(Vector3));
            direction = _hitRef.point - transform.position + _hitRef.normal * _rotationContactOffset;
        }

        // Only a valid hit starts LockedCoroutine; it runs alongside IsDeployingCoroutine, whose
        // loop also covers the Launching state.
        if (hookResult == 1)
        {
            _lockedCollider = _hitRef.collider;
            UpdateAllDynamicRotationPoints();
            StartCoroutine(LockedCoroutine(newRotPoint));
        }

        StartCoroutine(IsDeployingCoroutine(direction, newRotPoint, hookResult));
    }

    //1 == hit valid
    //2 == hit invalid
    //3 == hit drone
    //0 == not hit
    public int HookRangeTest(out RaycastHit newHitFound, Vector3 customDirection = default(Vector3))
    {
        // Returns the code with whatever _hitRef holds afterward.
        int result = HookRangeTest(customDirection);
        newHitFound = _hitRef;
        return result;
    }

    /// <summary>
    /// Within one fixed step it returns the cached code. Otherwise it casts forward; a hit on a
    /// drone returns 3 at once. On a miss it tries the aim-assist sphere cast, then a ray back
    /// toward the shooter from the hit point (or the range end), which replaces the hit when it
    /// lands more than 2 units from the shooter.
    /// </summary>
    public int HookRangeTest(Vector3 customDirection = default(Vector3))
    {

        if (_hookRangeBufferLastFixedUpdate == Time.fixedTime)
        {
            return _hookRangeBufferValue;
        }
        _hookRangeBufferLastFixedUpdate = Time.fixedTime;

        // A zero customDirection means the default aim at warped range.
        Vector3 direction = customDirection.sqrMagnitude != 0 ? customDirection : TargetShooter.transform.forward * WarpedChainLength;

        bool result = false;
        bool hit = false;

        // The ray starts 0.5 units ahead of the shooter.
        if (Physics.Raycast(TargetShooter.transform.position + direction.normalized * 0.5f, direction.normalized, out _hitRef, direction.magnitude, CollisionMask, QueryTriggerInteraction.Collide))
        {
            if(_hitRef.collider.GetComponentInParent<DronBehavior>()!=null)
            {
                _hookRangeBufferValue = 3;
                return _hookRangeBufferValue;
            }
            result = HitIsHookable(_hitRef);

            hit = true;
        }
        else
        {
            _hitRef = CastSphereForLaunching(direction);

            hit = _hitRef.collider != null;
            if (hit)
            {
                result = HitIsHookable(_hitRef);
            }
        }
        // With no hit, the inward ray starts at the far end of the range.
        Vector3 checkHitPoint = hit ? _hitRef.point : TargetShooter.transform.position + direction;
        float distanceToCheckFor = hit ? _hitRef.distance : direction.magnitude;

		RaycastHit innerRayHit;
        if (Physics.Raycast(checkHitPoint, -direction.normalized, out innerRayHit, distanceToCheckFor, CollisionMask, QueryTriggerInteraction.Collide)){
			
			// Inward hits within 2 units of the shooter are ignored.
			if((innerRayHit.point - TargetShooter.transform.position).magnitude > 2)
			{
				_hitRef = innerRayHit;

				result = HitIsHookable(_hitRef);
				hit = true;
			}
        }

        _hookRangeBufferValue = hit ? (result ? 1 : 2) : 0;
        return _hookRangeBufferValue;
    }


    /// <summary>
    /// Returns a default hit with no collider when aim assist is off, no GameManager exists, or the
    /// radius is zero. Otherwise it takes the nearest sphere-cast hit that is not on PreventHook,
    /// has a nonzero point and distance, and has a clear ray to it stopping 0.1 short.
    /// </summary>
    RaycastHit CastSphereForLaunching(Vector3 direction, RaycastHit previousHit = default(RaycastHit))
    {
        if(OptionManager.GameDataIsLoaded)
        {
            if(!OptionManager.GameDataLoaded.AimAssist)
            {
                return default;
            }
        }
        if (!GenericSingleton<GameManager>.IsInstantiated)
        {
            return default;
        }
        if ((GenericSingleton<GameManager>.Instance.IsUsingGamepad ? _hookSpereCastRadiusGamepad : _hookSpereCastRadiusKeyboard) == 0)
        {
			return default;
		}

		var hits = new List<RaycastHit>( Physics.SphereCastAll(TargetShooter.transform.position, GenericSingleton<GameManager>.Instance.IsUsingGamepad ? (TargetPlayer.GroundCheck.IsGrounded? _hookSpereCastRadiusGamepad*0.3f: _hookSpereCastRadiusGamepad) : _hookSpereCastRadiusKeyboard, direction.normalized, direction.magnitude, CollisionMask, QueryTriggerInteraction.Collide));
        // Zero-distance hits are dropped.
        hits = hits.Where(ray => ray.distance!=0).ToList();
        hits.Sort((x, y) => x.distance.CompareTo(y.distance));


        for (int i = 0; i < hits.Count; i++)
        {
            if (hits[i].collider.gameObject.layer != LayerMask.NameToLayer("PreventHook"))
            {
                if (hits[i].point != default(Vector3))
                {
                    if (previousHit.collider == null || hits[i].distance <= previousHit.distance)
                    {
                        Vector3 origin = TargetShooter.transform.position;
                        Vector3 checkDirection = (hits[i].point - TargetShooter.transform.position).normalized;
                        if (!Physics.Raycast(origin, checkDirection, out RaycastHit tempHit, (hits[i].point - TargetShooter.transform.position).magnitude - .1f, CollisionMask, QueryTriggerInteraction.Collide))
                            return hits[i];
                    }
                }
            }
		}

		// If no candidate passes, the nearest hit is returned only when previousHit has a nonzero
		// distance; with the default argument the result is an empty hit.
		return hits.Count > 0 && previousHit.distance!=0 ? hits[0] : default;
	}

    public static Color debugColor = Color.red;

    /// <summary>
    /// Enters Launching and moves the hook in unscaled time. Flight time grows linearly from 0 at
    /// distance 1 to 0.1 s at WarpedChainLength, so 15.5 of a 30 range takes 0.05 s. The result
    /// code then decides between Locked and Retracting.
    /// </summary>
    private IEnumerator IsDeployingCoroutine(Vector3 direction, RotationPoint newPoint, int hookResult)
    {
        _activeState = GrapplingHookState.Launching;

        if (newPoint == null)
        {
            newPoint = new RotationPoint();
            newPoint.SetWorldOrigin(transform.position + direction);
        }
        Utils.DrawCircle(transform.position + direction, Quaternion.identity, 2, Color.red, 1f);
        Utils.DrawCross(transform.position + direction, 2, Color.red, 1f);

        Utils.DrawCircle(newPoint.GetWorldPoint(), Quaternion.identity, 2, Color.blue, 1f);
        Utils.DrawCross(newPoint.GetWorldPoint(), 2, Color.blue, 1f);

		float baseSpeed = .1f;
        float timeToShoot = Mathf.Lerp(0, baseSpeed, Mathf.InverseLerp(1, WarpedChainLength, direction.magnitude));

        Vector3 basePos = transform.position;
        for (float eT = 0; eT < timeToShoot; eT += Time.unscaledDeltaTime)
        {
            transform.position = Vector3.Lerp(basePos, newPoint.GetWorldPoint(), eT / timeToShoot);
            yield return null;
        }
        // Snaps to the exact target in case the last step fell short.
        transform.position = newPoint.GetWorldPoint();


        if (hookResult > 0)
        {
			if(hookResult == 1)
			{
				IsLocked = true;
				_activeState = GrapplingHookState.Locked;
				ImpactParticle.Play();

				OnHookHit?.Invoke();
			}
			else if(hookResult == 2)
            {
                Instantiate(PreventedParticle.gameObject, transform.position, Quaternion.identity, null)
                        .GetComponent<ParticleSystem>().Play();
                _activeState = GrapplingHookState.Retracting;

                OnHookHitInvalid?.Invoke();
            }
            else
            {
				_activeState = GrapplingHookState.Retracting;
                OnHookHitInvalid?.Invoke();
			}
            // Any hit whose collider has an IHookActivable is notified, even an invalid or drone
            // hit.
            if (newPoint.ColliderRef?.GetComponent<IHookActivable>() != null)
            {
                newPoint.ColliderRef?.GetComponent<IHookActivable>().HookActivation(new RaycastHit() { point = newPoint.GetWorldPoint(), normal= newPoint.Normal});
            }
        }
        else
        {
            OnHookMiss?.Invoke();
            _activeState = GrapplingHookState.Retracting;
        }
    }

    /// <summary>
    /// Waits one frame, then brings the hook back to HeadAnchor in unscaled time, up to 0.1 s
    /// scaled by distance over MaxChainLength, and ends in Idle.
    /// </summary>
    private IEnumerator RetractCoroutine()
    {
        yield return null;
		float baseSpeed = .1f;
		float timeToRetract = Mathf.Lerp(0, baseSpeed, Mathf.InverseLerp(1, MaxChainLength, (transform.position - HeadAnchor.position).magnitude));
        Vector3 basePos = transform.position;

        transform.rotation = HeadAnchor.rotation;
        for (float eT = 0; eT < timeToRetract; eT += Time.unscaledDeltaTime)
        {
            transform.position = Vector3.Lerp(basePos, HeadAnchor.position, eT / timeToRetract);
            yield return null;
        }
        transform.position = HeadAnchor.position;
        transform.rotation = HeadAnchor.rotation;

        _activeState = GrapplingHookState.Idle;
    }

	/// <summary>
	/// Runs each fixed step while Locked or Launching, so wrap points can already form during
	/// flight. It retracts if the hooked collider goes away.
	/// </summary>
	private IEnumerator LockedCoroutine(RotationPoint newPoint)
    {
		_rotationPointList.Add(newPoint);
		yield return new WaitForFixedUpdate();

		while (_activeState == GrapplingHookState.Locked || _activeState == GrapplingHookState.Launching)
		{
			//remove this check if the chain is kept active when the hook is not locked anymore
			if (_lockedCollider == null || !(_lockedCollider.enabled && _lockedCollider.gameObject.activeInHierarchy))
			{
				ForceRetract();
				yield break;
			}

            debugColor = Color.red;

			RotationPoint possibleSplitPoint;
			// A new point is added only if it lies more than 0.1 from the current active point and
			// the list holds fewer than 15.
			if (ProcessNewRotationPoint(CenterTransf.position, ActiveRotationPoint.GetWorldPoint(), out possibleSplitPoint) && Vector3.Distance(possibleSplitPoint.GetWorldPoint(), ActiveRotationPoint.GetWorldPoint())>.1f)
			{
                if(_rotationPointList.Count< _maxRotationPoints)
				    _rotationPointList.Add(new RotationPoint(possibleSplitPoint));
			}

            // Moves the existing points after any new point is added.
            ProcessRotationPointMovement();

            for (int i = 1; i < _rotationPointList.Count; i++)
            {
                Debug.DrawLine(_rotationPointList[i], _rotationPointList[i - 1], Color.green);
			}
			Debug.DrawLine(_rotationPointList.Last(), CenterTransf.position, Color.green);

			//This should be the last statement
			yield return new WaitForFixedUpdate();
		}
	}

	RaycastHit _hitRef;

	/// <summary>
	/// Casts from the shooter to the target, skipping the GoThrough layer. If blocked, it casts
	/// back from just past the target to find the opposite face. The new point sits at the closest
	/// point on the collider plus an offset along the averaged normals, and the cross of the two
	/// normals becomes its hinge axis.
	/// </summary>
	private bool ProcessNewRotationPoint(Vector3 Shooter, Vector3 targetPoint, out RotationPoint newPoint)
	{
		newPoint = null;
		Vector3 distVector = targetPoint - Shooter;
		Utils.DrawSphere(Shooter, 1f, debugColor);
		Utils.DrawSphere(targetPoint, 0.4f, debugColor);
		Debug.DrawRay(Shooter, distVector, debugColor, 0.02f);
		if (Physics.Raycast(Shooter, distVector.normalized, out _hitRef, distVector.magnitude, CollisionMask & ~(1 << LayerMask.NameToLayer("GoThrough"))))
		{
            if (Physics.Raycast(targetPoint + distVector.normalized * .2f, -distVector.normalized, out RaycastHit tmpHit, distVector.magnitude, CollisionMask & ~(1 << LayerMask.NameToLayer("GoThrough"))))
            {
                //Correct for contact angle
                Vector3 offset = (tmpHit.normal + _hitRef.normal).normalized * _rotationContactOffset;
                // Pushes out by at least the contact offset, or by the gap between the two hits if
                // that is larger, before snapping to the collider surface.
                Vector3 result = _hitRef.collider.ClosestPoint(_hitRef.point + offset.normalized * Mathf.Max(_rotationContactOffset, Vector3.Distance(_hitRef.point,tmpHit.point)));

                Debug.DrawRay(result, offset, Color.red, 3);

                Vector3 cross = Vector3.Cross(_hitRef.normal, tmpHit.normal).normalized;

                Debug.DrawRay(_hitRef.point, cross * 0.3f, Color.yellow, 5f);

                Utils.DrawSphere(_hitRef.point, _rotationContactOffset, Color.white, 3f);

                newPoint = new RotationPoint(result + offset, _hitRef.normal, cross, offset, _hitRef.collider);
    
                return true;
            }
		}
		return false;
	}

	/// <summary>
	/// Does nothing when disabled, already retracting or idle. Otherwise it stops every coroutine,
	/// including LockedCoroutine, before entering Retracting.
	/// </summary>
	public void ForceRetract()
	{
		if (!isActiveAndEnabled || _activeState == GrapplingHookState.Retracting)
		{
			return;
		}


		if (_activeState != GrapplingHookState.Idle)
		{
			StopAllCoroutines();
			_activeState = GrapplingHookState.Retracting;
		}
	}
	private RotationPoint centerTransfRotationPoint;
	private RotationPoint BeforeP;
	private RotationPoint P;
	private RotationPoint AfterP;

	/// <summary>
	/// Walks the points from last to index 1; index 0, the hooked surface, never moves. Each point
	/// slides along its hinge axis toward the line between its neighbours, snaps onto the nearest
	/// collider, and is removed when CheckRotationPointIsValid says it is no longer needed. Walking
	/// in reverse keeps the indices valid after RemoveAt.
	/// </summary>
	private void ProcessRotationPointMovement()
	{
		if (_rotationPointList.Count < 2)
			return;

        centerTransfRotationPoint = new RotationPoint();
        BeforeP =new RotationPoint();
        P=new RotationPoint();
        AfterP=new RotationPoint();
        for (int i = _rotationPointList.Count - 1; i >= 1; i--)
		{
			BeforeP.Set(_rotationPointList[i - 1]);
			P.Set(_rotationPointList[i]);

			if (_rotationPointList.Count - 1 > i)
			{
				AfterP = new RotationPoint(_rotationPointList[i + 1]);
			}
			else
			{
                centerTransfRotationPoint.SetWorldOrigin(CenterTransf.position);
                AfterP = centerTransfRotationPoint;
			}
			Vector3 normal = P.Cross;
			// Flips the hinge axis so it points toward the next point.
			normal = normal * Mathf.Sign(Vector3.Dot(AfterP.GetWorldPoint() - P.GetWorldPoint(), normal));

			// Projection of P onto the line from AfterP to BeforeP.
			Vector3 newPoint = AfterP + Vector3.Project(P.GetWorldPoint() - AfterP.GetWorldPoint(), BeforeP.GetWorldPoint() - AfterP.GetWorldPoint());

			// Moves a fraction 30 * unscaledDeltaTime of the way per step; at 0.02 s that is 0.6,
			// and Lerp clamps the fraction at 1.
			Vector3 intersect = P + Vector3.Lerp(Vector3.zero, Vector3.Project(newPoint - P, normal), 30f * Time.unscaledDeltaTime);

			Utils.DrawSphere(intersect, _rotationContactOffset, Color.green);

			Collider Ref = P.ColliderRef;

			Vector3 pointToAdd = Ref.ClosestPoint(intersect) + P.Offset;

			float distance = 0.01f;
			// If snapping moved the point more than 0.01, it uses the closest collider within 0.5
			// instead and adopts that collider as the reference.
			if ((pointToAdd - intersect).magnitude > distance)
			{
				Collider[] cols = Physics.OverlapSphere(intersect, .5f, CollisionMask & ~(1 << LayerMask.NameToLayer("GoThrough")));
				float tmpDist;
				float minDist = 1000;
				int index = 0;
				Vector3 output = pointToAdd;
				for (int c = 0; c < cols.Length; c++)
				{
					tmpDist = (cols[c].ClosestPoint(intersect) - intersect).magnitude;
					if (tmpDist < minDist)
					{
						minDist = tmpDist;
						output = cols[c].ClosestPoint(intersect);
						index = c;
					}
				}

				if(cols.Length>0)
				Ref = cols[Mathf.Clamp(index, 0, cols.Length - 1)];

				pointToAdd = output + P.Offset;
			}



			_rotationPointList[i].SetWorldOrigin(pointToAdd, Ref);


			if (!CheckRotationPointIsValid(_rotationPointList[i - 1], _rotationPointList[i], i < _rotationPointList.Count - 1 ? _rotationPointList[i + 1] : centerTransfRotationPoint))
			{
				Utils.DrawCross(_rotationPointList[i], 0.2f, Color.yellow, 5f);
				_rotationPointList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Returns false, meaning the point can go, when the straight line between its neighbours is
	/// clear and the short line from the point to its projection on that line is also clear.
	/// </summary>
	private bool CheckRotationPointIsValid(Vector3 pointBefore, Vector3 point, Vector3 pointAfter)
	{
		Debug.DrawLine(pointBefore, point, Color.white);
		Debug.DrawLine(point, pointAfter, Color.white);
		Debug.DrawLine(pointAfter, pointBefore, Color.white);

		Vector3 pointRelative = pointAfter + Vector3.Project(point - pointAfter, pointBefore - pointAfter);

		Debug.DrawLine(point, pointRelative, Color.white);
		if (!Physics.Linecast(pointAfter, pointBefore, CollisionMask & ~(1 << LayerMask.NameToLayer("GoThrough"))) && !Physics.Linecast(point + (point - pointRelative) * .01f, pointRelative, CollisionMask & ~(1 << LayerMask.NameToLayer("GoThrough"))))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Incenter: each vertex weighted by the length of its opposite side, divided by the perimeter.
	/// </summary>
	private Vector3 GetInsetCircleCenter(Vector3 pointA, Vector3 pointB, Vector3 pointC, float perimeter)
	{
		float a = (Vector3.Magnitude(pointB - pointC));
		float b = (Vector3.Magnitude(pointA - pointC));
		float c = (Vector3.Magnitude(pointA - pointB));
		return new Vector3((pointA.x * a + pointB.x * b + pointC.x * c) / perimeter, (pointA.y * a + pointB.y * b + pointC.y * c) / perimeter, (pointA.z * a + pointB.z * b + pointC.z * c) / perimeter);
	}

	/// <summary>
	/// |AB||AC|sin A is twice the triangle's area, so dividing by the perimeter gives the incircle
	/// radius.
	/// </summary>
	private float GetInsetCircleRadius(Vector3 pointA, Vector3 pointB, Vector3 pointC, float perimeter)
	{
		return (Vector3.Magnitude(pointA - pointB) * Vector3.Magnitude(pointA - pointC) * Mathf.Sin(Vector3.Angle((pointB - pointA).normalized, (pointC - pointA).normalized) * Mathf.Deg2Rad)) / perimeter;
	}

	private float GetTrianglePerimeter(Vector3 pointA, Vector3 pointB, Vector3 pointC)
	{
		return Vector3.Magnitude(pointA - pointB) + Vector3.Magnitude(pointB - pointC) + Vector3.Magnitude(pointC - pointA);
	}

	/// <summary>
	/// Returns 0 in Idle. Otherwise it sums the segments up to pointIndex and adds the distance
	/// from CenterTransf (or HeadAnchor) to the active point only when pointIndex reaches Count.
	/// With segments of 4 and 3 and a last point 5 from center, index 3 gives 12 and index 1 gives
	/// 4.
	/// </summary>
	private float GetChainLengthAtPoint(int pointIndex, bool fromHeadAnchor = false)
    {
        if(ActiveState == GrapplingHookState.Idle)
        {
            return 0;
        }
        float current = 0;

		if (pointIndex >= _rotationPointList.Count)
        {
			if(fromHeadAnchor)
				current += (HeadAnchor.position - ActiveRotationPoint).magnitude;
			else
				current += (CenterTransf.position - ActiveRotationPoint).magnitude;
		}

		for (int i = 1; i < _rotationPointList.Count && i <= pointIndex; i++)
        {
            current += (_rotationPointList[i].GetWorldPoint() - _rotationPointList[i - 1].GetWorldPoint()).magnitude;
        }

        return current;
    }


	/// <summary>
	/// A hit is hookable when it has a collider that is not on the PreventHook layer.
	/// </summary>
	private bool HitIsHookable(RaycastHit hit)
    {
        if (hit.collider == null)
            return false;

        if(hit.collider.gameObject.layer == LayerMask.NameToLayer("PreventHook"))
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// A single uncached raycast from the shooter itself, without the 0.5 offset, that overwrites
	/// _hitRef.
	/// </summary>
	public bool IsTargetHookable(out bool isHit)
	{
		Vector3 direction = TargetShooter.transform.forward * WarpedChainLength;

		isHit = Physics.Raycast(TargetShooter.transform.position, direction.normalized, out _hitRef, direction.magnitude, CollisionMask, QueryTriggerInteraction.Collide);

		return HitIsHookable(_hitRef);
	}

	public delegate void ChainStateChange(GrapplingHook hookChanging, GrapplingHookState newState, GrapplingHookState previousState);

    IEnumerator ChangeChainColorCoroutine(CubeMaterial.CubeType CubeTypeHit)
    {
        yield break;
    }
    #endregion
}
