/*
 * Holds one world of a level pack: its level assets, how the world unlocks (by pack star total or
 * by story progress), and helpers that read and update its levels' saved unlock and completion
 * state. Init links it to the parent pack and handles dated unlocks, either now or when server
 * time arrives. Init also replaces the level assets with copies whose TargetWorld points back
 * here. In play mode every query works on those copies; in the editor it works on the assets
 * themselves.
 */
using BrainCloud;
using BrainCloud.Common;
using BrainCloud.JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static GameManager;
/// <summary>
/// Contains all data about a world of a level pack
/// </summary>
[System.Serializable]
public class WorldDetail
{
    public string WorldNameKey;

    [Header("Meta")]
    public int UnlockStarsThreshold = -1;
    public bool IsUnlockedWithStars()
    {
        return IsUnlockedWithStars(ParentPack.GetPackStarsUnlocked());
    }
    public bool IsUnlockedWithStars(int unlockedStars)
    {
        // Zero stars never unlocks. Otherwise the total must reach the threshold: with a threshold
        // of 10, 12 stars gives true and 9 gives false.
        return unlockedStars != 0 && !((UnlockStarsThreshold > unlockedStars));
    }
    public bool HasOneLevelUnlocked()
    {
        // True when a level shown on stage select is saved as unlocked or is always unlocked.
        for (int i = 0; i < GetInstantiatedLevelList.Count; i++)
        {
            if (GetInstantiatedLevelList[i].DisplayOnStageSelect)
                if (GetInstantiatedLevelList[i].SerializedData.IsUnlocked || GetInstantiatedLevelList[i].IsAlwaysUnlocked)
                    return true;
        }
        return false;
    }

