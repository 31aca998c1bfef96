/*
 * Runs a marathon over every instantiated level of the pack's marathon world, under a fixed seed,
 * version "1.0" and leaderboard type "full". Unlike the base, it ignores the server reply's seed
 * and list and builds the level list locally on each response. It stores a new record only when
 * none exists for that seed and version.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MarathonDiv_Full : MarathonDiv
{
    public override string GetLeaderboardVersion { get { return "1.0"; } }
    public override string GetLeaderboardType { get { return "full"; } }

    protected override void OnMarathonSeedResponse(BrainCloudManager.BCMarathonData obj)
    {
        _marathonSeed = GetSeedFromData(new BrainCloudManager.BCMarathonData());
        // Levels always come from the current world list, even when a stored record is found.
        _levelSelection = GetLevelListFromSeed(_marathonSeed);

        
        string _serialized = SerializeLevelArray(_levelSelection);

        if (MarathonManager.OwnMarathonSerializer.TryGetSerializedData(_marathonSeed, GetLeaderboardVersion, out _retrievedMarathonData))
        {
            Debug.Log("Found local marathon => " + _retrievedMarathonData.GetID());
        }
        else
        {
            Debug.Log("No data found locally for => " + _marathonSeed + "-" + GetLeaderboardVersion + ", generating data");
            // The new record uses the locally serialized list and is stored with flag true.
            if (MarathonManager.OwnMarathonSerializer.TryAddSerializedData(new MarathonSerializedData(_marathonSeed, GetLeaderboardVersion, _serialized), true))
            {
                Debug.Log("Successfully added new data");
                MarathonManager.OwnMarathonSerializer.TryGetSerializedData(_marathonSeed, GetLeaderboardVersion, out _retrievedMarathonData);
            }
            else
            {
                Debug.LogError("Failed adding new data !");
            }
        }

        CheckAndPopulate();
    }

    #region Marathon
    public override SO_Level[] GetLevelListFromSeed(string seed)
    {
        return _levelPackRef.MarathonSelectWorld.GetInstantiatedLevelList.ToArray();
    }
    #endregion

    //Leaderboard :
    protected override string GetSeedFromData(BrainCloudManager.BCMarathonData data)
    {
        // Returns the same constant whatever data is passed, so every install gets the same seed
        // and the same shortcodes derived from it.
        return "MarathonSeed-Beta";
    }
}
