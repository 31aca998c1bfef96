// Stand-in for ProCamera2D: the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace Com.LuisPedroFonseca.ProCamera2D
{
    internal static class NamespaceAnchor
    {
    }
}
