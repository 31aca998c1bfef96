/*
 * On each bullet hit, spawns a copy of the impact particles at the first contact point, facing
 * along its normal. It then starts the particles and plays the bounce sound there, and it always
 * reports not being activated.
 */
using FMODUnity;
using UnityEngine;

public class ForceField : MonoBehaviour, IBulletActivable
{
    [SerializeField]
    private ParticleSystem _impactParticles = null;

    [EventRef]
    private string BounceSound = "event:/SFX/Environment/sfx_boss_shield_bounce";

    public void BulletActivation(RayCastCollisionCustom collision)
    {
        ParticleSystem hitparticles = Instantiate(_impactParticles, collision.contacts[0].point,
                               Quaternion.FromToRotation(Vector3.forward, collision.contacts[0].normal));
        hitparticles.gameObject.SetActive(true);
        hitparticles.Play();

        RuntimeManager.PlayOneShot(BounceSound, collision.contacts[0].point);
    }

    public bool GetBulletActivatedState() { return false; }
}
