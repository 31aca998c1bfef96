/*
 * Makes a player bullet home in on a target. While the bullet checks its path, a sphere cast with
 * a radius that grows by distance travelled can lock onto a target on the given layers. From then
 * on, movement curves toward that target's live position, and reaching the next point counts as a
 * collision with it.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerBullet : Bullet
{
    #region Variables

    [Header("Sphere cast")]
    public AnimationCurve SphereRadiusCurve;
    public LayerMask SphereCastLayerMask;

    Vector3 _hitOffset;
    private RaycastHit _raycastSeek;


    #endregion
    private bool _isSeeking;



    protected override Vector3 GetMovementLerp()
    {
        if (_isSeeking && _raycastSeek.transform != null)
        {
            // Both lerps use t = distance travelled / next hit distance. The aim point slides from
            // the next hit toward the target's current position plus offset, and the bullet moves
            // from the previous hit toward that aim point; at t = 0.5 the aim point is halfway
            // between the next hit and the target.
            return Vector3.Lerp(_previousRaycastHit.point, Vector3.Lerp(_nextRaycastHit.point, _raycastSeek.transform.position + _hitOffset, _distanceLastPointTravelled / _nextRaycastHit.distance), _distanceLastPointTravelled / _nextRaycastHit.distance);
        }
        return base.GetMovementLerp();
    }

    protected override void MoveToNextPoint()
    {
        if (_isSeeking && _raycastSeek.transform != null)
        {
            // Once seeking, arriving always ends in a hit built from the stored sphere-cast
            // result.
            OnCollisionEnterCustom(MakeCollisionFromRaycast(_raycastSeek));
            return;
        }

        base.MoveToNextPoint();
    }

    protected override bool CheckImpactIsStillValid(Vector3 pos)
    {
        return true;
    }
    public override int OnCollisionEnterCustom(RayCastCollisionCustom colli)
    {
        return base.OnCollisionEnterCustom(colli);
    }



    protected override RaycastHit[] ProcessRaycastStaticBullet(Vector3 originalDirection, float customRayLength, bool useShooterPos = false)
    {
        if (!_isSeeking)
        {

            // Runs only until the first hit, so the bullet locks onto one target; the radius is
            // read from the curve at the total distance travelled.
            if (Physics.SphereCast(new Ray(useShooterPos ? _shooter.AimTransform.position : transform.position, originalDirection), SphereRadiusCurve.Evaluate(_fullDistanceTraveled), out RaycastHit sphereHitInfo, customRayLength, SphereCastLayerMask))
            {
                _isSeeking = true;
                // The offset from the target's pivot to the hit point lets the aim follow the
                // target as it moves.
                _hitOffset = sphereHitInfo.point - sphereHitInfo.transform.position;
                _raycastSeek = sphereHitInfo;
            }
        }


        return base.ProcessRaycastStaticBullet(originalDirection, customRayLength, useShooterPos);

    }
}
