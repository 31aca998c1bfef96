// Stand-in for Curvy's generator modules: the game only names their namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace FluffyUnderware.Curvy.Generator.Modules
{
    internal static class NamespaceAnchor
    {
    }
}
