/*
 * The asset GameManager serializes to choose the level pack the game runs with; GetLevelPack gives that
 * active pack.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Levelpack Helper", menuName = "Level/Levelpack Helper")]
public class LevelpackHelper : ScriptableObject
{
    public Levelpack ActiveLevelPack;

    public Levelpack GetLevelPack => ActiveLevelPack;
}
