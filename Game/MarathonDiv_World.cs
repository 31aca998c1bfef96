/*
 * World-type marathon with a null version, no seed-derived list and an empty Populate, so no level
 * fields or title images are built. Its levels come only from stored or server data.
 */
using BrainCloud.JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;

public class MarathonDiv_World : MarathonDiv
{
    public override string GetLeaderboardVersion { get { return null; } }
    public override string GetLeaderboardType { get { return "world"; } }

    public override SO_Level[] GetLevelListFromSeed(string seed)
    {
        return null;
    }

    protected override void Populate()
    {
    }
}
