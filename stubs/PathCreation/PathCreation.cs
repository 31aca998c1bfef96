// Stand-in for the PathCreator library: the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace PathCreation
{
    internal static class NamespaceAnchor
    {
    }
}
