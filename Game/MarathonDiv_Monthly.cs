/*
 * Picks a month's marathon from a numeric seed. An active custom selection from the pack is used
 * if one exists; otherwise nine levels are drawn from the marathon world with a System.Random
 * seeded by that number and sorted by global level index. A given seed and world list give the
 * same selection on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarathonDiv_Monthly : MarathonDiv
{
    private const int C_LevelSelectSize = 9; //9
    public override string GetLeaderboardVersion { get { return "1.0"; } }
    public override string GetLeaderboardType { get { return "monthly"; } }

    #region Marathon
    public override SO_Level[] GetLevelListFromSeed(string seed)
    {
        int _parsedSeed;
        // A non-numeric seed returns null, which SendNewDataToServer treats as a failure and
        // stops.
        if (int.TryParse(seed, out _parsedSeed) == false)
        {
            Debug.LogError("Could not parse seed as int for marathon! => " + seed);
            return null;
        }

        System.Random _rand = new System.Random(int.Parse(seed));

        //Find custom selection first
        for (int i = 0; i < _levelPackRef.CustomLevelSelection.Length; i++)
        {
            // The first active custom selection wins and skips the random draw; its length can
            // differ from nine.
            if (_levelPackRef.CustomLevelSelection[i].IsActiveNow())
            {
                Debug.Log("Detected custom level selection for this month marathon");
                return _levelPackRef.CustomLevelSelection[i].SelectedLevels;
            }
        }

        if (_levelPackRef.MarathonSelectWorld.GetInstantiatedLevelList.Count == 0)
        {
            Debug.LogError("No default levels setup for Marathon! wut?");
            return null;
        }

        //Find random levels to play
        SO_Level[] _returnArray = new SO_Level[C_LevelSelectSize];
        // Drawing from a copy leaves the pack's own list unchanged.
        List<SO_Level> _cloneList = new List<SO_Level>(_levelPackRef.MarathonSelectWorld.GetInstantiatedLevelList);

        // Each of the nine slots is filled from the copied list with the seeded generator, then
        // the array is sorted by GetLevelGlobalIndex.
        for (int i = 0; i < C_LevelSelectSize; i++)
        {
            _returnArray[i] = _cloneList.ShiftRandomElement(_rand);
        }

        //Sort
        Array.Sort(_returnArray, delegate (SO_Level a, SO_Level b) { return a.GetLevelGlobalIndex().CompareTo(b.GetLevelGlobalIndex()); });

        return _returnArray;
    }
    #endregion
}
