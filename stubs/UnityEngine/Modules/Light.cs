// Stand-in for UnityEngine.Light, the baked lighting data and DynamicGI: keeps the settings, lightmaps and probes it is given; lights nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Rectangle, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightShadowCasterMode { Default, NonLightmappedOnly, Everything }
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }
    public enum MixedLightingMode { IndirectOnly = 0, Shadowmask = 2, Subtractive = 1 }
    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    public struct LightBakingOutput
    {
        public int probeOcclusionLightIndex;
        public int occlusionMaskChannel;
        public LightmapBakeType lightmapBakeType;
        public MixedLightingMode mixedLightingMode;
        public bool isBaked;
    }

    // Besides the calls, LightSerializer copies these members by name.
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float colorTemperature { get; set; }
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; }
        public float range { get; set; }
        public float spotAngle { get; set; }
        public Vector2 areaSize { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; }
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public int shadowCustomResolution { get; set; }
        public float shadowBias { get; set; }
        public float shadowNormalBias { get; set; }
        public float shadowNearPlane { get; set; }
        public float shadowRadius { get; set; }
        public float shadowAngle { get; set; }
        public float[] layerShadowCullDistances { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; }
        public LightRenderMode renderMode { get; set; }
        public LightmapBakeType lightmapBakeType { get; set; } = LightmapBakeType.Realtime;
        public LightShadowCasterMode lightShadowCasterMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public LightBakingOutput bakingOutput { get; set; }
        /// <summary>
        /// Always 0 in this stub; Unity counts the command buffers added to the light.
        /// </summary>
        public int commandBufferCount => 0;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D shadowMask { get; set; }
    }

    public sealed class LightProbes : Object
    {
        public SphericalHarmonicsL2[] bakedProbes { get; set; } = new SphericalHarmonicsL2[0];
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here; Unity schedules an update of the environment lighting.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.CombinedDirectional;
        public static LightProbes lightProbes { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }

    public struct SphericalHarmonicsL2
    {
        /// <summary>
        /// Unity's struct holds 27 float fields, so a copy is independent; here the array is
        /// allocated on the first set and shared by copies made after that, so writing through one
        /// copy changes the others.
        /// </summary>
        float[] m_Coefficients;

        public float this[int rgb, int coefficient]
        {
            get => m_Coefficients == null ? 0f : m_Coefficients[rgb * 9 + coefficient];
            set => (m_Coefficients ??= new float[27])[rgb * 9 + coefficient] = value;
        }
    }
}
