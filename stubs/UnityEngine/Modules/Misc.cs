// Stand-in for UnityEngine's WindZone and Gizmos: a wind zone is a plain component; gizmos draw nothing.
namespace UnityEngine
{
    public class WindZone : Component { }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
