/*
 * Restores an environment's captured baked lighting when it wakes. A nested serializable record
 * holds the renderers' lightmap indices and scale-offsets, the lights' baking outputs, and the
 * lightmap textures copied from LightmapSettings. It fills these with GatherLightingData. On
 * Awake, or from the "Apply Lights" context menu, the stored textures are merged into the scene's
 * lightmap list without adding ones already there. The indices are remapped to the merged slots
 * and written back to the renderers and lights. In play mode the renderers are then statically
 * batched under this object. An environment update passes this transform and the new pack's prefab
 * to EnvPack.SwitchPrefabs.
 */
using System.Linq;
using UnityEngine;


[LevelSerialized(typeof(EnvSerializer))]
public class BaseEnv : MonoBehaviour, IPreventChildSerialization, IEnvDynamic
{
    public Light Sun;
    public Light GroundLight;
    public Renderer GroundRenderer;
    [SerializeField] private CustomLightMapData CustomLightMap;

    public void OnEnvUpdate(EnvPack newPack)
    {
        EnvPack.SwitchPrefabs<BaseEnv>(this.transform, newPack.EnvironmentPrefab);
    }

    private void Awake()
    {
        // Runs in Awake so the merged lightmaps and remapped indices are in place as soon as the
        // object exists.
        ApplyLightmapData();
    }

    [ContextMenu("Apply Lights")]
    void ApplyLightmapData()
    {
        CustomLightMap.ApplyLightMap();
        if (Application.isPlaying)
        {
            // Combines the game objects of all gathered renderers, with this object as the
            // batching root; renderers in ExcludedObjects are not part of AllRenderers, so they
            // stay unbatched.
            StaticBatchingUtility.Combine(CustomLightMap.AllRenderers.Select(a=> a.gameObject).ToArray(), this.gameObject);
        }
    }
    [System.Serializable]
    class CustomLightMapData
    {
        public MeshRenderer[] ExcludedObjects;
        [ReadOnly] public Texture2D[] AllColors;
        [ReadOnly] public Texture2D[] AllDirs;
        [ReadOnly] public Texture2D[] AllShadowMaps;
        [ReadOnly] public Light[] AllLights;
        [ReadOnly] public LightBakingOutputCustom[] LightBakingOutputsCustom;
        [ReadOnly] public MeshRenderer[] AllRenderers;
        [ReadOnly] public int[] LightMapIndex;
        [ReadOnly] public Vector4[] LightMapOffset;

        public void GatherRendererData(GameObject sourceObj)
        {
            // Except works as a set difference, so excluded renderers are dropped and duplicates
            // are collapsed.
            AllRenderers = sourceObj.GetComponentsInChildren<MeshRenderer>().Except(ExcludedObjects).ToArray();
        }

        public void GatherLightingData(GameObject sourceObj)
        {
            GatherRendererData(sourceObj);

            // LightMapIndex and LightMapOffset are parallel to AllRenderers, so entry i belongs to
            // AllRenderers[i]; LightBakingOutputsCustom is likewise parallel to AllLights.
            LightMapIndex = AllRenderers.Select(a => a.lightmapIndex).ToArray();
            LightMapOffset = AllRenderers.Select(a => a.lightmapScaleOffset).ToArray();
            AllLights = sourceObj.GetComponentsInChildren<Light>();
            LightBakingOutputsCustom = AllLights.Select(a => new LightBakingOutputCustom(a.bakingOutput)).ToArray();

            // The three texture arrays are parallel and ordered by the scene's lightmap slots at
            // capture time, which are the slot numbers stored in LightMapIndex.
            AllColors = LightmapSettings.lightmaps.Select(a => a.lightmapColor).ToArray();
            AllDirs = LightmapSettings.lightmaps.Select(a => a.lightmapDir).ToArray();
            AllShadowMaps = LightmapSettings.lightmaps.Select(a => a.shadowMask).ToArray();
        }

        public void ApplyLightMap()
        {
            // With nothing gathered, return before the scene lightmap list or any renderer is
            // touched.
            if (AllRenderers == null || AllRenderers.Length == 0)
            {
                return;
            }

            // The merge must come first, because it rewrites LightMapIndex into slots of the
            // merged scene list that SetRenderersLightmaps then assigns.
            AddLightmapsToScene();

            SetRenderersLightmaps();
        }

