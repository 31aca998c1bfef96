// Stand-in for UnityEngine.Rigidbody: keeps its velocities and flags, moves through its transform; forces change velocity, and each fixed step
// moves a non-kinematic body by its velocity, slowed by its drag (no gravity of its own and no collision response: contacts are raised by the scene).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        const float mass = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void MovePosition(Vector3 position) => transform.position = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
            velocity += mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;
        }

        // The physics step after FixedUpdate.
        internal static void Step()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go && go.activeInHierarchy)
                    foreach (Rigidbody body in go.GetComponents<Rigidbody>())
                        if (!body.isKinematic)
                        {
                            body.velocity *= Mathf.Max(0f, 1f - body.drag * Time.fixedDeltaTime);
                            body.position += body.velocity * Time.fixedDeltaTime;
                        }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 dir = position - (explosionPosition - Vector3.up * upwardsModifier);
            float dist = dir.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            AddForce(dir.normalized * explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f), mode);
        }
    }
}
