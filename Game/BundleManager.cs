/*
 * Loads and unloads Unity AssetBundles from per-platform folders under the game's data path, using
 * the build's global manifest to resolve dependencies. Init reads the manifest once. The coroutine
 * loaders then bring in a bundle's dependencies and the bundle itself through
 * LoadSingleBundleAsyncCoroutine, which records each loaded bundle in _loadedBundlesDico so later
 * requests reuse it. LevelBundleSwitch unloads the previous level's bundle and the dependencies
 * the next level doesn't share, then hands back the loader for the next level. HasDLC checks
 * whether a DLC's bundle path exists and caches positive answers.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.IO;
using Object = UnityEngine.Object;
using UnityEngine.Events;
using TMPro;

    public class BundleManager : GenericSingleton<BundleManager>
    {
        #region Members
        public const string AssetBundlePath = "AssetBundles/{0}";
        public DLCHelper DLCHelperRef;

        /// <summary>
        /// Keyed by lowercase bundle name, because LoadSingleBundleAsyncCoroutine lowercases the
        /// name before adding it. Lookups that don't lowercase, such as the unload methods, must be
        /// passed the lowercase name to find an entry.
        /// </summary>
        public Dictionary<string, AssetBundle> _loadedBundlesDico = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// Static, so it is shared by every caller of the static HasDLC. It only ever holds tags
        /// that passed the check; failed tags are checked again on each call.
        /// </summary>
        static List<string> _validDLCCache = new List<string>();

        /// <summary>
        /// Set only by Init when asset bundles are enabled. Dependency lookups in
        /// LoadDependenciesAsync and LevelBundleSwitch need it, so they must only run with asset
        /// bundles enabled.
        /// </summary>
        private AssetBundleManifest _manifestGlobal;
        #endregion Members



        #region Methods
        /// <summary>
        /// Builds dataPath/AssetBundles/&lt;platform&gt;/&lt;name&gt;. Windows player and editor
        /// both map to the StandaloneWindows64 folder; any other platform uses the RuntimePlatform
        /// enum name as the folder name, e.g. OSXPlayer gives AssetBundles/OSXPlayer/&lt;name&gt;.
        /// </summary>
        public static string GetAssetBundlePathForPlatform(string assetBundleName)
        {
            string path = Application.dataPath + "/";

            // Windows redirection
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) return Path.Combine(path, String.Format(AssetBundlePath, "StandaloneWindows64"), assetBundleName);

            return Path.Combine(path, String.Format(AssetBundlePath, Application.platform.ToString()), assetBundleName);
        }

        protected override void Init()
        {
            if (!MainManager.USING_ASSETBUNDLES)
            {
                Debug.Log("Deactivated BundleManager");
                return;
            }


            // The manifest bundle has the same name as its platform folder, so on Windows this
            // opens AssetBundles/StandaloneWindows64/StandaloneWindows64.
            AssetBundle manifestBundle = AssetBundle.LoadFromFile(GetAssetBundlePathForPlatform((Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) ? "StandaloneWindows64" : Application.platform.ToString()));
            _manifestGlobal = manifestBundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
        }

        public IEnumerator LoadBundleAsync(string bundleName, bool loadDependency)
        {
            return LoadBundleAsync(bundleName, loadDependency, null);
        }

        /// <summary>
        /// The callback receives the dependencies this call actually loaded, followed by the
        /// requested bundle. Example: if A depends on B and C and B is already loaded, the array is
        /// [C, A].
        /// </summary>
        public IEnumerator LoadBundleAsync(string bundleName, bool loadDependency, Action<AssetBundle[]> callback)
        {
            bundleName = bundleName.ToLower();
            if (!MainManager.USING_ASSETBUNDLES)
            {
                yield break;
            }


            List<AssetBundle> tempLoadedBundles = new List<AssetBundle>();


            if (loadDependency)
            {
                // Loads the full recursive dependency set first. Only bundles not yet in the
                // dictionary trigger a load, and only those are added to the result list.
                yield return StartCoroutine(LoadDependenciesAsync(bundleName, (AssetBundle assetBundle) =>
                {
                    tempLoadedBundles.Add(assetBundle);
                }));

                string[] dependencies = null;

                // Direct dependencies are checked again after the recursive pass, and any still
                // missing are loaded.
                dependencies = _manifestGlobal.GetDirectDependencies(bundleName);

                int dependenciesLoaded = 0;
                for (int i = 0; i < dependencies.Length; i++)
                {
                    if (!_loadedBundlesDico.ContainsKey(dependencies[i]))
                    {
                        if (dependenciesLoaded == 0)
                        {
                            dependenciesLoaded += 1;
                            Debug.Log("Loading direct dependency of => " + bundleName + "\n" + dependencies.DebugString());
                        }

                        yield return null;
                        yield return StartCoroutine(LoadSingleBundleAsyncCoroutine(dependencies[i],
                        (AssetBundle assetBundle) =>
                        {
                            tempLoadedBundles.Add(assetBundle);                           
                        }));
                    }
                }

                if (dependenciesLoaded > 0) Debug.Log("Done dependency for => " + bundleName);
            }

            if (!_loadedBundlesDico.ContainsKey(bundleName))
            {
                yield return StartCoroutine(LoadSingleBundleAsyncCoroutine(bundleName, (AssetBundle assetBundle) =>
                {
                    tempLoadedBundles.Add(assetBundle);
                }));
            }
            else
            {
                // An already loaded bundle is still included, so the callback always ends with the
                // requested bundle.
                tempLoadedBundles.Add(_loadedBundlesDico[bundleName]);
            }

            callback?.Invoke(tempLoadedBundles?.ToArray());

            tempLoadedBundles.Clear();
            tempLoadedBundles = null;
        }

        public IEnumerator LoadDependenciesAsync(string bundleName, Action<AssetBundle> callback)
        {
            string[] dependencies = null;

            // GetAllDependencies includes indirect dependencies. Each one that isn't loaded is
            // preceded by a 0.5 second wait, so three missing dependencies add at least 1.5
            // seconds.
            dependencies = _manifestGlobal.GetAllDependencies(bundleName);
            Debug.Log("load all dependency of => " + bundleName + "\n" + dependencies.DebugString());

            for (int i = 0; i < dependencies.Length; i++)
            {
                if (!_loadedBundlesDico.ContainsKey(dependencies[i]))
                {
                    Debug.Log("wait .5s");
                    yield return new WaitForSeconds(0.5f);

                    yield return StartCoroutine(LoadSingleBundleAsyncCoroutine(dependencies[i], callback));
                }
            }

            Debug.Log("Done dependency for => " + bundleName);
        }

        IEnumerator LoadSingleBundleAsyncCoroutine(string bundleName, Action<AssetBundle> callback)
        {
            // Reuses a cached bundle without touching disk and still invokes the callback, so
            // callers get the same result either way.
            if (_loadedBundlesDico.TryGetValue(bundleName, out AssetBundle target))
            {
                callback?.Invoke(target);

                yield break;
            }

            bundleName = bundleName.ToLower();
            AssetBundleCreateRequest tempAssetBundleRequest = AssetBundle.LoadFromFileAsync(GetAssetBundlePathForPlatform(bundleName));
            yield return tempAssetBundleRequest;
            Debug.Log("<color=#2a2>Loaded</color> bundle => " + bundleName);

            // Guards against another coroutine having added the same bundle while this one was
            // waiting on the load request.
            if (!_loadedBundlesDico.ContainsKey(bundleName))
            {
                _loadedBundlesDico.Add(bundleName.ToLower(), tempAssetBundleRequest.assetBundle);
            }

            callback?.Invoke(tempAssetBundleRequest.assetBundle);
        }

        public IEnumerator LoadLevelBundleAsync(SO_Level targetLevel)
        {
            if (!targetLevel)
            {
                Debug.LogError("targetlevel is null, can't load bundle");
                yield break;
            }

            yield return StartCoroutine(LoadBundleAsync(targetLevel.AssetBundleName, true));
        }

        void OnLevelBundleIsLoaded(SO_Level targetLevel, AssetBundle[] allBundles)
        {
            if (allBundles == null)
            {
                return;
            }

            // Filters the bundles by matching the level's bundle name case-insensitively, treating
            // destroyed or null entries as no match.
            allBundles.Where(bundle => bundle ? bundle.name.ToLower() == targetLevel.AssetBundleName.ToLower() : false);
        }

        /// <summary>
        /// Not an iterator: the unloading and garbage collection below run as soon as the method is
        /// called, and only the returned LoadLevelBundleAsync enumerator is deferred until it is
        /// run as a coroutine.
        /// </summary>
        public IEnumerator LevelBundleSwitch(SO_Level sourceLevel, SO_Level targetLevel)
        {
            //Unload current bundle and used dependencies to free memory
            if (MainManager.USING_ASSETBUNDLES && sourceLevel != null && targetLevel != null && sourceLevel != targetLevel)
            {

                //Unload bundle
                string[] sourceDependencies = _manifestGlobal.GetAllDependencies(sourceLevel.AssetBundleName);
                string[] targetDependencies = _manifestGlobal.GetAllDependencies(targetLevel.AssetBundleName);

                // Except keeps only source dependencies the target doesn't need. Example: source
                // {shared, rocks} and target {shared, ice} gives {rocks}, so shared stays loaded
                // for the next level.
                string[] filterDependencies = sourceDependencies.Except(targetDependencies).ToArray();

                UnloadTargetBundle(sourceLevel.AssetBundleName);

                for (int i = 0; i < filterDependencies.Length; i++)
                {
                    UnloadTargetBundle(filterDependencies[i]);
                }

                // Forces a collection after the Unload(true) calls so the memory of the destroyed
                // assets is reclaimed before the next level loads.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            return LoadLevelBundleAsync(targetLevel);
        }

        public void UnloadLevelBundle(SO_Level targetLevel)
        {
            if (_loadedBundlesDico.TryGetValue(targetLevel.AssetBundleName, out AssetBundle targetBundle))
            {
                // Unload(false) drops the bundle but leaves objects already loaded from it alive,
                // unlike UnloadTargetBundle, which passes true and destroys them.
                targetBundle.Unload(false);
                _loadedBundlesDico.Remove(targetLevel.AssetBundleName);

                Debug.Log("<color=red>Unloaded</color> bundle => " + targetLevel.AssetBundleName);
            }
        }

        public void UnloadTargetBundle(string targetBundle)
        {
            if (_loadedBundlesDico.TryGetValue(targetBundle, out AssetBundle bundle))
            {
                bundle.Unload(true);
                _loadedBundlesDico.Remove(targetBundle);

                Debug.Log("<color=red>Unloaded</color> bundle => " + targetBundle);
            }
        }

        public AssetBundle GetLoadedBundle(string bundleName)
        {
            // Returns null both when asset bundles are disabled and when the bundle isn't loaded;
            // only the second case logs an error.
            bundleName = bundleName.ToLower();
            if (!MainManager.USING_ASSETBUNDLES)
            {
                return null;
            }

            if (_loadedBundlesDico.TryGetValue(bundleName, out AssetBundle targetBundle))
            {
                return targetBundle;
            }
            else
            {
                Debug.LogErrorFormat("No bundles with name {0} already loaded", bundleName);
                return null;
            }
        }




        /// <summary>
        /// An empty or whitespace tag counts as owned, so content with no DLC tag is always
        /// available. Otherwise the tag must be known to DLCHelper and a directory must exist at
        /// its bundle path; a missing DLCHelper instance is reported as a tag that wasn't found.
        /// </summary>
        public static bool HasDLC(string DLCTag)
        {
            if (string.IsNullOrWhiteSpace(DLCTag)) return true;
            if (_validDLCCache.Contains(DLCTag)) return true;

            DLCData find = DLCHelper.Instance?.FindDLC(DLCTag);
            if (find == null)
            {
                Debug.LogWarning("DLC with tag \"" + DLCTag + "\" was not found ");
                return false;
            }
            else if (Directory.Exists(GetAssetBundlePathForPlatform(find.BundleName)))
            {
                _validDLCCache.Add(DLCTag);
                return true;
            }

            return false;
        }
        #endregion Methods
    }
