// Stand-in for UnityEngine's renderers, meshes, materials and shaders: keeps the materials, property values and settings it is given; draws nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();
        Material m_Material;
        bool m_Own;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool isPartOfStaticBatch { get; internal set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
        public int realtimeLightmapIndex { get; set; } = -1;
        public Vector4 realtimeLightmapScaleOffset { get; set; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Own = false; } }

        public Material material
        {
            get
            {
                if (!m_Own && m_Material != null)
                {
                    m_Material = new Material(m_Material);
                    m_Own = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_Own = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return Collider.ToWorld(transform, f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds());
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_Block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                if (value < m_Positions.Count) m_Positions.RemoveRange(value, m_Positions.Count - value);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Ignores the position, unlike Unity, which adds it to the trail.
        /// </summary>
        public void AddPosition(Vector3 position) { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        /// <summary>
        /// Always null here, unlike Unity, which returns the shader it finds by that name.
        /// </summary>
        public static Shader Find(string name) => null;
        public static void EnableKeyword(string keyword) => s_Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => s_Keywords.Remove(keyword);
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static Vector4 GetGlobalVector(string name) => s_Globals.TryGetValue(name, out object v) && v is Vector4 r ? r : Vector4.zero;
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalFloatArray(string name, float[] values) => s_Globals[name] = values.Clone();
        public static void SetGlobalVectorArray(string name, Vector4[] values) => s_Globals[name] = values.Clone();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values;

        /// <summary>
        /// The shader is ignored and the material starts with no properties, so HasProperty stays
        /// false until a value is set, unlike Unity, where the shader declares them.
        /// </summary>
        public Material(Shader shader) { m_Values = new Dictionary<string, object>(); }
        public Material(Material source) { name = source.name; m_Values = new Dictionary<string, object>(source.m_Values); }

        public Color color { get => m_Values.TryGetValue("_Color", out object v) ? (Color)v : Color.white; set => m_Values["_Color"] = value; }
        public bool HasProperty(string name) => m_Values.ContainsKey(name);
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public Vector4 GetVector(string name) => m_Values.TryGetValue(name, out object v) && v is Vector4 r ? r : Vector4.zero;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (KeyValuePair<string, object> v in other.m_Values) m_Values[v.Key] = v.Value;
        }

        public void SetFloat(string name, float value) => m_Values[name] = value;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => m_Values[name] = value;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { if (source is Texture2D t) dest.m_Data = t.GetRawTextureData(); }
        /// <summary>
        /// Does nothing, so dest keeps its old bytes, whereas Unity draws source through the
        /// material into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        /// <summary>
        /// Only a pair of Texture2D works here, since any other texture makes the cast throw, while
        /// Unity also copies to and from render textures.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) => ((Texture2D)dst).LoadRawTextureData(((Texture2D)src).GetRawTextureData());
    }

    public static class StaticBatchingUtility
    {
        // Marks the renderers under the objects as batched; no mesh is combined.
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            foreach (GameObject go in gos)
                foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) r.isPartOfStaticBatch = true;
        }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
