/*
 * Stores a breakable cube as a cube plus its starting hit points, and on reading sets those hit
 * points on the BreakableCube of the object that the cube base returns.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class BreakableCubeSerializer : CubeSerializer
{
    public int HitPoints;
    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_cyberhook_cube_breakable_prefab_";

    public BreakableCubeSerializer(BreakableCube breakableCube) : base(breakableCube.Mesh.GetComponent<CubeMaterial>())
    {
        HitPoints = breakableCube.StartingHitPoints;
        // The cube base was built from the mesh's CubeMaterial, so the local transform values are
        // replaced with those of the BreakableCube's own transform.
        LocalScale = breakableCube.transform.localScale;
        LocalPosition = breakableCube.transform.localPosition;
        LocalRotation = breakableCube.transform.localEulerAngles;
    }
    public BreakableCubeSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        BreakableCubeSerializer rSerializer = (BreakableCubeSerializer)obj;

        GameObject instantiatedObject = base.DeSerialize(obj, parent);
        instantiatedObject.GetComponent<BreakableCube>().StartingHitPoints = rSerializer.HitPoints;
        return instantiatedObject;
    }
}
