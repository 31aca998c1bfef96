/*
 * Scene component that carries the level's metadata. Its ExportCurrentLevel method only logs an
 * editor-only error.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

public class LevelExporter : MonoBehaviour
{
    public const string LevelFileExtension = "chcl";
    
    [FormerlySerializedAs("LevelInfo")]
    public LevelMetaData MetaData;
    
    public void ExportCurrentLevel()
    {
        Debug.LogError("ExportCurrentLevel can only be called in editor");
    }

    
}
