/*
 * Loads custom levels into the running game. PrepareLevelLoading stages a LevelExportObject in a
 * static field before the scene changes, and _internal_StartLoading later consumes it. Import
 * restores lightmaps and render settings and creates a parent GameObject. It then starts
 * coroutines on MainManager that rebuild each serialized object tree, attach serialized components
 * by matching index chains, and set up the LevelManager. The staged level is cleared at the end of
 * import, so IsLoading reports whether an import is pending or still running.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using FMODUnity;
using SFB;

public class LevelImporter : MonoBehaviour
{
    /// <summary>
    /// Non-null from PrepareLevelLoading until ImportCoroutine finishes; it also serves as the
    /// loading flag.
    /// </summary>
    static LevelExportObject LevelToLoad;

    public static bool IsLoading()
    {
        return LevelToLoad != null;
    }

    public static void LoadLevelFromBundle()
    {
        // Opens a picker for a single file with no start directory and no filter.
        var paths = StandaloneFileBrowser.OpenFilePanel("Load CyberHook Custom Level", "", "", false);

        if (paths == null) return;
        if (paths.Length == 0) return;
        if (string.IsNullOrWhiteSpace(paths[0])) return;

        var bundle = AssetBundle.LoadFromFile(paths[0]);
        if (bundle == null) return;
        
        // Only the first scene in the bundle is loaded, by its path, through MainManager.
        GenericSingleton<MainManager>.Instance.ChangeGameLevel(bundle.GetAllScenePaths()[0]);
    }


    public static void _internal_StartLoading()
    {
        // Does nothing unless PrepareLevelLoading has staged a level.
        if (IsLoading())
        {
            ImportLevel(LevelToLoad);
        }
    }
    
    /// <summary>
    /// Called before persistent scene change
    /// </summary>
    public static void PrepareLevelLoading(string path, bool autoLoad = true)
    {
        var level = SaveLoadManager.ParseByteArray<LevelExportObject>(SaveLoadManager.LoadByteArray(path, -1));
        // A parse failure is only logged, and nothing is launched.
        if (level == null)
        {
            Debug.LogError($"Couldn't parse Object at {path}");
            return;
        }

        // Launches the level through its generated SO_Level. This overload does not set
        // LevelToLoad itself.
        level.MetaData.SO_Level_Generated.Launch(false, false);
    }

    /// <summary>
    /// Called before persistent scene change
    /// </summary>
    public static bool PrepareLevelLoading(LevelExportObject level)
    {
        // Staging null clears any pending import, and the method then returns false.
        LevelToLoad = level;
        return LevelToLoad != null;
    }
    
    #region Importing
    static void ImportLevel(LevelExportObject level)
    {
        if (level == null)
        {
            Debug.Log("Nah, level loaded is null");
            return;
        }

        // Lightmaps and render settings are applied before any object is rebuilt.
        SetLightMap(level.Map);
        SetRenderSettings(level);

        // The parent is named LevelName + "_instance", and every root object is created beneath
        // it.
        GameObject mainParent = new GameObject(level.MetaData.LevelName + "_instance")
        {
            isStatic = true,
        };

        // These methods are static, so MainManager hosts the coroutines.
        StartCoroutineCustom(ImportCoroutine(level, mainParent.transform));
    }

    static IEnumerator ImportCoroutine(LevelExportObject level, Transform fullParent)
    {
        BaseLevelObject.WaitForLevelInit();
        for (int i = 0; i < level.Map.AllRootObjects.Count; i++)
        {
            // In play mode ScanObject never yields before its end. StartCoroutine runs a coroutine
            // up to its first yield at once, so each whole tree is built before the loop moves on.
            // Outside play mode, each tree is awaited in turn.
            if (!Application.isPlaying)
                yield return StartCoroutineCustom(ScanObject(level.Map.AllRootObjects[i], fullParent));
            
            else
                StartCoroutineCustom(ScanObject(level.Map.AllRootObjects[i], fullParent));
        }

        // Runs only after all object trees exist, because ApplyComponents needs each
        // GOSerializer's InstantiatedGORef.
        CreateBaseElements(fullParent, level);

        ApplyComponents(level.Map);
        AbstractLevelSerializer.PostDeSerializationCallback?.Invoke(level.Map);
        // Clearing the staged level makes IsLoading false before level-init listeners are called.
        LevelToLoad = null;
        
        BaseLevelObject.CallLevelInit();
    }

    static IEnumerator ScanObject(GOSerializer objectToScan, Transform parent = null)
    {
        if (objectToScan == null)
            yield break;

        // This node's GameObject is created first so its children can be parented under it.
        Transform tempNewObject = DeserializeGOSerializer(objectToScan, parent);
        
        for (var i = 0; i < objectToScan.Children.Count; i++)
        {
            if (objectToScan.Children[i] == null) continue;
            
            // Outside play mode, only children that have children of their own are awaited; leaf
            // children are started without waiting.
            if (objectToScan.Children[i].Children.Count != 0 && !Application.isPlaying)
            {
                yield return StartCoroutineCustom(ScanObject(objectToScan.Children[i], tempNewObject));
            }
            else
            {
                StartCoroutineCustom(ScanObject(objectToScan.Children[i], tempNewObject));
            }
        }

        
        yield break;
    }

    static Transform DeserializeGOSerializer(GOSerializer objectToScan, Transform parent)
    {
        // Calls the public method named DeSerialize on the runtime type, passing the serializer
        // itself and the parent. The call must return a GameObject.
        return ((GameObject)objectToScan.GetType().UnderlyingSystemType.GetMethod("DeSerialize")
            .Invoke(objectToScan, new object[] { objectToScan, parent }))
            .transform;
    }
    
    static void DeserializeComponentSerializer(ComponentSerializer objectToScan, GameObject targetObject)
    {
        // Same reflective lookup as above, with the target GameObject as the only argument.
        objectToScan.GetType().UnderlyingSystemType.GetMethod("DeSerialize")
            .Invoke(objectToScan, new object[] { targetObject});
    }
    
    static void ApplyComponents(LevelMap map)
    {
        // For each component, the root trees are searched for the object whose instance-ID chain
        // matches. A component with no match is logged and skipped.
        for (int i = 0; i < map.AllComponents.Count; i++)
        {
            GOSerializer targetGameObject = null;
            for (int j = 0; j < map.AllRootObjects.Count; j++)
            {
                targetGameObject = FindTargetGOFromIndexChain(map.AllComponents[i].HierarchyIndexChain, map.AllRootObjects[j]);

                if (targetGameObject != null)
                    break;
            }

            if (targetGameObject == null)
            {
                Debug.LogWarning($"No gameObject found for component \"{map.AllComponents[i]}\" with targetObject => \"{map.AllComponents[i].TargetObjectName}\"");
                continue;
            }
            
            DeserializeComponentSerializer(map.AllComponents[i], targetGameObject.InstantiatedGORef);
        }
    }

    static GOSerializer FindTargetGOFromIndexChain(int[] indexChain, GOSerializer objectToScan, int currentIndex = 0)
    {
        // The chain holds one GOInstanceID per depth, root first. For example, {10, 42} matches a
        // root with ID 10 that has a child with ID 42. A mismatch at any depth drops that branch.
        if (objectToScan == null ||
            objectToScan.GOInstanceID != indexChain[currentIndex])
        {
            return null;
        }

        if (currentIndex == indexChain.Length - 1)
        {
            return objectToScan;
        }

        currentIndex += 1;

        foreach (var child in objectToScan.Children)
        {
            var possibleChild = FindTargetGOFromIndexChain(indexChain, child, currentIndex);

            if (possibleChild != null)
            {
                return possibleChild;
            }
        }

        return null;
    }
    
    static void CreateBaseElements(Transform mainParent, LevelExportObject level)
    {
        // Gives the generated SO_Level and the scene's player to the LevelManager already in the
        // scene. If there is none, an error is logged and the import still finishes.
        LevelManager levelManager = FindObjectOfType<LevelManager>();
        if (levelManager == null)
        {
            Debug.LogError("No level Instance Manager has been found !");
            return;
        }
        
        levelManager.LevelDataSO = level.MetaData.SO_Level_Generated;
        levelManager.Player = FindObjectOfType<PlayerController>();
    }
    #endregion

    #region GameSettings
    static void SetLightMap(LevelMap levelMap)
    {
        if (levelMap == null || levelMap.LightMaps == null)
        {
            return;
        }


        // Null entries in the saved array stay null in the lightmap array.
        LightmapSettings.lightmaps = Array.ConvertAll(levelMap.LightMaps, l => l?.ToLightMapData() );
    }

    static void SetRenderSettings(LevelExportObject level)
    {
        // If fog or ambient data is null, the current settings stay unchanged.
        level.FogData?.Apply();
        level.AmbientData?.Apply();
    }

    #endregion

    static object StartCoroutineCustom(IEnumerator enumerator)
    {
        return GenericSingleton<MainManager>.Instance.StartCoroutine(enumerator);
    }
    
}
