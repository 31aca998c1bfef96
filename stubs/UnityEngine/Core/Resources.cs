// Stand-in for UnityEngine.Resources: the game's built-in assets are not there, so a load finds nothing, as Unity does for a missing path;
// the host or a test may place an asset at a path, as the Resources folder would hold it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) => s_Assets[path] = asset;
        public static Object Load(string path) => s_Assets.TryGetValue(path, out Object asset) && asset ? asset : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        // The assets of type T placed at the path or under it, as the folder or the file there holds them.
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_Assets.Where(a => (a.Key == path || a.Key.StartsWith(path + "/")) && a.Value is T && a.Value).Select(a => (T)a.Value).ToArray();
    }
}
