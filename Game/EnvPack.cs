/*
 * Holds one environment's assets as a Unity asset: prefabs for special objects, one cube material
 * set per shader type, post-process profiles and lighting values. GetCubeMaterial picks a material
 * in two steps: the shader type indexes CubeMaterialArray, then the cube type indexes that
 * EnvMaterialList. The lighting fields can be copied from the open scene's RenderSettings through
 * an inspector button. SwitchPrefabs swaps a scene object for a fresh prefab copy that keeps its
 * parent, local transform and name.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[CreateAssetMenu(fileName = "NewEnvPack", menuName = "CyberHook/Environment/EnvPack")]
public class EnvPack : ScriptableObject
{
    [Header("Special Objects")]
    public BaseEnv EnvironmentPrefab;
    public LevelEndDoor LevelEndDoor;
    public PropulsionZone PropulsionZonePrefab;
    public LevelCrystal LevelCrystalPrefab;
    public BreakableCube BreakableCubePrefab;

    [Header("Cube Materials")]
    [SerializeField] private EnvMaterialList[] CubeMaterialArray = new EnvMaterialList[]
    {
        new EnvMaterialList("Normal"),
        new EnvMaterialList("Transparent"),
        new EnvMaterialList("Cutout"),
        new EnvMaterialList("Transparent-Cutout"),
    };

    [Header("PostProcess")]
    public PostProcessProfile FPSPostProcess;
    public PostProcessProfile GeneralPostProcess;

    [Header("Lighting")]
    [InspectorButton(nameof(GatherLightingSettings), 200f)]
    public bool GatherSettingsFromScene;

    public FogMode FogMode;
    [Space]
    public Color FogColor = new Color(0.167f, 0.167f, 0.83f);
    public float FogIntensity = 0.001f;
    public AmbientMode AmbientMode;
    public Color AmbientSkyColor = Color.white;

    public Material SkyboxMaterial;

    private void GatherLightingSettings()
    {
        // Copies the scene's current render settings into this asset; the fog density is stored in
        // FogIntensity.
        FogColor = RenderSettings.fogColor;
        FogMode = RenderSettings.fogMode;
        FogIntensity = RenderSettings.fogDensity;
        AmbientMode = RenderSettings.ambientMode;
        SkyboxMaterial = RenderSettings.skybox;
        AmbientSkyColor = RenderSettings.ambientSkyColor;
    }

    public Material GetCubeMaterial(CubeMaterial.CubeShaderType shaderType, CubeMaterial.CubeType cubeType)
    {
        // cubeType is shifted down by one, so CubeType value 1 reads slot 0 (Normal) and value 5
        // reads slot 4 (Breakable); a slot outside 0–4 returns null, but a shaderType outside 0–3
        // throws.
        return CubeMaterialArray[(int)shaderType][(int)cubeType - 1];
    }
    #region Switching_Envs

    private void UpdateEnvPackState()
    {
        // Does nothing when no LevelManager instance exists.
        LevelManager.Instance?.DelayedOnValidate();
    }
    #endregion

    /// <summary>
    /// Puts a copy of the prefab in the source's place (parent, local pose and name) and removes the source. Returns null without a prefab.
    /// </summary>
    public static T SwitchPrefabs<T>(Transform source, T prefab) where T : MonoBehaviour
    {
        if (prefab == null)
            return default;

        T newObject = Instantiate(prefab, source.parent);
        newObject.name = source.name;
        newObject.transform.localPosition = source.localPosition;
        newObject.transform.localRotation = source.localRotation;
        newObject.transform.localScale = source.localScale;
        // Unity defers Destroy until the end of the frame, so the source still exists for the rest
        // of the current frame.
        Destroy(source.gameObject);
        return newObject;
    }
    [System.Serializable]
    public class EnvMaterialList
    {
        [HideInInspector]public string Tag;

        public Material Normal;
        public Material NoHook;
        public Material Kill_Normal;
        public Material Kill_NoHook;
        public Material Breakable;

        public EnvMaterialList(string tag)
        {
            Tag = tag;
        }
        private Material GetMat(int i)
        {
            switch (i)
            {
                case 0: return Normal;
                case 1: return NoHook;
                case 2: return Kill_Normal;
                case 3: return Kill_NoHook;
                case 4: return Breakable;
                default: return null;
            }
        }
        public Material this[int i]
        {
            get
            {
                return GetMat(i);
            }
        }
    }
}
