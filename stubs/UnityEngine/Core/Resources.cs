// Stand-in for UnityEngine.Resources: the game's built-in assets are not there, so a load finds nothing, as Unity does for a missing path.
namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => null;
        public static T Load<T>(string path) where T : Object => null;
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