        void SetRenderersLightmaps()
        {
            for (int i = 0; i < AllRenderers.Length; i++)
            {
                AllRenderers[i].lightmapIndex = LightMapIndex[i];
                AllRenderers[i].lightmapScaleOffset = LightMapOffset[i];
            }

            for (int i = 0; i < AllLights.Length; i++)
            {
                AllLights[i].bakingOutput = LightBakingOutputsCustom[i];
            }
        }

        void AddLightmapsToScene()
        {
            var existingLightmaps = new System.Collections.Generic.List<LightmapData>(LightmapSettings.lightmaps);
            var existingColorMaps = existingLightmaps.Select(a => a.lightmapColor).ToList();
            // Remapped slots go into this copy, while matching keeps reading the captured
            // LightMapIndex; writing in place could let a renderer already moved to slot 3 be
            // matched again when i reaches 3.
            var existingIndexes = new System.Collections.Generic.List<int>(LightMapIndex);

            for (var i = 0; i < AllColors.Length; i++)
            {
                // A null colour texture adds nothing, and renderers captured with that slot keep
                // their original index.
                if (AllColors[i] == null)
                {
                    continue;
                }

                // When the texture is already in the scene, its renderers are pointed at that
                // slot: for example, captured slot 1 found at scene slot 4 turns every index 1
                // into 4.
                var existingIndex = existingColorMaps.IndexOf(AllColors[i]);
                if (existingIndex != -1)
                {
                    for (int j = 0; j < LightMapIndex.Length; j++)
                    {
                        if (LightMapIndex[j] == i)
                        {
                            existingIndexes[j] = existingIndex;
                        }
                    }
                    continue;
                }

                // Direction and shadow-mask textures come from the same captured slot i, and the
                // new entry lands at the end of the list.
                existingLightmaps.Add(new LightmapData()
                {
                    lightmapColor = AllColors[i],
                    lightmapDir = AllDirs[i],
                    shadowMask = AllShadowMaps[i]
                });
                for (int j = 0; j < LightMapIndex.Length; j++)
                {
                    if (LightMapIndex[j] == i)
                    {
                        existingIndexes[j] = existingLightmaps.Count - 1;
                    }
                }
            }

            LightMapIndex = existingIndexes.ToArray();

            // The scene list is only reassigned when at least one entry was appended.
            if (existingLightmaps.Count != LightmapSettings.lightmaps.Length)
            {
                LightmapSettings.lightmaps = existingLightmaps.ToArray();
            }
        }

        /// <summary>
        /// Serializable copy of the five LightBakingOutput fields; the implicit operators let
        /// SetRenderersLightmaps assign it straight to Light.bakingOutput.
        /// </summary>
        [System.Serializable]
        public class LightBakingOutputCustom
        {
            public int probeOcclusionLightIndex;

            public int occlusionMaskChannel;

            public LightmapBakeType lightmapBakeType;

            public MixedLightingMode mixedLightingMode;

            public bool isBaked;

            public LightBakingOutputCustom(LightBakingOutput output)
            {
                this.probeOcclusionLightIndex = output.probeOcclusionLightIndex;
                this.occlusionMaskChannel = output.occlusionMaskChannel;
                this.lightmapBakeType = output.lightmapBakeType;
                this.mixedLightingMode = output.mixedLightingMode;
                this.isBaked = output.isBaked;
            }

            public static implicit operator LightBakingOutputCustom(LightBakingOutput l)
            {
                return new LightBakingOutputCustom(l);
            }

            public static implicit operator LightBakingOutput(LightBakingOutputCustom l)
            {
                return l.ToLightBakingOutput();
            }

            public LightBakingOutput ToLightBakingOutput()
            {
                return new LightBakingOutput()
                {
                    isBaked = isBaked,
                    lightmapBakeType = lightmapBakeType,
                    mixedLightingMode = mixedLightingMode,
                    occlusionMaskChannel = occlusionMaskChannel,
                    probeOcclusionLightIndex = probeOcclusionLightIndex
                };
            }
        }
    }
}
