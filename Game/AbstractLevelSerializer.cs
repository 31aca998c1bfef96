/*
 * Base for level serializers: per-instance name, enabled flag and source instance IDs, plus
 * type-wide callbacks raised after a level is written or read, and a TargetObject that each
 * subclass resolves.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public abstract class AbstractLevelSerializer : BaseSerializer
{
    public string name;
    public bool enabled;

    public static System.Action<LevelMap> PostSerializationCallback;
    public static System.Action<LevelMap> PostDeSerializationCallback;

    public static int SerializePriority = 0;
    public static int DeSerializePriority = 0;

    /// <summary>
    /// Instance IDs captured from the live object, used to match serializers to each other when a
    /// level is rebuilt.
    /// </summary>
    public int GOInstanceID;
    public int ComponentInstanceID;

    public abstract UnityEngine.Object TargetObject { get; }

    public AbstractLevelSerializer()
    {

    }
    public AbstractLevelSerializer(SerializationInfo info, StreamingContext context) : base(info,context) 
    {

    }
}
