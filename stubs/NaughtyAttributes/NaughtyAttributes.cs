// Stand-in for NaughtyAttributes: the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace NaughtyAttributes
{
    internal static class NamespaceAnchor
    {
    }
}
