/*
 * Converts level data between live Unity objects and plain [Serializable] classes. Textures become
 * raw byte arrays with their size and format, lightmaps become groups of such textures, and
 * vectors become float fields. GameObjects become GOSerializer trees holding local transform,
 * active flag and instance IDs. Saving builds a GOSerializer, or a subclass for the player,
 * propulsion zones, lightmapped renderers and similar, from a component. Loading calls
 * DeSerialize, which instantiates the subclass's Resources prefab or an empty object and reapplies
 * the stored values. Implicit casts let fields be assigned straight from Unity types, and
 * references between objects are kept as instance IDs looked up in the GOSerializer tree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

/// <summary>
/// Holds a texture as raw bytes plus what is needed to recreate it. Rebuilding uses Format when
/// GraphicsFormat is None and the GraphicsFormat constructor otherwise.
/// </summary>
[Serializable]
public class Texture2DSerialized
{
    public int Width;
    public int Height;
    /// <summary>
    /// Bytes as returned by GetRawTextureData, which includes every mip level, so their layout
    /// depends on Format or GraphicsFormat.
    /// </summary>
    public byte[] AllPixels    ;

    public bool useMipMap;

    public TextureFormat Format;
    /// <summary>
    /// TryNormalExport leaves this at its default None; only TryGraphicsFormatExport sets it, which
    /// switches rebuilding to the GraphicsFormat path.
    /// </summary>
    public UnityEngine.Experimental.Rendering.GraphicsFormat GraphicsFormat;

    const TextureFormat exportFormat= TextureFormat.ARGB32;
    const UnityEngine.Experimental.Rendering.GraphicsFormat GraphExportFormat= UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;


    public Texture2DSerialized(Texture2D targetTexture)
    {
        // A null texture leaves every field at its default: zero size and null AllPixels.
        if(targetTexture==null)
        {
            return;
        }
        TryNormalExport(targetTexture);
    }
    public void TryNormalExport(Texture2D targetTexture)
    {
        Format = targetTexture.format;
        AllPixels = targetTexture.GetRawTextureData();
        Width = targetTexture.width;
        Height = targetTexture.height;
        useMipMap = (targetTexture.mipmapCount>1);
    }
    public void TryGraphicsFormatExport(Texture2D targetTexture)
    {
        // Copies the source on the GPU into a new R8G8B8A8_UNorm texture with a mip chain and
        // reads the bytes from that copy, so the stored bytes are in GraphExportFormat whatever
        // the source format.
        Texture2D flippableTexture = new Texture2D(targetTexture.width, targetTexture.height, GraphExportFormat, UnityEngine.Experimental.Rendering.TextureCreationFlags.MipChain);
        RenderTexture conversionTarget = RenderTexture.GetTemporary(targetTexture.width, targetTexture.height, 0, RenderTextureFormat.ARGB32);
        UnityEngine.Graphics.Blit(targetTexture, conversionTarget);
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = conversionTarget;
        flippableTexture.ReadPixels(new Rect(0, 0, targetTexture.width, targetTexture.height), 0, 0);
        flippableTexture.Apply(true, false);
        RenderTexture.active = previousActive;
        RenderTexture.ReleaseTemporary(conversionTarget);

        GraphicsFormat = GraphExportFormat;
        AllPixels = flippableTexture.GetRawTextureData();
        Width = flippableTexture.width;
        Height = flippableTexture.height;
        useMipMap = (targetTexture.mipmapCount>1);
        UnityEngine.Object.DestroyImmediate(flippableTexture);
    }

    /// <summary>
    /// A Texture that is not a Texture2D makes the cast below throw.
    /// </summary>
    public static implicit operator Texture2DSerialized(Texture t)
    {
        if(t==null)
        {
            return null;
        }
        return new Texture2DSerialized((Texture2D)t);
    }
    public static implicit operator Texture2DSerialized(Texture2D t)
    {
        if(t==null)
        {
            return null;
        }
        return new Texture2DSerialized(t);
    }
    /// <summary>
    /// Creates a blank texture of the stored size and format, loads the raw bytes if there are any,
    /// and calls Apply(true,false) to recalculate mips from the top level while keeping it
    /// CPU-readable. Exceptions are logged, and whatever was built so far, possibly null, is
    /// returned.
    /// </summary>
    public static implicit operator Texture2D(Texture2DSerialized t)
    {
        if(t==null)
        {
            return null;
        }
        Texture2D output=null;
        try{
            if(t.GraphicsFormat==UnityEngine.Experimental.Rendering.GraphicsFormat.None)
            {
                output=new Texture2D(t.Width,t.Height,t.Format,t.useMipMap);
            }
            else
            {
                output = new Texture2D(t.Width, t.Height, t.GraphicsFormat, UnityEngine.Experimental.Rendering.TextureCreationFlags.MipChain);
            }

            // With an empty byte array the texture is returned without loading any data.
            if (t.AllPixels.Length>0)
            {
                output.LoadRawTextureData(t.AllPixels);
                output.Apply(true,false);
            }
        }
        catch(System.Exception e)
        {
            Debug.Log(e.Message);
        }
        return output??null;
    }

    /// <summary>
    /// Overwrites alpha bytes in place in AllPixels and returns this, so the call can feed straight
    /// into a cast.
    /// </summary>
    public Texture2DSerialized SetExposure(byte value)
    {
        if(Format==TextureFormat.DXT5)
        {
            // A DXT5 block covers 4x4 pixels in 16 bytes, and the first 8 of them are the alpha
            // part, so value is written into those 8 bytes of every block.
            for (int i = 0; i< AllPixels.Length; i+=16)
            {
                for (int j = 0; j<8; j++)
                {
                    AllPixels[i+j]=value;
                }
            }
        }
        else if(Format==TextureFormat.RGBA32 || Format==TextureFormat.BGRA32 || Format==TextureFormat.ARGB32 || GraphicsFormat==GraphExportFormat)
        {
            // On accede uniquement à la composante alpha
            for (int i = (Format==TextureFormat.ARGB32 && GraphicsFormat==UnityEngine.Experimental.Rendering.GraphicsFormat.None) ? 0 : 3; i< AllPixels.Length-0; i+=4)
            {
                // Writes the alpha byte of each 4-byte group (first byte for ARGB32, fourth
                // otherwise), across all mip levels in the data.
                AllPixels[i]=value;
            }
        }
        return this;
    }

}

/// <summary>
/// Stores the three textures of one LightmapData entry; null textures in the source stay null
/// through the Texture2D cast.
/// </summary>
[Serializable]
public class LightMapSerialized
{
    public Texture2DSerialized LightmapColor;
    public Texture2DSerialized LightmapDir;
    public Texture2DSerialized ShadowMask;

    public LightBakingOutputSerialized[] AllBakedLightsData;

    public LightMapSerialized(LightmapData lightmap)
    {
        LightmapColor = lightmap.lightmapColor;
        LightmapDir = lightmap.lightmapDir;
        ShadowMask = lightmap.shadowMask;
    }

    public static implicit operator LightMapSerialized(LightmapData l)
    {
        return new LightMapSerialized(l);
    }
    public static implicit operator LightmapData(LightMapSerialized l)
    {
        return l.ToLightMapData();
    }

    /// <summary>
    /// SetExposure sets every alpha byte of the colour lightmap to 255 in the stored data itself,
    /// so calling this again gives the same result.
    /// </summary>
    public LightmapData ToLightMapData()
    {
        return new LightmapData()
        {
            lightmapColor = LightmapColor?.SetExposure(255),
            lightmapDir = LightmapDir,
            shadowMask = ShadowMask,
        };
    }
}

[Serializable]
public class Vector2Serialized
{
    public float x,y;
    public Vector2Serialized(Vector2 v)
    {
        x=v.x;
        y=v.y;
    }
    public Vector2Serialized(float nx,float ny, float nz)
    {
        x=nx;
        y=ny;
    }

    public  static  implicit operator Vector2(Vector2Serialized d) { return new Vector2(d.x,d.y); }
    public  static  implicit operator Vector2Serialized(Vector2 b) { return new Vector2Serialized(b); }
}

[Serializable]
public class Vector3Serialized
{
    public float x,y,z;
    public Vector3Serialized(Vector3 v)
    {
        x=v.x;
        y=v.y;
        z=v.z;
    }
    public Vector3Serialized(float nx,float ny, float nz)
    {
        x=nx;
        y=ny;
        z=nz;
    }

    public  static  implicit operator Vector3(Vector3Serialized d) { return new Vector3(d.x,d.y,d.z); }
    public  static  implicit operator Vector3Serialized(Vector3 b) { return new Vector3Serialized(b); }

    /// <summary>
    /// Rounds to one decimal for display, e.g. (1.24, 0, -3) gives V3S (1.2; 0.0; -3.0).
    /// </summary>
    public override string ToString()
    {
        return $"V3S ({x:0.0}; {y:0.0}; {z:0.0})";
    }
}

/// <summary>
/// Unlike the Vector2 and Vector3 wrappers this is a struct, so a field of this type is never null
/// and defaults to all zeros.
/// </summary>
[Serializable]
public struct Vector4Serialized
{
    public float x,y,z,w;
    public Vector4Serialized(Vector4 v)
    {
        x=v.x;
        y=v.y;
        z=v.z;
        w=v.w;
    }
    public Vector4Serialized(float nx,float ny, float nz, float nw)
    {
        x=nx;
        y=ny;
        z=nz;
        w=nw;
    }

    public  static  implicit operator Vector4(Vector4Serialized d) { return new Vector4(d.x,d.y,d.z,d.w); }
    public  static  implicit operator Vector4Serialized(Vector4 b) { return new Vector4Serialized(b); }

    public override string ToString()
    {
        return $"[{string.Join(",",x,y,z,w)}]";
    }
}

/// <summary>
/// Keeps a link to another object as its name and instance ID. Resolving it needs a LevelMap
/// because the GameObject itself is not stored.
/// </summary>
[Serializable]
public struct GameObjectRefSerialized
{
    public string name;
    public int instanceID;

    public GameObjectRefSerialized(GameObject obj)
    {
        name=obj.name;
        instanceID=obj.GetInstanceID();
    }

    /// <summary>
    /// Obsolete with error set to true, so any implicit conversion to GameObject fails to compile;
    /// ToGameObject is the way to resolve.
    /// </summary>
    [Obsolete("Please use ToGameObject(LevelMap) instead of implicit cast",true)]
    public  static  implicit operator GameObject(GameObjectRefSerialized go) { return null; }
    public  static  implicit operator GameObjectRefSerialized(GameObject go) { return new GameObjectRefSerialized(go); }

    /// <summary>
    /// Returns null when the map finds no serializer for the ID or the serializer holds no live
    /// GameObject.
    /// </summary>
    public GameObject ToGameObject(LevelMap map)
    {
        var go_serializer = ToGoSerializer(map);
        return go_serializer?.TargetObject as GameObject;
    }
    public GOSerializer ToGoSerializer(LevelMap map)
    {
        return map.FindGameObjectByID(instanceID);
    }
}

/// <summary>
/// One node of the saved object tree: local transform, name, active flag and instance IDs (the last
/// three from AbstractLevelSerializer), plus child nodes. Subclasses pick the prefab and the
/// AllowChildren value.
/// </summary>
[Serializable]
public class GOSerializer : AbstractLevelSerializer
{
    public Vector3Serialized LocalPosition;
    public Vector3Serialized LocalRotation;
    public Vector3Serialized LocalScale;
    /// <summary>
    /// Parent and the live object are NonSerialized, so they are empty after loading; DeSerialize
    /// sets InstantiatedGORef again.
    /// </summary>
    [NonSerialized]
    public GOSerializer Parent;
    [NonSerialized]
    public GameObject InstantiatedGORef;

    public override UnityEngine.Object TargetObject => InstantiatedGORef;
    public virtual bool AllowChildren => true;
    public List<GOSerializer> Children = new List<GOSerializer>();
    public virtual string PrefabName => "";

    public GOSerializer(Component sourceBehavior)
    {
        name=sourceBehavior.transform.name;
        enabled=sourceBehavior.gameObject.activeSelf;

        LocalScale=sourceBehavior.transform.localScale;
        LocalPosition=sourceBehavior.transform.localPosition;
        // Rotation is kept as Euler angles and turned back into a quaternion on load.
        LocalRotation = sourceBehavior.transform.localRotation.eulerAngles;

        // Both the GameObject's and the component's instance ID are kept, so a reference to either
        // one finds this node.
        GOInstanceID=sourceBehavior.gameObject.GetInstanceID();
        ComponentInstanceID=sourceBehavior.GetInstanceID();

        InstantiatedGORef=sourceBehavior.gameObject;
    }
    public GOSerializer (SerializationInfo info, StreamingContext context) : base (info, context) {}


    /// <summary>
    /// Takes name and transform values from obj, but the active state comes from this node's own
    /// enabled flag.
    /// </summary>
    public virtual GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        GameObject resulGo = GetPrefab();
        InstantiatedGORef = resulGo;

        resulGo.name=obj.name;
        // Parenting happens before the local values are applied, so they are taken relative to the
        // new parent.
        resulGo.transform.SetParent(parent);

        resulGo.transform.localScale = obj.LocalScale;
        resulGo.transform.localPosition = obj.LocalPosition;
        resulGo.transform.localRotation = Quaternion.Euler(obj.LocalRotation);

        resulGo.SetActive(enabled);
        return resulGo;
    }
    /// <summary>
    /// Always returns a new scene object. It is an instance of the Resources prefab named
    /// PrefabName, or an empty GameObject when the name is blank or the load fails (which logs an
    /// error), so loading can go on.
    /// </summary>
    public virtual GameObject GetPrefab()
    {
        if(string.IsNullOrWhiteSpace(PrefabName))
        {
            return new GameObject();
        }

        GameObject asset_tmp = Resources.Load(PrefabName) as GameObject;
        if(asset_tmp==null)
        {
            Debug.LogError($"Could not find Prefab called \"{PrefabName}\"");
            return new GameObject();
        }
        return GameObject.Instantiate(asset_tmp);
    }

    /// <summary>
    /// Depth-first search of this node, then its children in list order, matching either stored ID.
    /// It skips null children and returns the first match or null.
    /// </summary>
    public GOSerializer FindObjectInSelfOrChildren(int instanceID)
    {
        if(instanceID==GOInstanceID || instanceID==ComponentInstanceID)
        {
            return this;
        }
        else
        {
            GOSerializer tmp_res;
            for (int i = 0; i<Children.Count; i++)
            {
                if(Children[i]!=null)
                {
                    tmp_res=Children[i].FindObjectInSelfOrChildren(instanceID);
                    if(tmp_res!=null)
                    {
                        return tmp_res;
                    }
                }
            }
        }
        return null;
    }

    public  static  implicit operator GOSerializer(MonoBehaviour b) { return new GOSerializer(b); }
}

/// <summary>
/// Marks a component class with the serializer type used to save it; subclasses inherit the mark,
/// and a class can carry only one.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
sealed class LevelSerializedAttribute : Attribute
{
    public readonly Type SerializerType;
    public LevelSerializedAttribute(Type serializerType)
    {
        this.SerializerType=serializerType;
    }
}

/// <summary>
/// Saves the LevelManager's object as a node with AllowChildren false, rebuilt from the
/// _internal_lim_prefab_ resource.
/// </summary>
[Serializable]
public class LIMSerializer : GOSerializer
{
    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_lim_prefab_";

    public LIMSerializer(LevelManager manager) : base(manager)
    {
    }

    public LIMSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

/// <summary>
/// Adds the renderer's baked and realtime lightmap index and scale-offset, so the rebuilt object
/// samples the same region of the lightmaps.
/// </summary>
[Serializable]
public class LightMappedSerialized : GOSerializer
{
    public int LightMapIndex;
    public Vector4Serialized LightmapScaleOffset;

    public int RealTimeLightMapIndex;
    public Vector4Serialized RealTimeLightmapScaleOffset;

    public LightMappedSerialized(Renderer renderer) : base(renderer)
    {
        LightMapIndex=renderer.lightmapIndex;
        LightmapScaleOffset=renderer.lightmapScaleOffset; // Cast must exist

        RealTimeLightMapIndex=renderer.realtimeLightmapIndex;
        RealTimeLightmapScaleOffset=renderer.realtimeLightmapScaleOffset; // Cast must exist
    }

    public LightMappedSerialized (SerializationInfo info,StreamingContext context) : base (info, context) {}

    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        GameObject resulGo = base.DeSerialize(obj, parent);

        // Applies only to the first Renderer on the object or its children; an object without one
        // keeps its defaults.
        Renderer renderer=resulGo.GetComponentInChildren<Renderer>();
        if(renderer!=null)
        {
            renderer.lightmapIndex = LightMapIndex;
            renderer.lightmapScaleOffset = LightmapScaleOffset;

            renderer.realtimeLightmapIndex = RealTimeLightMapIndex;
            renderer.realtimeLightmapScaleOffset = RealTimeLightmapScaleOffset;
        }

        return resulGo;
    }
}

#region MonoBehaviourSerialized classes

#region Lights

/// <summary>
/// Lists the Light properties to save; the constructor only hands the light to
/// GenericComponentSerializer&lt;Light&gt;.
/// </summary>
[Serializable]
public class LightSerializer : GenericComponentSerializer<Light>
{
    public LightShadowCasterMode lightShadowCasterMode;
    public float shadowRadius;
    public float shadowAngle;
    public LightShadows shadows;
    public float shadowStrength;
    public UnityEngine.Rendering.LightShadowResolution shadowResolution;
    public float[] layerShadowCullDistances;
    public float cookieSize;
    public Texture2DSerialized cookie;
    public LightRenderMode renderMode;
    public Vector2Serialized areaSize;
    public LightmapBakeType lightmapBakeType;
    public int cullingMask;
    public LightBakingOutputSerialized bakingOutput;
    public float range;
    public LightType type;
    public float spotAngle;
    public ColorSerialized color;
    public float colorTemperature;
    public bool alreadyLightmapped;
    public float bounceIntensity;
    public int shadowCustomResolution;
    public float shadowBias;
    public float shadowNormalBias;
    public float shadowNearPlane;
    public float intensity;
    public int commandBufferCount { get; }


    public LightSerializer(Light obj) : base(obj)
    {}
    public LightSerializer (SerializationInfo info, StreamingContext context) : base (info, context) {}
}

#endregion

#region Behaviours

[Serializable]
public class MaterialFaderSerializer : GenericComponentSerializer<MaterialFader>
{
    public bool AutoDisplay;
    public string FadeInEvent;
    public string FadeOutEvent;
    public bool ShouldResetOnDeath = true;
    public bool ShouldResetOnHardReset = true;


    public MaterialFaderSerializer(MaterialFader matFader) : base(matFader){}
    public MaterialFaderSerializer (SerializationInfo info, StreamingContext context) : base (info, context) {}
}

/// <summary>
/// Saves the player as a node with AllowChildren false, rebuilt from the player prefab in
/// Resources.
/// </summary>
[Serializable]
public class PlayerSerializer : GOSerializer
{
    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_cyberhook_player_prefab_";

    public PlayerSerializer(PlayerController player) : base(player)
    {
    }

    public PlayerSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

[Serializable]
public class PropulzoneSerializer : GOSerializer
{
    public override bool AllowChildren => false;
    public override string PrefabName => "_internal_propulzone_";

    /// <summary>
    /// Tuning values copied from the PropulsionZone at save time.
    /// </summary>
    public float ProjectionForce;
    public float ProjectionMaxSpeed;
    public float VignetteEffect;
    public float VignetteAnimTime;
    public float PullLerp;
    public bool CancelGravity;
    public bool Sounds;
    public bool ApplyVignette;

    public PropulzoneSerializer(PropulsionZone propulzone) : base(propulzone)
    {
        ProjectionForce=propulzone.ProjectionForce;
        ProjectionMaxSpeed=propulzone.ProjectionMaxSpeed;
        VignetteEffect=propulzone.VignetteEffect;
        VignetteAnimTime=propulzone.VignetteAnimTime;
        PullLerp=propulzone.PullLerp;
        CancelGravity=propulzone.CancelGravity;
        Sounds=propulzone.Sounds;
        ApplyVignette=propulzone.ApplyVignette;

    }

    public PropulzoneSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Requires the prefab root to carry a PropulsionZone; the saved values are then applied to it
    /// through EnumerateValidFields with ApplyFieldToObject.
    /// </summary>
    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        var propulsionZone = base.DeSerialize(obj, parent).GetComponent<PropulsionZone>();
        EnumerateValidFields<PropulsionZone>(propulsionZone,ApplyFieldToObject);
        return propulsionZone.gameObject;
    }
}

#endregion

#endregion
