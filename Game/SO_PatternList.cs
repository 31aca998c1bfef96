/*
 * Asset listing LevelPattern prefabs, created from the Patterns menu entry.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PatternList", menuName = "CyberHook/Patterns")]
public class SO_PatternList : ScriptableObject
{
    public List<LevelPattern> Patterns;
}
