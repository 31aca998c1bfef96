// Stand-in for UnityEngine.AssetBundle: a bundle file that is not there gives null, as in Unity; an opened bundle's assets cannot be read here, so none is found,
// but the manifest bundle's AssetBundleManifest, which is read from the text manifest Unity's build writes beside it (each Name: with its Dependency_N: lines).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private string _path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (File.Exists(path)) return new AssetBundle { name = Path.GetFileName(path), _path = path };
            Debug.LogError($"Unable to open archive file: {path}");
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.Complete();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            typeof(T) == typeof(AssetBundleManifest) && name.ToLower() == "assetbundlemanifest" ? AssetBundleManifest.Read(_path + ".manifest") as T : null;
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) => DestroyImmediate(this);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, List<string>> _dependencies = new Dictionary<string, List<string>>();

        // No text manifest gives an empty manifest.
        internal static AssetBundleManifest Read(string path)
        {
            var manifest = new AssetBundleManifest { name = "AssetBundleManifest" };
            List<string> current = null;
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    string text = line.Trim();
                    int colon = text.IndexOf(':');
                    string value = colon < 0 ? "" : text.Substring(colon + 1).Trim();
                    if (text.StartsWith("Name:")) manifest._dependencies[value] = current = new List<string>();
                    else if (text.StartsWith("Dependency_") && current != null) current.Add(value);
                }
            return manifest;
        }

        public string[] GetDirectDependencies(string assetBundleName) =>
            _dependencies.TryGetValue(assetBundleName, out List<string> direct) ? direct.ToArray() : new string[0];

        // The direct dependencies, then theirs, each once.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>(GetDirectDependencies(assetBundleName));
            for (int i = 0; i < all.Count; i++)
                foreach (string dependency in GetDirectDependencies(all[i]))
                    if (dependency != assetBundleName && !all.Contains(dependency)) all.Add(dependency);
            return all.ToArray();
        }
    }
}
