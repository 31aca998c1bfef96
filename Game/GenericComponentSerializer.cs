/*
 * Copies same-named members between a serializer subclass and a Behaviour of type T. The T
 * constructor gathers values from the component. DeSerialize adds a new T to the given object,
 * applies the values back and then restores enabled.
 */
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Can serialize any component if it's previously supported
/// </summary>
[System.Serializable]
public class GenericComponentSerializer<T> : ComponentSerializer where T : Behaviour
{
    /// <summary>
    /// Hides the base field. DeSerialize sets only this one, and TargetObject reads this one.
    /// </summary>
    [System.NonSerialized] public new T TargetComponentRef;
    public override UnityEngine.Object TargetObject => TargetComponentRef;

    public GenericComponentSerializer(T obj) : base(obj)
    {
        TargetComponentRef = obj;
        EnumerateValidFields(obj, GatherFieldOfObject);
    }

    public GenericComponentSerializer(Behaviour behavior) : base(behavior)
    {
    }

    public GenericComponentSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }


    public virtual new T DeSerialize(GameObject sourceObject)
    {
        TargetComponentRef = sourceObject.AddComponent<T>();
        EnumerateValidFields(TargetComponentRef, ApplyFieldToObject);
        TargetComponentRef.enabled = enabled;
        return TargetComponentRef;
    }
}
