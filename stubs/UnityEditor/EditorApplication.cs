// Stand-in for the UnityEditor names the game's editor parts use: EditorApplication keeps its play state; the other namespaces are named in usings only.
namespace UnityEditor
{
    public static class EditorApplication
    {
        public static bool isPlaying { get; set; } = true;
    }
}

namespace UnityEditor.SceneManagement
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}

namespace UnityEditor.Localization
{
    // Keeps the namespace that the game names in a using.
    internal static class NamespaceAnchor { }
}
