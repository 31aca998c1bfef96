// Stand-in for DOTween: the game only names its namespace in a using; a namespace only reaches the game through a type, hence the internal anchor.
namespace DG.Tweening
{
    internal static class NamespaceAnchor
    {
    }
}
