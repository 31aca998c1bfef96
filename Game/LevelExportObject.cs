/*
 * Packages a level for saving: its metadata, its scene map, and fog and ambient lighting captured
 * from RenderSettings at construction. On deserialization, ProcessUpdate reads SerializedVersion
 * and invokes each instance method tagged with UpdateFunctionAttribute whose version is newer than
 * the stored one. It then stamps the current VERSION. After that the level is cached and its
 * metadata is asked to build a level ScriptableObject. FogSerialized and AmbientSerialized copy
 * their RenderSettings values when constructed and write them back through Apply.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class LevelExportObject : IDeserializationCallback
{
    [OptionalField] public const string VERSION = "1.1.0";
    [ReadOnly, OptionalField] public string AssetBundleName;
    [HideInInspector, OptionalField] public string SceneName;
    /// <summary>
    /// This is copied from the metadata in the constructor.
    /// </summary>
    [ReadOnly] public ulong _steamFileID;
    

    public LevelMetaData MetaData;
    public LevelMap Map;
    public FogSerialized FogData;
    public AmbientSerialized AmbientData;

    /// <summary>
    /// The constructor writes this stamp. If it is empty after loading, ProcessUpdate reads it as
    /// 1.0.0.
    /// </summary>
    [HideInInspector, OptionalField(VersionAdded = 1)]
    public string SerializedVersion = "";

    public LevelExportObject(LevelMetaData metaData, LevelMap map)
    {
        // A null argument is replaced by a new LevelMetaData, so MetaData is never null after
        // construction.
        this.MetaData = metaData ?? new LevelMetaData();
        _steamFileID = MetaData._steamFileID;
        this.Map = map;
        // Both objects capture the current RenderSettings, so construct this while the level's
        // scene settings are active.
        FogData = new FogSerialized();
        AmbientData = new AmbientSerialized();
        SerializedVersion = VERSION;
    }


    public void Save(string path)
    {
    }

    public void OnDeserialization(object sender)
    {
        // Migrations run before the level is cached and before the metadata builds its
        // ScriptableObject, so both of those see updated data.
        ProcessUpdate();
        SteamManager.AddLevelToCache(this);
        try
        {
            // Any exception thrown while building the ScriptableObject is caught here, and
            // SO_Level_Generated stays as it was.
            MetaData.GenerateNewSO();
        }
        catch (Exception e) {}
    }

    public void ProcessUpdate()
    {
        // Data saved without a version stamp is treated as 1.0.0.
        SerializedVersion = string.IsNullOrWhiteSpace(SerializedVersion) ? "1.0.0" : SerializedVersion;

        // Turns "1.1.0" into {1, 1, 0}.
        int[] thisVersion = SerializedVersion.Split('.').Select(a => int.Parse(a)).ToArray();
        
        // Both public and private instance methods are included, so private migrations such as
        // UpdateTo_1_1_0 are found.
        var methods = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        
        foreach (var method in methods)
        {
            var attribute = method.GetCustomAttribute<UpdateFunctionAttribute>();
            if (attribute == null) continue;
            
            // Example: stored 1.0.0 against an attribute of 1.1.0. The first parts match, then 0 <
            // 1, so Compare returns 1 and the method runs. A file already at 1.1.0 compares as 0
            // and is skipped.
            if (!attribute.IsValidUpdate(thisVersion)) continue;
            
            // Methods run in the order reflection returns them; nothing here sorts them by
            // version.
            method.Invoke(this, null);
        }
        
        // The stamp is raised to VERSION, so running this again on the same object applies
        // nothing.
        SerializedVersion = VERSION;
    }


    
    
    
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    private class UpdateFunctionAttribute : Attribute
    {
        int[] versions;
        public UpdateFunctionAttribute(int major, int minor, int patch)
        {
            versions = new[] { major, minor, patch };
        }

        /// <returns>
        /// 0 : Versions are the same<br/>
        /// +1 : The method is more recent that the passed version<br/>
        /// -1 : The method is older than the passed version
        /// </returns>
        public int Compare(int[] allVersion)
        {
            // Parts are compared from the most significant one, and the first part that differs
            // decides the result.
            for (var i = 0; i < allVersion.Length; i++)
            {
                var version = allVersion[i];
                if (version == versions[i]) continue;
                
                // The stored version is newer than this method's version, so the migration is
                // already included.
                if (version > versions[i])
                    return -1;
                
                return 1;
            }
            
            return 0;
        }

        public bool IsValidUpdate(int[] allVersions)
        {
            return Compare(allVersions) > 0;
        }
    }

    #region Updates
    [UpdateFunction(1,1,0)]
    private void UpdateTo_1_1_0()
    {
    }
    #endregion
}

[Serializable]
public class FogSerialized
{
    public bool FogEnabled;
    public ColorSerialized FogColor;
    public FogMode FogMode;
    public float FogDensity;

    public FogSerialized()
    {
        FogEnabled = RenderSettings.fog;
        FogColor = (ColorSerialized)RenderSettings.fogColor;
        FogMode = RenderSettings.fogMode;
        FogDensity = RenderSettings.fogDensity;
    }

    public void Apply()
    {
        RenderSettings.fog = FogEnabled;
        RenderSettings.fogColor = (Color)FogColor;
        RenderSettings.fogMode = FogMode;
        RenderSettings.fogDensity = FogDensity;
    }
}

[Serializable]
public class AmbientSerialized
{
    public ColorSerialized AmbientEquatorColor;
    public ColorSerialized AmbientGroundColor;
    public ColorSerialized AmbientSkyColor;
    public float AmbientIntensity;
    public ColorSerialized AmbientLight;
    public AmbientMode AmbientMode;

    public AmbientSerialized()
    {
        AmbientEquatorColor = (ColorSerialized)RenderSettings.ambientEquatorColor;
        AmbientGroundColor = (ColorSerialized)RenderSettings.ambientGroundColor;
        AmbientSkyColor = (ColorSerialized)RenderSettings.ambientSkyColor;
        AmbientIntensity = RenderSettings.ambientIntensity;
        AmbientLight = (ColorSerialized)RenderSettings.ambientLight;
        AmbientMode = RenderSettings.ambientMode;
    }

    public void Apply()
    {
        RenderSettings.ambientSkyColor = (Color)AmbientSkyColor;
        RenderSettings.ambientEquatorColor = (Color)AmbientEquatorColor;
        RenderSettings.ambientGroundColor = (Color)AmbientGroundColor;
        RenderSettings.ambientIntensity = AmbientIntensity;
        RenderSettings.ambientLight = (Color)AmbientLight;
        RenderSettings.ambientMode = AmbientMode;
        // Refreshes environment lighting so the new ambient values take effect.
        DynamicGI.UpdateEnvironment();
    }
}
