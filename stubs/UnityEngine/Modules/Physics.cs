// Stand-in for UnityEngine.Physics: keeps gravity; casts and overlaps find no hit, as nothing is simulated.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        const int Default = -5, All = -1;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) { hitInfo = default; return false; }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) { hitInfo = default; return false; }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) { hitInfo = default; return false; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => new RaycastHit[0];
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => new RaycastHit[0];
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global) => false;
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => new Collider[0];
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => 0;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => new Collider[0];
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => new Collider[0];
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = All, QueryTriggerInteraction queryTriggerInteraction = Global) => 0;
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
