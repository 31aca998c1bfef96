/*
 * Holds boss settings as a ScriptableObject asset created from the editor's asset menu; only
 * fields and their default values are declared here, for other code to read.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "NewNumeroBossData", menuName = "CyberHook/Enemies/NumeroBoss/Data")]
public class SO_NumeroBossData : SO_CharacterData
{
    public EnemyDronController DronPrefab;

    public float HandHeight = 80;

    [Header("Behavior")]
    public float DronsSpawnDistance = 10;

    [Header("Timings")]
    public float PlayerCinematicDuration = 2f;
    
    public float WarmupTime = 1f;
    public float RecoverDuration = 2f;

    public float ImpactFXOffset = .1f;
}
