// Stand-in for Odin Inspector (Sirenix): the game only names these namespaces in usings; a namespace only reaches the game through a type, hence the internal anchor.
namespace Sirenix.OdinInspector.Editor
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Sirenix.Utilities
{
    internal static class NamespaceAnchor
    {
    }
}
