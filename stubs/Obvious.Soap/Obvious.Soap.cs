// Stand-in for Soap (Obvious.Soap): the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace Obvious.Soap
{
    internal static class NamespaceAnchor
    {
    }
}
