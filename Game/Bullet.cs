/*
 * Moves a bullet along a precomputed chain of raycast points instead of using physics, bouncing by
 * reflecting the ray off each surface hit. Shoot fills a queue of points by casting segments whose
 * total length is speed × refresh rate. FixedUpdate then slides the bullet from the previous point
 * toward the next by speed × fixed delta time. On reaching a point with a collider,
 * OnCollisionEnterCustom activates any IBulletActivable parents, plays a bounce sound and uses up
 * one impact. The bullet destroys itself when its lifetime ends, when its impacts run out, when a
 * valid contact activates a target, or when the shooter's OnKill fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

/// <summary>
/// Custom bullet for Cyberhook. Associated to the ACharacterController shooter. Operates raycasts only, on motion.
/// </summary>
public class Bullet : MonoBehaviour
{
    // --- Custom properties
    public float _bulletSpeed = 200;
    /// <summary>
    /// Upper bound on collisions and on segments cast per recast; copied into _remainingImpacts by
    /// each Shoot.
    /// </summary>
    public int _maxBulletImpacts = 10;
    public float _bulletMaxLifeTime = 5;
    [NonSerialized] public bool HasHitActivable;
    /// <summary>
    /// Seconds of travel covered by one batch of raycasts: speed 200 with 0.2 gives 40 units of
    /// path per recast, bounces included.
    /// </summary>
    [SerializeField] protected float _bulletRaycastRefreshRate = 0.2f;
    /// <summary>
    /// Picks scaled or unscaled time for movement, lifetime and the trail delay.
    /// </summary>
    [SerializeField] protected bool _isTimeScaled;

    // --- bullet logic

    [Space]
    [SerializeField][EventRef]
    protected string BounceSound = "event:/SFX/Environment/sfx_env_bullet_bounce";
    /// <summary>
    /// Impacts left before destruction; it also caps how many segments ProcessRaycastStaticBullet
    /// casts.
    /// </summary>
    private int _remainingImpacts;
    [SerializeField] protected LayerMask BulletCollisionMask;
    /// <summary>
    /// Layers that CheckImpactIsStillValid looks for around a contact before an activable is
    /// triggered.
    /// </summary>
    [SerializeField] protected LayerMask BulletDestructionMask;

    // --- Trail control

    protected float _trailDelayActivation = 0.03f;

    // --- bullet runtime properties

    protected ACharacterController _shooter;
    protected TrailRenderer _trail;
    protected float _originaltrailTime;
    protected float _timeSinceShot;
    protected float _fullDistanceTraveled;
    /// <summary>
    /// Distance covered since _previousRaycastHit, compared with _nextRaycastHit.distance, which is
    /// the length of the current segment.
    /// </summary>
    protected float _distanceLastPointTravelled;
    protected bool _wasShot;
    protected Vector3 _startScale;

    /// <summary>
    /// After the first point it is the raw difference between two points, not a unit vector, so
    /// code that needs a unit vector normalizes it.
    /// </summary>
    protected Vector3 _activeDirection;
    protected RaycastHit _previousRaycastHit, _nextRaycastHit;
    /// <summary>
    /// Points not yet reached, in travel order; SelectNextPoint refills it from the current
    /// position when it runs empty.
    /// </summary>
    protected Queue<RaycastHit> _hitsToLink = new Queue<RaycastHit>();
    /// <summary>
    /// Limits immediate re-casts in MoveToNextPoint: from 1 it allows two in a row (at 1, then at
    /// 0) before falling through; it is reset to 1 on a normal move.
    /// </summary>
    int frameSafety = 1;

    /// <summary>
    /// Fixed-step deltas because movement runs in FixedUpdate.
    /// </summary>
    protected virtual float GetDeltaTime() => _isTimeScaled ? UnityEngine.Time.fixedDeltaTime : UnityEngine.Time.fixedUnscaledDeltaTime;

    /// <summary>
    /// Synthetic starting point at the bullet's position with zero distance, used as the start of
    /// the first segment.
    /// </summary>
    protected RaycastHit GenerateBasePoint(Vector3 dir) => new RaycastHit() { point = transform.position, distance = 0, normal = dir };

    public void Shoot(ACharacterController shooter)
    {
        Shoot(shooter, shooter.AimTransform.forward);
    }

    /// <summary>
    /// Order matters: _activeDirection and _previousRaycastHit must be set before RecastHitsToLink
    /// and SelectNextPoint read them. The first cast starts from the shooter's AimTransform, not
    /// from the bullet.
    /// </summary>
    public void Shoot(ACharacterController shooter, Vector3 direction)
    {
        _shooter = shooter;

        _wasShot = true;
        _fullDistanceTraveled = _distanceLastPointTravelled = 0;
        HasHitActivable = false;
        _startScale = transform.localScale;
        _timeSinceShot = 0;
        _remainingImpacts = _maxBulletImpacts;
        _activeDirection = direction;
        _previousRaycastHit = GenerateBasePoint(direction);
        RecastHitsToLink(direction, true);
        _nextRaycastHit = SelectNextPoint();
        shooter.OnKill += OnShooterDie;
        // Scale starts at zero and ProcessMovement grows it back over the first 0.03 s.
        transform.localScale = Vector3.zero;
        _trail = GetComponentInChildren<TrailRenderer>(true);
        _originaltrailTime = _trail.time;
        // LateUpdate turns emission on once _trailDelayActivation has counted down.
        _trail.emitting = false;
    }

    void FixedUpdate()
    {
        ProcessTrailTime();
        ProcessMovement();
    }

    protected virtual void ProcessTrailTime()
    {
        // Trail length follows the time scale, but at 0.1 or below it keeps its last value.
        if (Time.timeScale > 0.1f)
            _trail.time = _originaltrailTime * Time.timeScale;
    }

    protected virtual void ProcessMovement()
    {
        // Stops all movement once BulletDestroy has run, since Destroy only removes the object
        // later in the frame.
        if (!_wasShot || HasHitActivable) return;

        _timeSinceShot += GetDeltaTime();
        if (_timeSinceShot > _bulletMaxLifeTime)
        {
            BulletDestroy(new Vector3());
            return;
        }

        // Example: speed 200 with a 0.02 s step moves 4 units per step.
        float movementLength = _bulletSpeed * GetDeltaTime();

        _fullDistanceTraveled += movementLength;
        _distanceLastPointTravelled += movementLength;

        transform.position = GetMovementLerp();

        // Full size is reached at 0.03 s; Lerp clamps beyond that.
        transform.localScale = Vector3.Lerp(Vector3.zero, _startScale, _timeSinceShot / 0.03f);

        // At most one point is passed per step; any overshoot carries into the next segment.
        if (_distanceLastPointTravelled >= _nextRaycastHit.distance)
            MoveToNextPoint();
    }

    protected virtual void MoveToNextPoint()
    {
        transform.position = _nextRaycastHit.point;
        // Keeps the overshoot: for a 3-unit segment with 4 units travelled, the bullet starts 1
        // unit into the next one.
        _distanceLastPointTravelled -= _nextRaycastHit.distance;

        // Result of the collision: 0 means go on along the queue, 1 means the contact was already
        // activated or not valid so re-cast, and 2 means the bullet was destroyed. Points without
        // a collider, the ends of rays, skip collision.
        int colSuccess = 0;
        if (_nextRaycastHit.collider != null)
            colSuccess = OnCollisionEnterCustom(MakeCollisionFromRaycast(_nextRaycastHit));

        if (colSuccess == 2) // success & destroy
            return;
        // The rest of the queue is dropped and new points are cast from here along the current
        // direction. At least one impact is kept so the cast yields a point, and the recursive
        // call handles the new first point in the same step.
        if (colSuccess == 1 && frameSafety >= 0)
        {
            _remainingImpacts = Mathf.Max(_remainingImpacts, 1);
            _hitsToLink.Clear();
            RecastHitsToLink(_activeDirection.normalized);
            _nextRaycastHit = SelectNextPoint();
            frameSafety--;

            MoveToNextPoint();
        }
        else
        {
            frameSafety = 1;
            Utils.DrawCross(transform.position, 1, Color.yellow, 5);
            // The next segment's direction is the vector between the two points; it feeds later
            // recasts and the relative velocity.
            _previousRaycastHit = _nextRaycastHit;
            _nextRaycastHit = SelectNextPoint();
            _activeDirection = _nextRaycastHit.point - _previousRaycastHit.point;
        }
    }

    protected virtual Vector3 GetMovementLerp()
    {
        return Vector3.Lerp(_previousRaycastHit.point, _nextRaycastHit.point, _distanceLastPointTravelled / _nextRaycastHit.distance);
    }

    protected RayCastCollisionCustom MakeCollisionFromRaycast(RaycastHit hit)
    {
        return MakeCollisionFromRaycast(hit, null);
    }

    /// <summary>
    /// Wraps a single raycast hit as a collision record: velocity from the current direction and
    /// speed, and the hit point and normal as the only contact.
    /// </summary>
    protected RayCastCollisionCustom MakeCollisionFromRaycast(RaycastHit hit, Collider colliderOverride)
    {
        RayCastCollisionCustom colli = new RayCastCollisionCustom();

        colli.relativeVelocity = _activeDirection.normalized * _bulletSpeed;
        colli.rigidbody = hit.rigidbody;
        colli.collider = colliderOverride ?? hit.collider;
        colli.transform = hit.transform;
        // Null when the hit has no collider.
        colli.gameObject = hit.collider?.gameObject;
        colli.contacts = new ContactPointCustom[1] { new ContactPointCustom() { point = hit.point, normal = hit.normal } };
        colli.collisionSender = gameObject;

        return colli;
    }

    RaycastHit SelectNextPoint()
    {
        if (_hitsToLink.Count == 0)
        {
            // Casts from the current transform position along the current direction.
            RecastHitsToLink(_activeDirection);
        }
        // The recast adds at least one point whenever _remainingImpacts is above zero.
        return _hitsToLink.Dequeue();
    }

    void RecastHitsToLink(Vector3 customDir = default, bool useShooterPos = false)
    {
        // A zero vector, the default, falls back to the active direction.
        customDir = customDir.sqrMagnitude == 0 ? _activeDirection : customDir;
        RaycastHit[] hits = ProcessRaycastStaticBullet(customDir, _bulletSpeed * _bulletRaycastRefreshRate, useShooterPos);
        for (int i = 0; i < hits.Length; i++)
            _hitsToLink.Enqueue(hits[i]);
    }

    private void LateUpdate()
    {
        if (_trail == null) return;
        if (_trail.emitting) return;

        // The check runs before the decrement, so emission starts on the first LateUpdate after
        // the delay reaches zero; after that the early return skips this.
        _trail.emitting = _trailDelayActivation <= 0;
        _trailDelayActivation -= _isTimeScaled ? UnityEngine.Time.deltaTime : UnityEngine.Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Process raycast bullets with static impacts 
    /// </summary>
    /// <returns></returns>
    protected virtual RaycastHit[] ProcessRaycastStaticBullet(Vector3 originalDirection, float customRayLength, bool useShooterPos = false)
    {
        if (_remainingImpacts <= 0)
            Debug.Log("Bullet doesn't have any allowed impacts anymore, should be destroying !");

        List<RaycastHit> hits = new List<RaycastHit>(_maxBulletImpacts);
        Ray rayTest = new Ray(useShooterPos ? _shooter.AimTransform.position : transform.position, originalDirection);
        RaycastHit hitExtraPoint = new RaycastHit();
        // Each pass casts one segment. A hit reflects the ray about its normal and continues with
        // the remaining length, while a miss adds an end point and stops. Example: length 40 with
        // a hit at 15 leaves a 25-unit segment from the hit point.
        for (int i = 0; i < _remainingImpacts; i++)
        {
            if (CustomRaycast(rayTest, out hitExtraPoint, customRayLength))
            {
                hits.Add(hitExtraPoint);
                rayTest.origin = hitExtraPoint.point;
                rayTest.direction = Vector3.Reflect(rayTest.direction, hitExtraPoint.normal);

                customRayLength -= hitExtraPoint.distance;
                Debug.DrawRay(rayTest.origin, rayTest.direction * customRayLength, Color.white, 5);
            }
            else
            {
                // Minimum 0.1 keeps the end point ahead of the origin when bounces used up almost
                // all of the length.
                customRayLength = Mathf.Max(0.1f, customRayLength);
                hits.Add(new RaycastHit() { point = rayTest.origin + rayTest.direction * customRayLength, distance = customRayLength });
                Debug.DrawRay(rayTest.origin, rayTest.direction * customRayLength, Color.red, 5);
                break;
            }
        }

        hits.TrimExcess(); // creates a new array with the exact needed capacity internally, and discard the old data
        return hits.ToArray();
    }

    protected virtual bool CustomRaycast(Ray rayTest, out RaycastHit newHit, float customRayLength)
    {
        return Physics.Raycast(rayTest, out newHit, customRayLength, BulletCollisionMask);
    }

    private void OnShooterDie(GameObject unused)
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Called everytime there's a collision with the bullet
    /// </summary>
    /// <param name="colli">Colliding data (ContactPoints of the collider, etc.)</param>
    /// <returns></returns>
    public virtual int OnCollisionEnterCustom(RayCastCollisionCustom colli)
    {
        // Impact effect placed at the collider point closest to 3 units out along the contact
        // normal.
        ImpactShaderUtil.AddImpact(colli.collider.ClosestPoint(colli.contacts[0].point + colli.contacts[0].normal * 3));
        // Searches the hit object and its parents, including inactive components.
        IBulletActivable[] activables = colli.gameObject.GetComponentsInParent<IBulletActivable>(true);
        foreach (IBulletActivable interact in activables)
        {
            // Already activated targets are skipped; if the last one in the array is skipped, 1 is
            // returned so the caller re-casts.
            if (interact.GetBulletActivatedState())
            {
                if (interact == activables[activables.Length - 1]) return 1;
                continue;
            }

            // Needs a BulletDestructionMask collider within 0.2 units of the contact.
            if (!CheckImpactIsStillValid(colli.contacts[0].point)) // routine to check if we actually got a new good impact
            {
                if (interact == activables[activables.Length - 1])
                {
                    Debug.Log("Contact is not valid");
                    return 1;
                }
                continue;
            }

            // The first valid target destroys the bullet at the contact, which sets
            // HasHitActivable; later targets in the array are still activated.
            if (!HasHitActivable)
                BulletDestroy(colli.contacts[0].point);

            Impact(interact, colli);
        }

        // Adds the contact to the trail so the trail bends at the bounce.
        _trail.AddPosition(colli.contacts[0].point);
        RuntimeManager.PlayOneShot(BounceSound, gameObject.transform.position);

        _remainingImpacts--;
        if (_remainingImpacts <= 0)
            BulletDestroy(colli.contacts[0].point);

        // Also 2 when the impacts just ran out, because BulletDestroy sets HasHitActivable.
        return HasHitActivable ? 2 : 0;
    }

    /// <summary>
    /// Destroy bullet & do all calculation needed. As it might be called when it checks rigidbody impacts, this needs to be possible for several shooters instantly
    /// </summary>
    public void BulletDestroy(Vector3 impactPoint = default)
    {
        // Repeated calls in the same frame, from several shooters, do nothing after the first.
        if (!_wasShot) return;

        // The zero vector means keep the current position; lifetime expiry passes it.
        if (impactPoint != default)
            transform.position = impactPoint;

        HasHitActivable = true;

        _timeSinceShot = 0;
        _wasShot = false;

        Destroy(gameObject);
    }

    private void Impact(IBulletActivable destructibleElement, RayCastCollisionCustom colliData)
    {
        destructibleElement.BulletActivation(colliData);
    }

    protected virtual bool CheckImpactIsStillValid(Vector3 pos)
    {
        return Physics.CheckSphere(pos, .2f, BulletDestructionMask);
    }

    /// <summary>
    /// Detaches the trail so it outlives the bullet, restores its unscaled length, and destroys it
    /// after that many seconds.
    /// </summary>
    void UnParentTrail()
    {
        TrailRenderer trail = GetComponentInChildren<TrailRenderer>(true);
        if (trail == null) return;

        trail.transform.parent = null;
        trail.time = _originaltrailTime;

        Destroy(trail.gameObject, _originaltrailTime);
    }

    private void OnDestroy()
    {
        if (Application.isPlaying)
            UnParentTrail();

        // Drops the OnKill subscription made in Shoot.
        _shooter.OnKill -= OnShooterDie;
        _shooter = null;
    }
}
