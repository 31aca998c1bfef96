/*
 * Copies the five scalar settings of a LightBakingOutput into a serializable class and back; the
 * implicit operators let plain assignments and CopyField convert in both directions.
 */
using UnityEngine;

//Baking output contains an asset (so can't be serialized) 
[System.Serializable]
public class LightBakingOutputSerialized
{
    public int probeOcclusionLightIndex;
    public int occlusionMaskChannel;

    public LightmapBakeType lightmapBakeType;
    public MixedLightingMode mixedLightingMode;
    public bool isBaked;

    /// <summary>
    /// Each value is copied as is, with no validation or clamping.
    /// </summary>
    public LightBakingOutputSerialized(LightBakingOutput output) {
        this.probeOcclusionLightIndex = output.probeOcclusionLightIndex;
        this.occlusionMaskChannel = output.occlusionMaskChannel;
        this.lightmapBakeType = output.lightmapBakeType;
        this.mixedLightingMode = output.mixedLightingMode;
        this.isBaked = output.isBaked;
    }

    public static implicit operator LightBakingOutputSerialized(LightBakingOutput l)
    {
        return new LightBakingOutputSerialized(l);
    }

    public static implicit operator LightBakingOutput(LightBakingOutputSerialized l)
    {
        // A new struct is built on each conversion, so editing the result leaves this instance
        // unchanged.
        return l.ToLightBakingOutput();
    }

    public LightBakingOutput ToLightBakingOutput() {
        return new LightBakingOutput() {
            isBaked = this.isBaked,
            lightmapBakeType = this.lightmapBakeType,
            mixedLightingMode = this.mixedLightingMode,
            occlusionMaskChannel = this.occlusionMaskChannel,
            probeOcclusionLightIndex = this.probeOcclusionLightIndex
        };
    }
}
