/*
 * Pairs a CubeMaterial cube type with an HDR color for editing in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public struct ChainColorPair
{
    public CubeMaterial.CubeType TargetCubeType;

    [ColorUsage(true, true)]
    public Color TargetColor;
}
