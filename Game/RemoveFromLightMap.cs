/*
 * Swaps the lightmap index of every child renderer and remembers the previous value so it can be
 * put back. SetToTargetLightMap and RemoveLightMap refetch the renderers, grow the index arrays to
 * fit, and save each current index. They then apply the target or the fixed value 255, and write
 * the saved index into TargetLightMapIndex. ReturnToOldLightMap restores the saved indices by
 * position.
 */
using System;
using UnityEngine;

public class RemoveFromLightMap : MonoBehaviour
{
    public Renderer[] TargetRenderers;
    public int[] TargetLightMapIndex;

    /// <summary>
    /// Indexed in step with TargetRenderers, so restoring relies on GetComponentsInChildren
    /// returning the same renderers in the same order.
    /// </summary>
    private int[] oldLightMapIndex;

    private void Start()
    {
        TargetRenderers = GetComponentsInChildren<Renderer>();
        this.oldLightMapIndex = new int[this.TargetRenderers.Length];
        this.TargetLightMapIndex = new int[this.TargetRenderers.Length];
        for (Int32 index = 0; index < this.TargetRenderers.Length; ++index)
        {
            this.oldLightMapIndex[index] = this.TargetRenderers[index].lightmapIndex;
        }
    }

    public void ReturnToOldLightMap()
    {
        TargetRenderers = GetComponentsInChildren<Renderer>();
        for (Int32 i = 0; i < this.TargetRenderers.Length; ++i)
        {
            this.TargetRenderers[i].lightmapIndex = this.oldLightMapIndex[i];
        }
    }

    [ContextMenu("Set To Target LightMap")]
    public void SetToTargetLightMap()
    {
        TargetRenderers = GetComponentsInChildren<Renderer>();
        EnsureIndexArrays();
        
        for (Int32 i = 0; i < this.TargetRenderers.Length; ++i)
        {
            this.oldLightMapIndex[i] = this.TargetRenderers[i].lightmapIndex;
            this.TargetRenderers[i].lightmapIndex = this.TargetLightMapIndex[i];
            // Storing the old index as the new target makes a second call swap back. For example,
            // target 3 over index 1 leaves 3 applied and 1 as the next target.
            this.TargetLightMapIndex[i] = oldLightMapIndex[i];
        }
    }

    [ContextMenu("Remove From LightMap")]
    public void RemoveLightMap()
    {
        TargetRenderers = GetComponentsInChildren<Renderer>();
        EnsureIndexArrays();

        for (Int32 i = 0; i < this.TargetRenderers.Length; ++i)
        {
            this.oldLightMapIndex[i] = this.TargetRenderers[i].lightmapIndex;
            this.TargetRenderers[i].lightmapIndex = 255;
            this.TargetLightMapIndex[i] = oldLightMapIndex[i];
        }
    }

    private void EnsureIndexArrays()
    {
        // The arrays only grow; longer arrays keep their extra trailing entries.
        if (this.oldLightMapIndex == null || this.oldLightMapIndex.Length < this.TargetRenderers.Length)
            Array.Resize(ref this.oldLightMapIndex, this.TargetRenderers.Length);
        if (this.TargetLightMapIndex == null || this.TargetLightMapIndex.Length < this.TargetRenderers.Length)
            Array.Resize(ref this.TargetLightMapIndex, this.TargetRenderers.Length);
    }
}
