// Stand-in for UnityEngine.Profiling: the game only names the namespace in a using; the internal anchor keeps it visible.
namespace UnityEngine.Profiling
{
    internal static class NamespaceAnchor { }
}
