// Stand-in for UnityEngine.Physics: keeps gravity and whether queries hit triggers; casts and overlaps answer against the world bounds of the enabled colliders (no rotation, no shapes beyond them).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        const int Default = -5, All = -1;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;
        /// <summary>
        /// Only stored: the fixed step in these stubs never applies it, while Unity pulls each
        /// non-kinematic rigidbody that uses gravity.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static float defaultMaxAngularSpeed { get; set; } = 7f;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => First(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);
        /// <summary>
        /// The sphere is swept as a cube of half size radius against axis-aligned bounds, so it can
        /// hit with its corners where Unity's sphere, tested against the collider's real shape,
        /// would miss.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => First(Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => CapsuleCastAll(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;
        /// <summary>
        /// Swept as the axis-aligned box around the capsule, so a diagonal capsule covers more
        /// space than it does in Unity.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Cast((point1 + point2) * 0.5f, direction, Vector3.Max(point1 - point2, point2 - point1) * 0.5f + Vector3.one * radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => Copy(CapsuleCastAll(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Length > 0;
        /// <summary>
        /// Measures the distance to each collider's world bounds rather than to its shape as Unity
        /// does, so a sphere near a rotated or round collider can report an overlap that Unity
        /// would not.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => Copy(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        // The capsule as the box around it.
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            OverlapBox((point0 + point1) * 0.5f, Vector3.Max(point0 - point1, point1 - point0) * 0.5f + Vector3.one * radius, Quaternion.identity, layerMask, queryTriggerInteraction);
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => Copy(OverlapCapsule(point0, point1, radius, layerMask, queryTriggerInteraction), results);
        /// <summary>
        /// The orientation is ignored and the box stays axis-aligned, unlike Unity, which rotates
        /// it; each collider is tested only by its bounds.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => Touches(c.bounds, center - halfExtents, center + halfExtents)).ToArray();
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => Copy(OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);

        // The enabled colliders of active objects in the mask's layers; triggers when the query asks to collide with them, or leaves it to queriesHitTriggers.
        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers) =>
            GameObject.s_All.ToArray().Where(go => go && go.activeInHierarchy && (layerMask & 1 << go.layer) != 0).SelectMany(go => go.GetComponents<Collider>())
                .Where(c => c.enabled && (!c.isTrigger || triggers == QueryTriggerInteraction.Collide || triggers == Global && queriesHitTriggers));

        // A box of the given half size swept along the direction against each collider's bounds, nearest hit first; a collider it starts in is not hit.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 half, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders(layerMask, triggers))
            {
                Bounds b = c.bounds;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    float lo = b.min[i] - half[i], hi = b.max[i] + half[i];
                    if (d[i] == 0f) { if (origin[i] < lo || origin[i] > hi) far = -1f; continue; }
                    float t0 = (lo - origin[i]) / d[i], t1 = (hi - origin[i]) / d[i];
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    if (t0 > near) { near = t0; axis = i; }
                    far = Mathf.Min(far, t1);
                }
                if (near < 0f || near > far || near > maxDistance) continue;
                Vector3 normal = Vector3.zero;
                normal[axis] = -Mathf.Sign(d[axis]);
                hits.Add(new RaycastHit { point = b.ClosestPoint(origin + d * near), normal = normal, distance = near, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool Touches(Bounds b, Vector3 min, Vector3 max) =>
            b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y && b.min.z <= max.z && b.max.z >= min.z;

        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Copy<T>(T[] found, T[] results)
        {
            int n = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider == null ? null : collider.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Transform transform => rigidbody != null ? rigidbody.transform : collider == null ? null : collider.transform;
        public GameObject gameObject => collider == null ? null : collider.gameObject;
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
    }
}
