/*
 * On Awake, when the child mesh's material has _HeightRange, it rewrites the shared mesh bounds.
 * The centre stays the same, and the y extent becomes (z + w) × 30 of that vector, set through
 * SetAxis. Because sharedMesh is edited, every user of that mesh asset sees the new bounds.
 */
using UnityEngine;

public class GroundMeshBounds : MonoBehaviour
{
    private MeshFilter childMesh;
    private Vector4 _heightRange;
    private Bounds _newBounds;

    private void Awake()
    {
        childMesh = GetComponentInChildren<MeshFilter>();
        if (childMesh == null)
            return;
        if (childMesh.GetComponent<MeshRenderer>().sharedMaterial.HasProperty("_HeightRange") == false)
            return;

        _heightRange = childMesh.GetComponent<MeshRenderer>().sharedMaterial.GetVector("_HeightRange");

        _newBounds = new Bounds
        {
            center = childMesh.sharedMesh.bounds.center,
            extents = childMesh.sharedMesh.bounds.extents.SetAxis(Axis.y, (_heightRange.z + _heightRange.w) * 30)
        };
        childMesh.sharedMesh.bounds = _newBounds;
    }
}
