/*
 * Lets Unity save a dictionary by keeping its entries in a serialized list of key/value objects
 * and rebuilding the dictionary from that list after each load. The list is what gets saved.
 * OnBeforeSerialize writes nothing back, so entries added with Dictionary methods are not stored,
 * while the int indexer updates both. The closing subclasses fix the type arguments for string,
 * float, object, GameObject and Renderer pairs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

[Serializable]
public class SerializableDictionary<TStruct, TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver where TStruct : DicoStruct<TKey, TValue>, new() {
    /// <summary>
    /// The serialized form of the entries and the source the dictionary is rebuilt from.
    /// </summary>
    public List<TStruct> structList = new List<TStruct>();

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Clearing first stops repeated deserialization from keeping stale keys. On duplicate keys
        // the first entry wins, and later ones are only logged.
        this.Clear();
        for (int i = 0; i < structList.Count; i++)
        {
            if (!ContainsKey(structList[i].Key))
                this.Add(structList[i].Key, structList[i].Value);
            else
                Debug.LogFormat("Dico already contains key {0} only the first one is added", structList[i].Key.ToString());
        }
    }

    /// <summary>
    /// Returns an object in the dictionary, it is casted as a generic UnityEngine.Object. error prone
    /// </summary>
    public T GetObject<T>(TKey key) where T : UnityEngine.Object
    {
        // Returns null both when the key is missing and when the stored value is not a T.
        if (this.ContainsKey(key))
            return this[key] as T;
        return null;
    }

    /// <summary>
    /// Indexes by list position, not by key. The setter updates the list entry and the matching
    /// dictionary slot so that both stay in step.
    /// </summary>
    public TValue this[int index]
    {
        get { return structList[index].Value; }
        set { structList[index].Value = value; base[structList[index].Key] = value; }
    }

}

[Serializable]
public class DicoStruct<TKey, TValue> {
    public TKey Key;
    public TValue Value;

}

[Serializable]
public class StringRefStruct : DicoStruct<string, UnityEngine.Object> { }
[Serializable]
public class SerializableDictionaryStringRef : SerializableDictionary<StringRefStruct, string, UnityEngine.Object> { }

[Serializable]
public class StringFloatStruct : DicoStruct<string, float> { }
[Serializable]
public class SerializableDictionaryStringFloat : SerializableDictionary<StringFloatStruct, string, float>
{
    public SerializableDictionaryStringFloat() { }
    /// <summary>
    /// Initializes the Dictionary with struct already filled
    /// </summary>
    public SerializableDictionaryStringFloat(List<StringFloatStruct> sourceList)
    {
        // Adopts the given list itself, not a copy, and builds the dictionary from it straight
        // away, as a load would.
        structList = sourceList;
        OnAfterDeserialize();
    }
}

[Serializable]
public class StringGameObjectStruct : DicoStruct<string, GameObject> { }
[Serializable]
public class SerializableDictionaryStringGameObject : SerializableDictionary<StringGameObjectStruct, string, GameObject> { }

[Serializable]
public class MeshIntStruct : DicoStruct<Renderer, int> { }

[Serializable]
public class SerializableDictionaryMeshInt : SerializableDictionary<MeshIntStruct, Renderer, int> { }
