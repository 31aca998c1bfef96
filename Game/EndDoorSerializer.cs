/*
 * Stores a level end door with its light's baking output, and writes that output back to the
 * door's light once the base DeSerialize returns the object.
 */
using System.Runtime.Serialization;
using UnityEngine;

//required for some data that won't exist on an actual object
[System.Serializable]
public class EndDoorSerializer : GOSerializer
{
    public LightBakingOutputSerialized LightBaked;

    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_end_door_";

    public EndDoorSerializer(LevelEndDoor door) : base(door) 
    {
        LightBaked = door.LightRef.bakingOutput;
    }
    public EndDoorSerializer(SerializationInfo info, StreamingContext context) : base(info, context) 
    {
    }

    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        GameObject instance = base.DeSerialize(obj, parent);
        // The assignment converts through LightBakingOutputSerialized's implicit operator.
        instance.GetComponent<LevelEndDoor>().LightRef.bakingOutput = LightBaked;
        return instance;
    }
}
