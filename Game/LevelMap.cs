/*
 * Captures a scene as serializable data and answers lookups on it during loading. ScanScene
 * records lightmaps, the lightmap mode and baked light probes, then walks every root transform
 * twice. The first walk builds a GOSerializer tree, using a custom serializer when a component's
 * LevelSerializedAttribute names one. The second walk collects ComponentSerializers for attributed
 * behaviours and for native types listed in NativeTypesSerialized. Components under an
 * IPreventChildSerialization parent, or whose index chain cannot be generated, are dropped before
 * the post-serialization callback runs. FindObjectWithID and FindGameObjectByID search these lists
 * by instance ID.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

[Serializable]
public class LevelMap
{
    /// <summary>
    /// Maps Unity built-in component types to their serializers. Lookup uses the exact type, so a
    /// subclass of Light does not match.
    /// </summary>
    [NonSerialized]
    public static Dictionary<Type, Type> NativeTypesSerialized = new Dictionary<Type, Type>
    {
        { typeof(Light), typeof(LightSerializer) },
    };


    [Serializable]
    class SphericalHarmonics_Serialized
    {
        /// <summary>
        /// 3 colour channels × 9 coefficients = 27 floats per probe.
        /// </summary>
        public float[] coefficients = new float[27];
    }

    public LightMapSerialized[] LightMaps;
    
    private List<SphericalHarmonics_Serialized> LightProbes;
    private LightmapsMode LightmapsModeUsed;
    

    public List<GOSerializer> AllRootObjects = new List<GOSerializer>();
    public List<ComponentSerializer> AllComponents = new List<ComponentSerializer>();
    

    public static LevelMap ScanScene(Scene targetScene)
    {
        GameObject[] roots = targetScene.GetRootGameObjects();

        LevelMap map = new LevelMap();

        map.LightMaps = Array.ConvertAll(LightmapSettings.lightmaps, l => new LightMapSerialized(l));
        map.LightmapsModeUsed = LightmapSettings.lightmapsMode;
        map.SaveLightProbes();


        for (var i = 0; i < roots.Length; i++)
        {
            map.AllRootObjects.Add(ScanObject(roots[i].transform));
            // Collects component serializers for this root and all of its descendants, regardless
            // of what parents allow; the filtering happens in the loop below.
            map.AllComponents.Add(ScanForComponent(roots[i].transform));
        }

        // The loop runs backwards so that RemoveAt does not shift entries that have not been
        // visited yet.
        for (var i = map.AllComponents.Count - 1; i >= 0; i--)
        {
            // GetComponentInParent also checks the component's own GameObject, so components on
            // the preventing object itself are dropped too.
            if (ParentPreventsChildren(map.AllComponents[i].TargetComponentRef))
            {
                Debug.LogWarning($"<color=yellow>Couldn't serialize component [{map.AllComponents[i].TargetComponentRef.GetType().Name}] for object [{map.AllComponents[i].TargetComponentRef.gameObject.name}]</color>\nThis can happen when you try to reference a component inside an object that doesn't allow its children to be serialized (like a propulsion zone or the player)\nYou should try to create an independent object and add the component to it.\n", map.AllComponents[i].TargetComponentRef.gameObject);
                map.AllComponents.RemoveAt(i);
                continue;
            }
            
            // Components whose index chain cannot be built for this map are also removed.
            if (!map.AllComponents[i].GenerateIndexChain(map))
                map.AllComponents.RemoveAt(i);
        }


        AbstractLevelSerializer.PostSerializationCallback?.Invoke(map);
        
        return map; 
    }

    private struct AttributeObjectRef
    {
        public LevelSerializedAttribute Attribute;
        public int SerializePriority;
        public Component Behavior;

        public AttributeObjectRef(LevelSerializedAttribute attribute, Component behavior)
        {
            this.Attribute = attribute;
            this.Behavior = behavior;

            // Reads a public static field named SerializePriority from the serializer type,
            // including one inherited from a base class. That field must exist and hold an int.
            SerializePriority = (int)attribute.SerializerType.GetField("SerializePriority",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                .GetValue(null);
        }
    }
    
    /// <summary>
    /// Returns one entry for each LevelSerializedAttribute on each component of this transform.
    /// </summary>
    private static AttributeObjectRef[] SearchForAllSerializable(Transform transform)
    {
        List<AttributeObjectRef> serializableObjects = new List<AttributeObjectRef>();

        var allComponents = transform.GetComponents<Component>();
        for(int i = 0, length = allComponents.Length; i < length; i++)
        {
            var serializedAttr = (LevelSerializedAttribute[])allComponents[i].GetType().GetCustomAttributes(typeof(LevelSerializedAttribute), false);
            for(int j = 0, length2 = serializedAttr.Length; j < length2; j++)
            {
                serializableObjects.Add(new AttributeObjectRef(serializedAttr[j], allComponents[i]));
            }
        }
        
        return serializableObjects.ToArray();
    }

    static GOSerializer ScanObject(Transform objectToScan, GOSerializer parent = null)
    {
        if (objectToScan == null) return null;
        
        // SearchForSerializable never returns null; without a matching attribute it falls back to
        // a plain GOSerializer.
        var generic = (GOSerializer)SearchForSerializable(objectToScan);

        generic.Parent = parent;
        
        // When the serializer disallows children, the object is stored without child nodes.
        if (generic.AllowChildren)
        {
            foreach (Transform child in objectToScan)
            {
                generic.Children.Add(ScanObject(child, generic));   
            }
        }
        
        return generic;
    }
    
    static object SearchForSerializable(Transform transform)
    {
        var components = transform.GetComponents<MonoBehaviour>();
        for (var i = 0; i < components.Length; i++)
        {
            // The first MonoBehaviour whose attribute names a serializer that is not a
            // ComponentSerializer decides the result. That serializer is constructed with the
            // component as its only argument.
            var levelSerializedAttribute = components[i].GetType().GetCustomAttribute<LevelSerializedAttribute>(false);
            if (levelSerializedAttribute != null &&
                !levelSerializedAttribute.SerializerType.IsSubclassOf(typeof(ComponentSerializer)))
            {
                return Activator.CreateInstance(levelSerializedAttribute.SerializerType, Convert.ChangeType(components[i], components[i].GetType().UnderlyingSystemType));
            }
        }
        
        return new GOSerializer(transform);
    }

    static ComponentSerializer[] ScanForComponent(Transform objectToScan)
    {
        List<ComponentSerializer> myselfAndChildrenSerializer = new List<ComponentSerializer>();

        myselfAndChildrenSerializer.Add(SearchForComponentSerializable(objectToScan));
        
        // Recurses into every child regardless of AllowChildren, unlike ScanObject.
        foreach (Transform child in objectToScan)
        {
            myselfAndChildrenSerializer.Add(ScanForComponent(child));
        }
        
        return myselfAndChildrenSerializer.ToArray();
    }
    
    static ComponentSerializer[] SearchForComponentSerializable(Transform transform)
    {
        // Only Behaviour components are checked. A component can add two serializers here: one
        // from its attribute and one from NativeTypesSerialized.
        var components = transform.GetComponents<Behaviour>();
        List<ComponentSerializer> serializer = new List<ComponentSerializer>();
        for (var i = 0; i < components.Length; i++)
        {
            LevelSerializedAttribute levelSerializedAttribute = components[i].GetType().GetCustomAttribute<LevelSerializedAttribute>(false);
            if (levelSerializedAttribute != null &&
                levelSerializedAttribute.SerializerType.IsSubclassOf(typeof(ComponentSerializer)))
            {
                serializer.Add((ComponentSerializer)Activator.CreateInstance(levelSerializedAttribute.SerializerType, Convert.ChangeType(components[i], components[i].GetType())));
            }

            if (TypeIsNativeSerialized(components[i].GetType()))
            {
                serializer.Add((ComponentSerializer)Activator.CreateInstance(
                    NativeTypesSerialized[components[i].GetType()], Convert.ChangeType(components[i], components[i].GetType())));
            }
        }

        return serializer.ToArray();
    }

    static bool TypeIsNativeSerialized(Type target)
    {
        return NativeTypesSerialized.ContainsKey(target);
    }

    static bool ParentPreventsChildren(Component target)
    {
        return target.GetComponentInParent(typeof(IPreventChildSerialization)) != null;
    }

    #region Serializations

    void SaveLightProbes()
    {
        // If the scene has no light probes, LightProbes stays null.
        if(LightmapSettings.lightProbes == null)
        {
            return;
        }
        
        LightProbes = new List<SphericalHarmonics_Serialized>();

        SphericalHarmonicsL2[] coefficients = new SphericalHarmonicsL2[LightmapSettings.lightProbes.bakedProbes.Length];
        coefficients = LightmapSettings.lightProbes.bakedProbes;

        for (int i = 0; i < coefficients.Length; i++)
        {
            var probe = new SphericalHarmonics_Serialized();
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 9; k++)
                {
                    // The data is flattened channel by channel. For example, channel 1, index 4
                    // goes to slot 1 × 9 + 4 = 13.
                    probe.coefficients[j * 9 + k] = coefficients[i][j, k];
                }
            }
            
            LightProbes.Add(probe);
        }
    }

    public void LoadLightProbes()
    {
        if (LightProbes == null)
        {
            return;
        }

        SphericalHarmonicsL2[] coefficients = new SphericalHarmonicsL2[LightProbes.Count];
        for (var i = 0; i < LightProbes.Count; i++)
        {
            SphericalHarmonicsL2 coeff = new SphericalHarmonicsL2();
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 9; k++)
                {
                    // Reverses the packing done in SaveLightProbes.
                    coeff[j, k] = LightProbes[i].coefficients[j * 9 + k];
                }
            }

            coefficients[i] = coeff;
        }

        // Any failure here, such as the scene having no light probes, is logged as a warning and
        // is not rethrown.
        try {
            LightmapSettings.lightProbes.bakedProbes = coefficients;
        } catch (Exception e) {
            Debug.LogWarning("Warning, error when trying to load lightprobes for scenario => " + e.Message);
        }
    }

    #endregion


    /// <summary>
    /// Performs a depth search across the root trees and returns the first match.
    /// </summary>
    public GOSerializer FindGameObjectByID(int goInstanceID)
    {
        for (var i = 0; i < AllRootObjects.Count; i++)
        {
            var found = AllRootObjects[i].FindObjectInSelfOrChildren(goInstanceID);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches components first, by component ID and then by GameObject ID, before falling back to
    /// the GameObject trees. As a result, a GameObject ID whose object owns a serialized component
    /// resolves to that component.
    /// </summary>
    public AbstractLevelSerializer FindObjectWithID(int instanceID)
    {
        for (var i = 0; i < AllComponents.Count; i++)
        {
            if (AllComponents[i].ComponentInstanceID == instanceID)
                return AllComponents[i];
            
            if (AllComponents[i].GOInstanceID == instanceID)
                return AllComponents[i];
        }

        return FindGameObjectByID(instanceID);
    }
}
