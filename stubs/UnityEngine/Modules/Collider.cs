// Stand-in for UnityEngine.Collider and its box, sphere and capsule shapes: keeps its shape; bounds from its transform and size.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Bounds LocalBounds => new Bounds();

        public Bounds bounds => ToWorld(transform, LocalBounds);

        internal static Bounds ToWorld(Transform t, Bounds l)
        {
            var b = new Bounds(t.TransformPoint(l.center), Vector3.zero);
            for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(l.center + Vector3.Scale(l.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
            return b;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        /// <summary>
        /// Returns the nearest point of the world-space box from bounds, so spheres, capsules and
        /// rotated boxes give a point on that box; Unity returns the nearest point on the
        /// collider's own shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => ClosestPointOnBounds(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (2f * radius));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 e = Vector3.one * radius;
                e[direction] = Mathf.Max(radius, height * 0.5f);
                return new Bounds(center, e * 2f);
            }
        }
    }
}
