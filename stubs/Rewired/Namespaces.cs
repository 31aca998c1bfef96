// Stand-in for Rewired's utility and controller-extension namespaces: the game only names them in usings; a namespace only reaches the game through a type, hence the internal anchor.
namespace Rewired.Utils
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Rewired.ControllerExtensions
{
    internal static class NamespaceAnchor
    {
    }
}
