/*
 * Drone bullet that advances on the drone's custom time scale and sweeps a sphere whose radius
 * follows SphereRadiusCurve over the distance travelled. Collision handling is skipped, returning
 * 1, while timeScale is 0.9 or less, and the trail lengthens as time slows.
 */
using UnityEngine;

public class EnemyDronBullet : Bullet {
    [Header("Sphere cast")]
    public AnimationCurve SphereRadiusCurve;
    private RaycastHit _raycastSeek;

    protected override float GetDeltaTime() {
        if (!_isTimeScaled) {
            return Time.fixedUnscaledDeltaTime;
        }
        else {
            return EnemyDronController.CustomFixedDeltaTime;
        }
    }

    public override int OnCollisionEnterCustom(RayCastCollisionCustom colli) {
        if (Time.timeScale > 0.9f) {
            return base.OnCollisionEnterCustom(colli);
        }

        return 1;
    }

    protected override void ProcessTrailTime() {
        if (EnemyDronController.CustomTimeScale < 0.1f) {
            // Below a custom scale of 0.1 the trail time is fixed rather than divided. Above it,
            // for example, a scale of 0.5 doubles the original trail time.
            _trail.time = 1000;
        }
        else {
            _trail.time = _originaltrailTime / EnemyDronController.CustomTimeScale;
        }
    }

    protected override bool CustomRaycast(Ray rayTest, out RaycastHit newHit, float customRayLength) {
        return Physics.SphereCast(rayTest, SphereRadiusCurve.Evaluate(_fullDistanceTraveled), out newHit, customRayLength, (int) BulletCollisionMask);
    }
}
