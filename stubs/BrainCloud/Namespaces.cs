// Stand-in for brainCloud's common types and bundled JsonFx: the game only names their namespaces in usings; a namespace only reaches the game through a type, hence the internal anchors.
namespace BrainCloud.Common
{
    internal static class NamespaceAnchor
    {
    }
}

namespace BrainCloud.JsonFx.Json
{
    internal static class NamespaceAnchor
    {
    }
}
