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
        EngineLoop.RunFrame();
        Assert.True(crystal);

        pack.LevelCrystalPrefab = new GameObject("Crystal Prefab").AddComponent<LevelCrystal>();
        crystal.OnEnvUpdate(pack);
        EngineLoop.RunFrame();

        Assert.False(crystal);
        LevelCrystal swapped = level.GetComponentInChildren<LevelCrystal>();
        Assert.NotSame(pack.LevelCrystalPrefab, swapped);
        Assert.Equal(1, level.transform.childCount);
        Assert.Equal("Crystal 3", swapped.name);
        Assert.Equal(new Vector3(1f, 2f, 3f), swapped.transform.localPosition);
        Assert.Equal(new Vector3(2f, 2f, 2f), swapped.transform.localScale);
        Assert.Equal(5f, swapped._Timer);
        Assert.Same(crystal.OnActivate, swapped.OnActivate);
    }
}
