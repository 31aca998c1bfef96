/*
 * A level variant that reads and writes its save data through ParentSO, so both share one
 * LevelData record.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Level override", menuName = "CyberHook/Level/SO_LevelçOverride")]
public class SO_Level_Override : SO_Level
{

    [Header("Parent Level", order = -10)]
    public SO_Level ParentSO;

    public override LevelData SerializedData
    {
        get => ParentSO.Data;
        set => ParentSO.Data = value;
    }
}
