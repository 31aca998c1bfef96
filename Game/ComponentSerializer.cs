/*
 * Base for serializers of a single component. It captures names and instance IDs from a Behaviour,
 * then finds the owning object in a LevelMap by matching GOInstanceID against the serialized
 * object tree. GenerateIndexChain searches each root depth first and, on a match, records the
 * instance IDs from the root down to that object.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public abstract class ComponentSerializer : AbstractLevelSerializer, ISerializable
{
    /// <summary>
    /// Not stored. The Behaviour constructor sets it, and the SerializationInfo constructor leaves
    /// it null.
    /// </summary>
    [System.NonSerialized] public UnityEngine.Component TargetComponentRef;
    public string TargetObjectName;
    public string TargetComponentName;
    public int[] HierarchyIndexChain;

    public override UnityEngine.Object TargetObject => TargetComponentRef;


    public ComponentSerializer(Behaviour behavior)
    {
        name = behavior.name;
        enabled = behavior.enabled;
        GOInstanceID = behavior.gameObject.GetInstanceID();
        ComponentInstanceID = behavior.GetInstanceID();
        TargetComponentRef = behavior;
        TargetComponentName = behavior.GetType().Name;
        TargetObjectName = behavior.gameObject.name;
    }

    public ComponentSerializer(SerializationInfo info, StreamingContext context) 
        : base(info, context) {

    }

    public bool GenerateIndexChain(LevelMap map)
    {
        //find our object
        for (int i = 0; i < map.AllRootObjects.Count; i++)
        {
            //recursively scan the level
            if(CreateIndexChainForComponent(map.AllRootObjects[i]) != null) {
                return true;
            }
        }
        
        // A miss is logged only for objects active in the hierarchy; inactive ones fail silently.
        if(TargetComponentRef?.gameObject.activeInHierarchy == true) {
            Debug.LogWarning($"Couldn't find target object \"{TargetComponentRef?.gameObject?.name}\" for component {this}", TargetComponentRef?.gameObject);
        }
        return false;
    }
    private int[] CreateIndexChainForComponent(GOSerializer objectToScan)
    {
        // ok now we loop through to find on the serializer 
        if (objectToScan == null )
        {
            return null;
        }

        if ( objectToScan.GOInstanceID == GOInstanceID ) 
        {
            // The stack is filled from the found object up through its parents, so ToArray yields
            // the root first. For root R, child C and object O it pushes O, C, R and gives [R, C,
            // O], all GOInstanceID values.
            Stack<int> indexChain = new Stack<int>();
            EnqueueHierachy(objectToScan , ref indexChain);
            //do a recursive on the parents until I have no another parents
            HierarchyIndexChain = indexChain.ToArray();
            return HierarchyIndexChain;
        }
        
        foreach (GOSerializer childObj in objectToScan.Children)
        {
            //now scan the children
            var indexChain = CreateIndexChainForComponent(childObj);
            if(indexChain != null) {
                return indexChain;
            }
        }
        return null;
    }


    private static void EnqueueHierachy(GOSerializer objectToScan, ref Stack<int> indexChain)
    {
        indexChain.Push(objectToScan.GOInstanceID);
        if (objectToScan.Parent != null)
        {
            EnqueueHierachy(objectToScan.Parent, ref indexChain);
        }
    }
}
