/*
 * Stores the base environment and the baking output of its sun and ground lights, and restores
 * both onto the BaseEnv of the object returned by the base DeSerialize.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class EnvSerializer : GOSerializer
{
    public LightBakingOutputSerialized SunBakingOutput;
    public LightBakingOutputSerialized GroundBakingOutput;

    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_cyberhook_base_env_";
    public EnvSerializer(BaseEnv env) : base(env) {
        SunBakingOutput = env.Sun.bakingOutput;
        GroundBakingOutput = env.GroundLight.bakingOutput;
    }
    public EnvSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

  
    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        GameObject instance = base.DeSerialize(obj, parent);
        // Values come from this instance, and each assignment converts through
        // LightBakingOutputSerialized's implicit operator.
        instance.GetComponent<BaseEnv>().Sun.bakingOutput = SunBakingOutput;
        instance.GetComponent<BaseEnv>().GroundLight.bakingOutput = GroundBakingOutput;
        return instance;
    }
}
