/*
 * Covers two reactions to an environment pack. A LevelCrystal given an EnvPack with a crystal
 * prefab replaces itself with a copy that keeps its name, local transform, timer and OnActivate
 * event. A BaseEnv instantiated again remaps its renderers to the slot where its baked lightmap
 * already sits in LightmapSettings.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class EnvPackTests : GameTest
{
    [Fact]
    public void EnvUpdate_SwapsALevelCrystalForThePacksPrefab_InItsPlace_KeepingItsTimerAndEvents()
    {
        GameObject level = new GameObject("Level");
        LevelCrystal crystal = new GameObject("Crystal 3").AddComponent<LevelCrystal>();
        crystal.transform.SetParent(level.transform);
        crystal.transform.localPosition = new Vector3(1f, 2f, 3f);
        crystal.transform.localScale = new Vector3(2f, 2f, 2f);
        crystal._Timer = 5f;
        crystal.OnActivate = new UnityEvent();
        EnvPack pack = ScriptableObject.CreateInstance<EnvPack>();

        crystal.OnEnvUpdate(pack);
        // Unity destroys objects at the end of a frame, so a frame must pass before the crystal's
        // fate can be read.
        EngineLoop.RunFrame();
        // A pack with no crystal prefab leaves the crystal in place. The bool conversion of a
        // Unity object turns false once it is destroyed.
        Assert.True(crystal);

        pack.LevelCrystalPrefab = new GameObject("Crystal Prefab").AddComponent<LevelCrystal>();
        crystal.OnEnvUpdate(pack);
        EngineLoop.RunFrame();

        Assert.False(crystal);
        LevelCrystal swapped = level.GetComponentInChildren<LevelCrystal>();
        // The swapped crystal is a new instance, not the prefab itself.
        Assert.NotSame(pack.LevelCrystalPrefab, swapped);
        // One child only: the old crystal is gone, not left beside the new one.
        Assert.Equal(1, level.transform.childCount);
        Assert.Equal("Crystal 3", swapped.name);
        Assert.Equal(new Vector3(1f, 2f, 3f), swapped.transform.localPosition);
        Assert.Equal(new Vector3(2f, 2f, 2f), swapped.transform.localScale);
        Assert.Equal(5f, swapped._Timer);
        // The same UnityEvent object is carried over, so listeners added to the old crystal still
        // fire.
        Assert.Same(crystal.OnActivate, swapped.OnActivate);
    }

    [Fact]
    public void EnvironmentLoadedAgain_WhileTheSceneStillHoldsItsLightmapAtAnotherSlot_LightsItsRenderersFromThatSlot()
    {
        // The environment prefab as baked: its ground renderer samples lightmap 0, which it carries.
        Texture2D baked = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        GameObject prefab = new GameObject("Env");
        prefab.SetActive(false);
        MeshRenderer ground = new GameObject("Ground", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        ground.transform.SetParent(prefab.transform);
        BaseEnv env = prefab.AddComponent<BaseEnv>();
        // CustomLightMap and its nested type are private, so the baked data is built and filled
        // through reflection.
        FieldInfo field = typeof(BaseEnv).GetField("CustomLightMap", BindingFlags.NonPublic | BindingFlags.Instance);
        object data = Activator.CreateInstance(field.FieldType);
        // The offset (1,1,0,0) means a scale of 1 and no shift, so the renderer samples its whole
        // lightmap.
        foreach ((string name, object value) in new (string, object)[] { ("AllRenderers", new[] { ground }), ("LightMapIndex", new[] { 0 }), ("LightMapOffset", new[] { new Vector4(1, 1, 0, 0) }),
            ("AllColors", new[] { baked }), ("AllDirs", new Texture2D[1]), ("AllShadowMaps", new Texture2D[1]), ("AllLights", new Light[0]) })
            field.FieldType.GetField(name).SetValue(data, value);
        field.SetValue(env, data);
        // An earlier level left the scene's own lightmap first and this environment's second.
        LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = new Texture2D(2, 2, TextureFormat.ARGB32, false) }, new LightmapData { lightmapColor = baked } };

        // The baked texture is already at slot 1, while the prefab's own data says slot 0.
        try
        {
            BaseEnv loaded = UnityEngine.Object.Instantiate(env);
            loaded.gameObject.SetActive(true);

            // No slot is appended for a texture that is already present. The renderer is pointed
            // at slot 1 instead.
            Assert.Equal(2, LightmapSettings.lightmaps.Length);
            Assert.Equal(1, loaded.GetComponentInChildren<MeshRenderer>().lightmapIndex);
        }
        finally
        {
            // LightmapSettings is global, so it is emptied even when an assertion fails.
            LightmapSettings.lightmaps = new LightmapData[0];
        }
    }
}