    private bool GetSpecialUnlockedMethod(bool checkHasLevelUnlocked = true)
    {
        // Stars requires the pack total at or above the threshold and, unless that check is
        // skipped, at least one visible unlocked level. Story requires the tagged story
        // progression to reach StoryIndexOnUnlock.
        switch (UnlockMethod)
        {
            case WorldUnlockMethod.Stars:
                return (checkHasLevelUnlocked ? (HasOneLevelUnlocked()) : true) && !(ParentPack.GetPackStarsUnlocked() < UnlockStarsThreshold);
            case WorldUnlockMethod.Story:
                return GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryTagUnlocking).RequestedIndex >= StoryIndexOnUnlock;

        }
        return false;
    }
    public int Index;
    public bool DisplayOnStageSelect = true;
    [SerializeField]
    private WorldUnlockMethod UnlockMethod;
    #region Story
    [Header("Story")]
    public StoryKeys StoryTagUnlocking = StoryKeys.Main;
    public int StoryIndexOnUnlock;
    #endregion
    #region Levels
    /// <summary>
    /// Play mode uses the copies from ConvertToInstance, and that list stays empty until Init runs;
    /// edit mode uses the assets.
    /// </summary>
    public List<SO_Level> GetInstantiatedLevelList => Application.isPlaying ? _instanceLevelList : LevelList;

    [Header("Levels")]
    [SerializeField]
    private List<SO_Level> LevelList = new List<SO_Level>();
    [NonSerialized]
    private List<SO_Level> _instanceLevelList = new List<SO_Level>();
    public bool DebugWorld;
    #endregion

    /// <summary>
    /// GetNextLevel raises this when no later level is left.
    /// </summary>
    public Action<WorldDetail> OnWorldCleared;

    [NonSerialized]
    public Levelpack ParentPack;

    public WorldDetail() { }
    public WorldDetail(int index, SO_Level[] targetLevels)
    {
        Index = index;
        LevelList = new List<SO_Level>(targetLevels);
    }

    /// <summary>
    /// Converts all the SO_Levels to instances. 
    /// </summary>
    public void Init(Levelpack parentPack)
    {
        // If server time is already known, dated levels are updated now. Otherwise the update
        // waits for the time event. The handler is removed before it is added, so repeated Init
        // calls leave only one.
        this.ParentPack = parentPack;
        if (BrainCloudManager.ServerTime != default)
            UpdateTimedUnlockableLevel(BrainCloudManager.ServerTime);
        else
        {
            BrainCloudManager.OnServerTimeUpdated -= UpdateTimedUnlockableLevel;
            BrainCloudManager.OnServerTimeUpdated += UpdateTimedUnlockableLevel;
        }

        ConvertToInstance();
    }
    public void UpdateTimedUnlockableLevel()
    {
        UpdateTimedUnlockableLevel(BrainCloudManager.ServerTime);
    }
    private void UpdateTimedUnlockableLevel(DateTime newTime)
    {
        // Only time-dated levels are changed; action-unlockable levels pass this filter but are
        // left alone below.
        var list = GetInstantiatedLevelList.Where(a => a.IsUnlockable).ToArray();

        if (list.Length == 0)
            return;

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].IsTimeUnlockable)
            {
                // When the conditions are met, the unlock is set and saved; when they are not, the
                // flag is cleared in memory without saving.
                if (list[i].IsUnlockableConditionMet() && AreAllCollectibleUnlocked())
                {
                    list[i].SerializedData.IsUnlocked = true;
                    list[i].SerializedData.Save();
                    Debug.Log("<color=#6A6>Level Unlocked! " + list[i].GetTranslatedString() + "</color>");
                }
                else
                    list[i].SerializedData.IsUnlocked = false;
            }
        }
    }
    /// <summary>
    /// Returns true if this world has a weekly unlocked map
    /// </summary>
    public bool HasWeeklyUnlock()
    {
        // True if any dated level in this world has reached its date, whatever the state of its
        // collectibles.
        return GetInstantiatedLevelList.Any(a => a.IsTimeUnlockable && a.IsCollectibleTimeUnlocked());
    }

    /// <summary>
    /// This function will unlock the first level of the world and raise a world unlock event. 
    /// </summary>
    public void ForceUnlockWorld()
    {
        // A first level with its own unlock rule keeps that rule, but the event is raised either
        // way.
        if (GetInstantiatedLevelList.Count > 0 && !GetInstantiatedLevelList[0].IsUnlockable)
        {
            GetInstantiatedLevelList[0].SerializedData.IsUnlocked = true;
            GetInstantiatedLevelList[0].SerializedData.Save();
        }
        OnWorldUnlocked?.Invoke(this);
    }
    /// <summary>
    /// This function will unlock all levels in this world.
    /// </summary>
    public void UnlockAllLevels()
    {
        // Each level is saved through SaveLoadManager, then the whole pack is saved once at the
        // end.
        for (int i = 0; i < GetInstantiatedLevelList.Count; i++)
        {
            GetInstantiatedLevelList[i].SerializedData.IsUnlocked = true;
            SaveLoadManager.SaveLevelData(GetInstantiatedLevelList[i].SerializedData);
        }

        GenericSingleton<GameManager>.Instance.LevelPack.Save();
    }

    /// <summary>
    /// Creating local instances of every levels avoiding having to call Instantiate all the time.
    /// </summary>
    public void ConvertToInstance()
    {
        // Runs only once: a filled list means the copies already exist, so later calls keep the
        // same objects. Null asset entries are skipped, so a copy's position can differ from its
        // asset's position.
        if (_instanceLevelList.Count != 0)
            return;

        _instanceLevelList.Clear();
        for (int i = 0; i < LevelList.Count; i++)
        {
            if (LevelList[i] == null)
                continue;
            _instanceLevelList.Add(InstantiateNewLevel(LevelList[i]));
        }
    }
    private SO_Level InstantiateNewLevel(SO_Level targetLevel)
    {
        // The copy keeps the serialized LevelUniqueID, so it still equals the asset, and gets a
        // link back to this world.
        var obj = GameObject.Instantiate(targetLevel);
        obj.TargetWorld = this;
        return obj;
    }
    public SO_Level GetNextLevel(SO_Level previousLevel)
    {
        //1. Find the index of the previous level
        var previousIndex = GetLevelIndex(previousLevel);
        if (previousIndex == -1)
        {
            Debug.LogErrorFormat("Can't find level {0} in world {1}", previousLevel, this);
            return null;
        }
        //2. Find the first level with an index superior to the previous one and who is always unlocked or can be displayed on stage select
        SO_Level next = GetInstantiatedLevelList.SkipWhile(a => (a.IsAlwaysUnlocked == false && a.DisplayOnStageSelect == false) || GetLevelIndex(a) <= previousIndex).FirstOrDefault();

        if (next == null)
        {
            Debug.Log("reached the end of the world !");
            OnWorldCleared?.Invoke(this);
        }
        return next;
    }
    public int GetLevelIndex(SO_Level levelToFind)
    {
        return GetLevelIndex(levelToFind.LevelUniqueID);
    }
    public int GetLevelIndex(string levelID)
    {
        // Position in the current level list, or -1 when the ID is absent.
        return GetInstantiatedLevelList.FindIndex(level => level.LevelUniqueID == levelID);
    }
    /// <summary>
    /// Returns a level a specified index or null if the index is invalid
    /// </summary>
    public SO_Level GetLevel(int index)
    {
        // Returns null for any index outside the current list.
        if (index < GetInstantiatedLevelList.Count && index >= 0)
            return GetInstantiatedLevelList[index];
        return null;
    }
    public SO_Level GetLevelWithID(string uniqueID)
    {
        return GetInstantiatedLevelList.Find(so_level => so_level.LevelUniqueID == uniqueID);
    }
    public SO_Level GetLevelWithName(string SO_Level_Name)
    {
        return GetInstantiatedLevelList.Find((so_level) => so_level.name == SO_Level_Name);
    }

    public bool HasLevel(SO_Level levelToFind)
    {
        if (levelToFind == null)
            return false;
        // Matches by object name, not by unique ID.
        return HasLevelName(levelToFind.name);
    }
    public bool HasLevelID(string uniqueID)
    {
        return GetInstantiatedLevelList.Exists(so_level => so_level.LevelUniqueID == uniqueID);
    }
    public bool HasLevelName(string nameToFind)
    {
        return GetInstantiatedLevelList.Exists(so_level => so_level.name == nameToFind);
    }
    public void CheckLevelUnlockConsistency()
    {
        // Hidden worlds are left untouched unless they are marked as debug worlds.
        if (!DisplayOnStageSelect && !DebugWorld)
            return;
        //If the world is unlocked, its first level is unlocked too
        if (IsUnlocked(false))
        {
            // The world unlock is checked without requiring an already unlocked level. The first
            // level is unlocked in memory only, and is skipped when it has its own unlock rule.
            if (GetInstantiatedLevelList.Count > 0 && !GetInstantiatedLevelList[0].IsUnlockable)
                GetInstantiatedLevelList[0].SerializedData.IsUnlocked = true;
        }
        //If a level is complete, every level up to it gets unlocked
        for (int i = GetInstantiatedLevelList.Count - 1; i >= 0; i--)
        {
            // Scanning from the end finds the furthest completed level. That level and every level
            // before it are unlocked and saved, then the scan stops. With five levels where the
            // third is the furthest completed, levels one to three end up unlocked.
            if (GetInstantiatedLevelList[i].SerializedData.IsComplete)
            {
                for (int j = 0; j < i + 1 && j < GetInstantiatedLevelList.Count; j++)
                {
                    if (!GetInstantiatedLevelList[j].SerializedData.IsUnlocked)
                        Debug.Log("Forced unlock for " + GetInstantiatedLevelList[j].GetTranslatedString() + "\nParent Level => " + GetInstantiatedLevelList[i].GetTranslatedString());
                    GetInstantiatedLevelList[j].SerializedData.IsUnlocked = true;
                    GetInstantiatedLevelList[j].SerializedData.Save();
                }
                return;
            }
        }
    }
    /// <summary>
    /// World completion is true only when all levels displayed on stage select are completed
    /// </summary>
    public bool AllLevelComplete()
    {
        // An empty world is never complete. If none of its levels is visible, All over an empty
        // set makes the world complete.
        if (GetInstantiatedLevelList.Count == 0)
            return false;

        return GetInstantiatedLevelList.Where(a => a.DisplayOnStageSelect).All(a => a.SerializedData.IsComplete);
    }
    /// <summary>
    /// Returns true if the world's unlock condition (stars or story) is met
    /// </summary>
    public bool IsUnlocked(bool checkLevelUnlocked = true)
    {
        return GetSpecialUnlockedMethod(checkLevelUnlocked);
    }
    /// <summary>
    /// Returns the lowest star of all levels in the world
    /// </summary>
    public int GetLowestStarOfAllLevels()
    {
        // An empty world reports 3, and a world with no shown regular level reports 0. Otherwise
        // the result is the lowest star count among shown levels that have no unlock rule.
        if (GetInstantiatedLevelList.Count == 0)
            return 3;
        var shownLevels = GetInstantiatedLevelList.Where(a => !a.IsUnlockable && a.DisplayOnStageSelect);
        if (shownLevels.Count() == 0)
            return 0;
        return shownLevels.Min(a => a.GetStarsUnlocked());
    }

    public bool AreAllCollectibleUnlocked()
    {
        // False until player game data has loaded, so nothing counts as collected before then.
        if (!OptionManager.GameDataIsLoaded)
            return false;
        return GetFirstLevelWithCollectibleLocked() == null;
    }
 
    public SO_Level GetFirstLevelWithCollectibleLocked()
    {
        // Searches the asset list, not the copies, so it works before Init. Null entries and
        // levels with an unlock rule are skipped. A level counts as collected when its ID is in
        // the saved collectible list.
        return LevelList.Find(a => a != null && !a.IsUnlockable && !OptionManager.GameDataLoaded.UnlockedCollectiblesID.Contains(a.LevelUniqueID));
    }

    private enum WorldUnlockMethod
    {
        Stars, Story
    }
}
