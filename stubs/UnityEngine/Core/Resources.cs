// Stand-in for UnityEngine.Resources: the game's built-in assets are not there, so a load finds nothing, as Unity does for a missing path;
// the host or a test may place an asset at a path, as the Resources folder would hold it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) => s_Assets[path] = asset;
        public static Object Load(string path) => s_Assets.TryGetValue(path, out Object asset) && asset ? asset : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
