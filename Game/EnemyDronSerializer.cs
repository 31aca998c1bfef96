/*
 * Stores an enemy drone with its behavior time offset. On reading, the controller's starting point
 * is set from its own transform after the base DeSerialize returns the object.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class EnemyDronSerializer : GOSerializer
{
    [OptionalField]
    public float BehaviorTimeOffset;
    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_enemydron_";

    public EnemyDronSerializer(EnemyDronController sourceBehavior) : base(sourceBehavior) {
        BehaviorTimeOffset = sourceBehavior.BehaviorTimeOffset;
    }


    public EnemyDronSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        EnemyDronController controller = base.DeSerialize(obj, parent).GetComponent<EnemyDronController>();
        // This runs after the base call, so the starting point uses the transform as the base left
        // it.
        controller.ForceSetStartingPoint(controller.transform);

        return controller.gameObject;
    }
}
