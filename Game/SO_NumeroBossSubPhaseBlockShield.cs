/*
 * Asset settings for a block shield action: build and fade curves, the block prefab and its size,
 * the fade time, and the sphere's radius, fill fraction and block cap.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseShield", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/BlockShield")]
public class SO_NumeroBossSubPhaseBlockShield : SO_NumeroBossSubPhaseAction
{
    public AnimationCurve BuildShieldCurve;
    public AnimationCurve FadeShieldCurve;
    [Header("Blocks")]
    public CubeMaterial BlockPrefab;
    [Space]
    public float ShieldFadeDuration = 0.8f;
    [Header("Shield")]
    public float Radius = 1;
    [Range(0, 1)]
    public float SphereFillAmount = 1;
    public int MaxBlocks = 100;
    public Vector3 BlockScale = new Vector3(20, 20, 8);
    [Range(1, 2)]
    public float BlockScaleRatio = 1.1f;
}
