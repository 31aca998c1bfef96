// Stand-in for SimpleJSON: the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace SimpleJSON
{
    internal static class NamespaceAnchor
    {
    }
}
