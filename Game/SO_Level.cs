/*
 * Describes one playable level as a Unity asset: its scene, bundle location, unlock rules, star
 * time limits and a link to its saved LevelData. WorldDetail makes copies of these assets and sets
 * TargetWorld on them. The unlock checks then ask that world about collectibles and ask server
 * time about dated unlocks. Save data is reached through SerializedData, which asks
 * SaveLoadManager to load it when none is attached yet. Identity for ==, Equals and hashing is
 * LevelUniqueID, not the object reference.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static GameManager;
using FMODUnity;
using static Globals;

[CreateAssetMenu(fileName = "New Level", menuName = "CyberHook/Level/SO_Level")]
[System.Serializable]
public class SO_Level : ScriptableObject, IEquatable<SO_Level>
{

    [ReadOnly]
    public string AssetBundleName;
    public SceneField SceneLevel;
    [InspectorButton("LoadSceneAsset")]
    public bool LoadScene = false;
    [ReadOnly]
    public string LevelUniqueID = System.Guid.NewGuid().ToString();

    [Tooltip("A picture representing the level.")]
    public Sprite LevelDescSprite;

    public string LevelNameKey = "";
    [ReadOnly]
    [SerializeField]
    private string TranslatedString;

    [Space(30)]
    public bool IsAlwaysUnlocked;
    public bool IsTimeUnlockable;
    public bool IsActionUnlockable;
    public bool IsDLC;
    [HideInInspector]
    public bool IsCustomLevel;

    [FMODUnity.EventRef]
    public string WorldMusicEvent = "event:/Music/World/mus_world_1";


    [SerializeField]
    private bool IsVisibleOnStageSelect = true;
    [NonSerialized]
    private SO_Level _cachedNextLevel;
    public bool RecordPlayer = true;
    [NonSerialized]
    public WorldDetail TargetWorld;

    /// <summary>
    /// IsCollectibleTimeUnlocked reads this as x = day, y = month, z = year.
    /// </summary>
    public Vector3Int DateCollectibleUnlockDate = new Vector3Int(1, 3, 2021);

    /// <summary>
    /// Time limits for one, two and three stars, in the same unit as BestTime. GetStarsUnlocked
    /// counts how many leading entries a time meets, so the list works as a descending ladder.
    /// </summary>
    public float[] Stars = new float[3] { 60f, 45f, 30f };

    [Space(30)]
    [Header("Serialized Data")]
    [Obsolete("Please use SerializedData instead")]
    public LevelData Data;
    /// <summary>
    /// Only the SerializedData setter sets this; writing Data directly leaves it false.
    /// </summary>
    [NonSerialized]
    private bool _internalDataIsLoaded;

    private const string AssetBundleFormat = "levels/{0}/{1}";
    private const string DLCAssetBundleFormat = "dlc_01/levels/{0}/{1}";
    #region Utilities
    /// <summary>
    /// Fills this instance as a user-made level from downloaded metadata. It loads through the
    /// importer scene and the custom bundle. Its ID combines file ID and version, so file 123
    /// version 2 becomes custom-123-V2 and each version keeps separate progress. Saved progress is
    /// loaded only if SaveLoadManager already exists. Returns itself for chaining.
    /// </summary>
    public SO_Level PopulateWithMetaData(LevelMetaData metaData)
    {
        SceneLevel = new SceneField(InternalKeys.SceneNames.LevelImporter);
        AssetBundleName = "levels/custom";
        LevelDescSprite = metaData.LevelSprite;
        LevelUniqueID = $"custom-{metaData._steamFileID}-V{metaData.Version}";
        Stars = metaData.TimeForStars;
        name = LevelNameKey = metaData.LevelName;
        IsCustomLevel = true;

        if (GenericSingleton<SaveLoadManager>.IsInstantiated)
            GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(this);
        return this;
    }
    #endregion
    #region Properties
    /// <summary>
    /// A level with an unlock rule is shown only once that rule is met and the visibility flag is
    /// set; any other level depends on the flag alone.
    /// </summary>
    public bool DisplayOnStageSelect => IsUnlockable ? IsUnlockableConditionMet() && IsVisibleOnStageSelect : IsVisibleOnStageSelect;

    public bool IsUnlockable => IsTimeUnlockable || IsActionUnlockable;

    public virtual LevelData SerializedData
    {
        get
        {
            // With no data attached, it logs an error and asks SaveLoadManager (if present) to
            // load the data. It then returns whatever Data holds, which stays null when no
            // SaveLoadManager exists.
            if(Data == null)
            {
                Debug.LogError("SerializedData is null for Level => " + (GetTranslatedString()));
                if (GenericSingleton<SaveLoadManager>.IsInstantiated)
                    GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(this);
                return Data;
            }

            return Data;
        }
        set
        {
            _internalDataIsLoaded = true;
            Data = value;
        }
    }
    public bool DataIsLoaded => _internalDataIsLoaded;
    #endregion Properties
    /// <summary>
    /// A value of -1 means use the saved best time, and a time of zero means none was recorded, so
    /// it earns no stars. Otherwise the first limit the time exceeds sets the count. With limits
    /// 60, 45, 30, a time of 50 fails 45 and returns 1, 25 beats all three and returns 3, and 70
    /// returns 0. At most three limits are checked.
    /// </summary>
    public int GetStarsUnlocked(float testForTime = -1)
    {
        float time = (testForTime == -1) ? SerializedData.BestTime : testForTime;

        if (time == 0)
            return 0;

        for (int i = 0; i < Stars.Length && i < 3; i++)
            if (Stars[i] < time)
                return i;
        return Mathf.Min(Stars.Length, 3);
    }

    /// <summary>
    /// Caches the answer from the game manager's level pack, and forceReCheck drops the cache. A
    /// null answer is not kept, so the next call asks again.
    /// </summary>
    public SO_Level GetNextLevel(bool forceReCheck = false)
    {
        if (forceReCheck)
            _cachedNextLevel = null;
        if (_cachedNextLevel != null)
            return _cachedNextLevel;

        if (GenericSingleton<GameManager>.IsInstantiated)
            _cachedNextLevel = GenericSingleton<GameManager>.Instance.LevelPack.GetNextLevel(this);
        return _cachedNextLevel;
    }
    public bool IsUnlockableConditionMet()
    {
        // A dated level needs both its date reached and every collectible in the owning world
        // unlocked; with no TargetWorld the result is false. Other unlockable levels use the saved
        // IsUnlocked flag.
        if (IsTimeUnlockable)
            return IsCollectibleTimeUnlocked() && TargetWorld?.AreAllCollectibleUnlocked() == true;
        else
            return SerializedData.IsUnlocked;
    }
    public bool IsCollectibleTimeUnlocked()
    {
        // Uses server time from BrainCloudManager, not the device clock.
        return IsCollectibleTimeUnlocked(BrainCloudManager.ServerTime);
    }
    private bool IsCollectibleTimeUnlocked(DateTime testTime)
    {
        if (!IsTimeUnlockable)
            return false;
        // True once testTime is at or after midnight of the stored day, because the difference is
        // then zero or negative.
        return ((new DateTime(DateCollectibleUnlockDate.z, DateCollectibleUnlockDate.y, DateCollectibleUnlockDate.x)) - testTime).TotalDays <= 0;
    }

    #region AssetBundle
    /// <summary>
    /// Returns a level asset bundle name.
    /// </summary>
    public string GetAssetBundleName()
    {
        // DLC levels get the dlc_01 prefix, and the folder rules below are the same for both.
        string targetFormat = IsDLC ? DLCAssetBundleFormat : AssetBundleFormat;
        string searchPathValue = SceneLevel.SceneName.Replace("Level_", "").ToLower();

        // An empty result, for example from a scene named only Level_, gives an empty bundle name.
        if (string.IsNullOrWhiteSpace(searchPathValue))
            return "";

        // Numbered levels are grouped by tens. Level_W12 becomes w12, and its tail 12 parses, so
        // the result is levels/010/level_w12. A name starting with a, such as Level_A5, is rebuilt
        // from its number as levels/000/level_005.
        if (searchPathValue.ToLower()[0] != 'a' && int.TryParse(searchPathValue.Substring(1), out int index))
        {
            return string.Format(targetFormat, (Mathf.FloorToInt(index / 10) * 10).ToString("000"), ("level_" + searchPathValue));
        }
        else if (int.TryParse(searchPathValue.Substring(1), out index))
        {
            return string.Format(targetFormat, (Mathf.FloorToInt(index / 10) * 10).ToString("000"), ("level_" + index.ToString("000")));
        }

        // Names whose tail is not a number go to the hub, conv, tuto or misc folder, chosen by
        // keyword.
        if (searchPathValue.Contains("hub"))
            return string.Format(targetFormat, "hub", searchPathValue);
        else if (searchPathValue.Contains("convention"))
            return string.Format(targetFormat, "conv", searchPathValue);
        else if (searchPathValue.Contains("training"))
            return string.Format(targetFormat, "tuto", searchPathValue);
        else
            return string.Format(targetFormat, "misc", searchPathValue);
    }
    #endregion
    public string GetTranslatedString()
    {
        if (GenericSingleton<LanguageManager>.IsInstantiated)
            return GenericSingleton<LanguageManager>.Instance.QuickTranslate(LevelNameKey);
        else
            return LevelNameKey;
    }
    /// <summary>
    /// This function is used to provide data to Epic Leaderboards => Index of a level 
    /// </summary>
    public int GetLevelGlobalIndex()
    {
        // Looks up and stores the owning world if it is not set yet. The result is world index
        // times 1000 plus the level's position, so world 2, position 4 gives 2004. It returns -1
        // when no world holds the level.
        if (TargetWorld == null)
            TargetWorld = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(this);
        if (TargetWorld == null)
            return -1;
        return (TargetWorld.Index * 1000) + TargetWorld.GetLevelIndex(LevelUniqueID);
    }
    /// <summary>
    /// Loads the level scene and returns if succeed
    /// </summary>
    public bool Launch(bool forceload = false, bool hideloading = false)
    {
        if (IsCustomLevel)
        {
            // A custom level must first be found in the Steam custom level cache, matched by its
            // generated SO, and prepared by LevelImporter. If that fails, nothing is launched and
            // false is returned.
            if (!LevelImporter.PrepareLevelLoading(SteamManager.CustomLevelCache.Find(a => a.MetaData.SO_Level_Generated == this)))
            {
                Debug.LogError("Failed to find a custom map for level " + LevelNameKey);
                return false;
            }
        }
        // The scene change is handed to MainManager, so true only means the request was passed on.
        GenericSingleton<MainManager>.Instance._internal_ChangeGameLevel(this, forceload, hideloading);
        return true;
    }

    public static bool operator ==(SO_Level thisCompare, SO_Level thatCompare)
    {
        // Compares by LevelUniqueID, so an instantiated copy equals its source asset, and two null
        // references compare equal.
        return thisCompare?.LevelUniqueID == thatCompare?.LevelUniqueID;
    }

    public static bool operator !=(SO_Level thisCompare, SO_Level thatCompare)
    {
        return thisCompare?.LevelUniqueID != thatCompare?.LevelUniqueID;
    }
    public override bool Equals(object other)
    {
        if (other is SO_Level)
            return Equals((SO_Level)other);
        // An object that is not a level falls back to the base UnityEngine.Object comparison.
        return base.Equals(other);
    }
    public bool Equals(SO_Level other)
    {
        return LevelUniqueID == other.LevelUniqueID;
    }

    public override int GetHashCode()
    {
        return LevelUniqueID.GetHashCode();
    }

    public bool ObjEquals(SO_Level other)
    {
        // Reference comparison from UnityEngine.Object, for telling apart two copies that share an
        // ID.
        return base.Equals(other);
    }

    public int GetObjHashCode()
    {
        return base.GetHashCode();
    }
}
