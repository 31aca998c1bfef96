/*
 * Asset settings for the drone swarm: the drone prefab, how many to spawn, and the time span the
 * spawns are spread over.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewNumeroBossSubPhaseDronSwarm", menuName = "CyberHook/Enemies/NumeroBoss/SubPhaseAction/DronSwarm")]
public class SO_NumeroBossSubPhaseDronSwarm : SO_NumeroBossSubPhaseAction
{
    public float SpawnDuration;
    [Header("Metrics")]
    public EnemyDronController DronPrefab;
    public int NDrons;
}
