/*
 * Plays the character's particle effects by name: a child particle system in place, or a copy of
 * it left in the world where it stands, removed once its duration is over.
 */
using UnityEngine;

public class AnimationToolkit : MonoBehaviour
{
    public void ActivateParticle(string particleName)
    {
        GetParticle(particleName)?.Play();
    }

    public void ActivateParticleDetached(string particleName)
    {
        ParticleSystem source = GetParticle(particleName);
        if (source == null)
        {
            return;
        }
        ParticleSystem copy = Instantiate(source, source.transform.position, source.transform.rotation);
        copy.Play();
        Destroy(copy.gameObject, copy.main.duration);
    }

    private ParticleSystem GetParticle(string particleName)
    {
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            if (particle.name == particleName)
            {
                return particle;
            }
        }
        return null;
    }
}
