/*
 * Exposes Steam-style stat calls while Steam is disabled: the setters and adders do nothing, the
 * getters yield zero and CanUseSteamStats reports false, so callers can keep calling them without
 * checks. The class is a single-instance component, and it also holds a static cache of custom
 * level exports that exists apart from any instance.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : GenericSingleton<SteamManager>
{
    protected static bool s_EverInitialized = false;

    [System.NonSerialized]
    public static List<LevelExportObject> CustomLevelCache = new List<LevelExportObject>();

    public static bool Initialized { get { return IsInstantiated; } }
    
    /// <summary>
    /// True only when an instance exists and the static flag is set; Initialized just forwards to
    /// this.
    /// </summary>
    public static bool IsInstantiated
    {
        get
        {
            // If Unity is unloading this instance, return false
            return _instance != null && s_EverInitialized;
        }
    }

    /// <summary>
    /// Adds only when Contains finds no equal entry, so repeated calls with the same object leave a
    /// single copy.
    /// </summary>
    public static void AddLevelToCache(LevelExportObject target)
    {
        if (!CustomLevelCache.Contains(target))
        {
            CustomLevelCache.Add(target);
        }
    }

    void Start()
    {
        Debug.Log("Steam is disabled");
    }

    #region Stats management


    public static bool CanUseSteamStats()
    {
        return false;
    }

    public static void SetSteamStat(string statName, int value)
    {
    }

    public static void SetSteamStat(string statName, float value)
    {
    }

    /// <summary>
    /// The out parameter and the return value are both 0, so callers reading either one see the
    /// same result.
    /// </summary>
    public static int GetSteamStat(string statName, out int stat)
    {
        stat = 0;
        return stat;
    }

    public static float GetSteamStat(string statName, out float stat)
    {
        stat = 0f;
        return stat;
    }

    public static void AddSteamStat(string statName, int addValue)
    {
    }

    public static void AddSteamStat(string statName, float addValue)
    {
    }

    public static void StoreSteamStats()
    {
    }



    #endregion
}
