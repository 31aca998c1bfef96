/*
 * Stores a cube's material settings on top of the lightmapped renderer data, and pushes them back
 * onto the CubeMaterial found on or under the object returned by the base DeSerialize.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class CubeSerializer : LightMappedSerialized
{
    public float Cutout;
    public CubeMaterial.CubeTypeState CubeType;
    /// <summary>
    /// These initializers run before the base constructors, so when reading, ReflectionParse
    /// replaces them with stored values.
    /// </summary>
    public Vector3Serialized BorderRange = new Vector3Serialized(0.1f, 0.1f, 0.1f);
    public Vector3Serialized _CornerRange = new Vector3Serialized(0.3f, 0.3f, 0.3f);
    public Vector3Serialized _CornerPadding = new Vector3Serialized(0.2f, 0.2f, 0.2f);

    public override string PrefabName => "_internal_cyberhook_cube_prefab_";

    public CubeSerializer(CubeMaterial targetCube) : base(targetCube.TargetRenderer)
    {
        CubeType = targetCube.CubeDisplayState;
        BorderRange = targetCube.BorderRange;
        _CornerRange = targetCube._CornerRange;
        _CornerPadding = targetCube._CornerPadding;
        Cutout = targetCube.Cutout;
    }
    public CubeSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        CubeSerializer cubeObj = (CubeSerializer)obj;

        GameObject instantiatedObject = base.DeSerialize(obj, parent);

        var mat = instantiatedObject.GetComponentInChildren<CubeMaterial>();
        // Without a CubeMaterial the method returns null instead of the object.
        if(!mat) {
            Debug.LogError("There is no mat on this obj");
            return null;
        }

        mat.BorderRange = cubeObj.BorderRange;
        mat._CornerRange = cubeObj._CornerRange;
        mat._CornerPadding = cubeObj._CornerPadding;
        mat.CubeDisplayState = cubeObj.CubeType;
        mat.Cutout = cubeObj.Cutout;
        

        // The material is refreshed both before and after AssignCorrectData, which runs only once
        // all five values are set.
        mat.ForceUpdate();
        CubeMaterial.AssignCorrectData(mat);
        mat.ForceUpdate();

        return instantiatedObject;
    }
}
