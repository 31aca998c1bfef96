// Stand-in for the engine namespaces that the game names only in a using (Animations, Playables, VFX, Localization tables).
namespace UnityEngine.Animations
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.Playables
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.VFX
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.Localization.Tables
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}
