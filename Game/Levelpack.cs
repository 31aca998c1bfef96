/*
 * The catalogue of a level pack: its worlds of levels, the hub level, the marathon world and the monthly
 * level selections, plus child packs tagged by their story (the DLC). Load turns every world's levels into
 * instances and reads each level's saved LevelData; Save writes them back. Lookups search the pack and its
 * children, preferring the worlds shown on stage select, as a level can sit in a tutorial or debug world too.
 * The star count covers the levels of the pack's own stage select worlds; it is counted again when asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Levelpack", menuName = "Level/Levelpack")]
public class Levelpack : ScriptableObject
{
    public StoryKeys PackTag = StoryKeys.Main;
    public SO_Level HubWorld;
    public List<WorldDetail> LocalWorldList = new List<WorldDetail>();
    public List<Levelpack> ChildPacks = new List<Levelpack>();

    [Header("Marathon")]
    public WorldDetail MarathonSelectWorld = new WorldDetail();
    public RandomLevelSelection[] CustomLevelSelection = new RandomLevelSelection[0];

    [NonSerialized]
    private bool _isLoaded, _isLoading;
    [NonSerialized]
    private int _starsUnlocked = -1;
    [NonSerialized]
    private WorldDetail _customWorld;

    public bool IsLoaded => _isLoaded;

    #region Loading
    public IEnumerator Load()
    {
        if (_isLoaded || _isLoading)
        {
            yield return new WaitUntil(() => _isLoaded);
            yield break;
        }

        _isLoading = true;
        yield return new WaitForManager<SaveLoadManager>();

        for (int i = 0; i < LocalWorldList.Count; i++)
        {
            LocalWorldList[i].Init(this);
            for (int j = 0; j < LocalWorldList[i].GetInstantiatedLevelList.Count; j++)
                GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(LocalWorldList[i].GetInstantiatedLevelList[j]);
            yield return null;
        }
        MarathonSelectWorld.Init(this);

        for (int i = 0; i < ChildPacks.Count; i++)
            yield return ChildPacks[i].Load();

        GetPackStarsUnlocked(true);
        _isLoading = false;
        _isLoaded = true;
        Debug.Log("Levelpack " + name + " loaded => " + GetLevelList.Count + " levels");
    }

    public void Save()
    {
        List<SO_Level> levels = GetLevelListWithChildren;
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].DataIsLoaded)
                SaveLoadManager.SaveLevelData(levels[i].SerializedData);
        }
    }

    /// <summary>
    /// Custom levels join a hidden world of this pack, so lookups and saves find them.
    /// </summary>
    public void AddCustomLevel(SO_Level customLevel)
    {
        if (_customWorld == null)
        {
            _customWorld = new WorldDetail(-1, new SO_Level[0]) { DisplayOnStageSelect = false };
            _customWorld.Init(this);
        }

        if (_customWorld.HasLevelID(customLevel.LevelUniqueID))
            return;
        customLevel.TargetWorld = _customWorld;
        _customWorld.GetInstantiatedLevelList.Add(customLevel);
    }
    #endregion

    #region Lists
    private List<WorldDetail> OwnWorldList => _customWorld == null ? LocalWorldList : LocalWorldList.Append(_customWorld).ToList();

    private IEnumerable<WorldDetail> StageSelectWorlds => LocalWorldList.Where(a => a.DisplayOnStageSelect && !a.DebugWorld);

    public List<WorldDetail> GetWorldListWithChildren => OwnWorldList.Concat(ChildPacks.SelectMany(a => a.GetWorldListWithChildren)).ToList();

    public List<SO_Level> GetLevelList => OwnWorldList.SelectMany(a => a.GetInstantiatedLevelList).ToList();

    public List<SO_Level> GetLevelListWithChildren => GetWorldListWithChildren.SelectMany(a => a.GetInstantiatedLevelList).ToList();
    #endregion

    #region Lookups
    /// <summary>
    /// Returns the world with this index, in this pack or its children, or null
    /// </summary>
    public WorldDetail GetWorld(int worldIndex)
    {
        return GetWorldListWithChildren.Find(a => a.Index == worldIndex);
    }

    public WorldDetail GetWorldWithLevel(SO_Level level)
    {
        if (level == null)
            return null;
        return level.TargetWorld ?? GetWorldWithLevel(level.LevelUniqueID);
    }

    public WorldDetail GetWorldWithLevel(string levelID)
    {
        List<WorldDetail> worlds = GetWorldListWithChildren;
        return worlds.Find(a => a.DisplayOnStageSelect && !a.DebugWorld && a.HasLevelID(levelID)) ?? worlds.Find(a => a.HasLevelID(levelID));
    }

    /// <summary>
    /// Returns the level with this ID, looked for in the world of the given index first
    /// </summary>
    public SO_Level GetLevelFromID(string levelID, int worldIndex = -1)
    {
        return GetWorld(worldIndex)?.GetLevelWithID(levelID) ?? GetWorldWithLevel(levelID)?.GetLevelWithID(levelID);
    }

    public SO_Level GetLevel(string levelID)
    {
        return GetLevelFromID(levelID);
    }

    public SO_Level GetLevel(int worldIndex, int levelIndex)
    {
        return GetWorld(worldIndex)?.GetLevel(levelIndex);
    }

    /// <summary>
    /// Returns every instance of the level with this ID, one per world holding it
    /// </summary>
    public List<SO_Level> GetLevels(string levelID)
    {
        return GetLevelListWithChildren.FindAll(a => a.LevelUniqueID == levelID);
    }

    /// <summary>
    /// Returns the position of the level in the whole pack, -1 when absent
    /// </summary>
    public int GetLevelIndex(string levelID)
    {
        return GetLevelListWithChildren.FindIndex(a => a.LevelUniqueID == levelID);
    }

    public SO_Level GetNextLevel(SO_Level previousLevel)
    {
        return GetWorldWithLevel(previousLevel)?.GetNextLevel(previousLevel);
    }

    public SO_Level FindLevelWithScene(string sceneName)
    {
        return GetLevelListWithChildren.Find(a => a.SceneLevel?.SceneName == sceneName);
    }

    /// <summary>
    /// Returns the pack (this one or a child) whose own worlds hold the level, or null
    /// </summary>
    public Levelpack GetPackWithLevelID(string levelID)
    {
        if (OwnWorldList.Exists(a => a.HasLevelID(levelID)))
            return this;
        for (int i = 0; i < ChildPacks.Count; i++)
        {
            Levelpack found = ChildPacks[i].GetPackWithLevelID(levelID);
            if (found != null)
                return found;
        }
        return null;
    }

    public Levelpack GetChildPackWithTag(StoryKeys tag)
    {
        for (int i = 0; i < ChildPacks.Count; i++)
        {
            Levelpack found = ChildPacks[i].PackTag == tag ? ChildPacks[i] : ChildPacks[i].GetChildPackWithTag(tag);
            if (found != null)
                return found;
        }
        return null;
    }
    #endregion

    #region Stars
    /// <summary>
    /// Stars of the levels shown in this pack's stage select worlds. The last count is kept until forceRecount.
    /// </summary>
    public int GetPackStarsUnlocked(bool forceRecount = false)
    {
        if (forceRecount || _starsUnlocked < 0)
            _starsUnlocked = StageSelectWorlds.Sum(a => a.GetInstantiatedLevelList.Where(b => b.DisplayOnStageSelect).Sum(b => b.GetStarsUnlocked()));
        return _starsUnlocked;
    }

    /// <summary>
    /// Returns the lowest star count of any level in this pack's stage select worlds (3 when all are 3 stars)
    /// </summary>
    public int GetLocalWorlLowestStarCount()
    {
        List<WorldDetail> worlds = StageSelectWorlds.ToList();
        return worlds.Count == 0 ? 0 : worlds.Min(a => a.GetLowestStarOfAllLevels());
    }
    #endregion
}
