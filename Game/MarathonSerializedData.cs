/*
 * The local record of one marathon: its seed and leaderboard version, the IDs of its levels (resolved
 * through the level pack), the best time and uploaded replay, the star times (the sums of its levels'
 * star times) and the last ranks read from the leaderboards.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class MarathonSerializedData
{
    public string Seed;
    public string Version;
    public string[] LevelIDs = new string[0];
    public float BestTime;
    public string UploadID = "";
    public float[] Stars = new float[3];
    public Ranks LeaderboardRanks = new Ranks();

    /// <summary>
    /// A marathon read from the server, on the default leaderboard version
    /// </summary>
    public MarathonSerializedData(BrainCloudManager.BCMarathonData marathonData, string seed) : this(seed, "1.0", marathonData.levelList) { }

    public MarathonSerializedData(string seed, string version, string levelIDs)
    {
        Seed = seed;
        Version = version;
        SetLevels(levelIDs);
    }

    /// <summary>
    /// Takes the level IDs joined by '#' and sums the levels' star times
    /// </summary>
    public void SetLevels(string levelIDs)
    {
        LevelIDs = (levelIDs ?? "").Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
        SO_Level[] levels = AllLevels;
        for (int i = 0; i < Stars.Length; i++)
            Stars[i] = levels.Sum(a => a.Stars[i]);
    }

    /// <summary>
    /// The pack's levels of the record's IDs; IDs the pack doesn't have are left out
    /// </summary>
    public SO_Level[] AllLevels
    {
        get
        {
            if (!GenericSingleton<GameManager>.IsInstantiated)
                return new SO_Level[0];
            return LevelIDs.Select(a => GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(a)).Where(a => a != null).ToArray();
        }
    }

    public string GetID() => Seed + "-" + Version;

    public int GetStars(float time)
    {
        if (time <= 0)
            return 0;

        for (int i = 0; i < Stars.Length && i < 3; i++)
            if (Stars[i] < time)
                return i;
        return Mathf.Min(Stars.Length, 3);
    }

    public void UpdateLeaderboardRank(Action finishedCallback = null)
    {
        BrainCloudManager.GetLeaderboardRanks(BrainCloudManager.GetMarathonGlobalLB_Code(Seed), BrainCloudManager.GetMarathonCountryLB_Code(Seed), rankData =>
        {
            LeaderboardRanks.UpdateCountry(rankData.country.rank, rankData.country.max_rank);
            LeaderboardRanks.UpdateGlobal(rankData.global.rank, rankData.global.max_rank);
            finishedCallback?.Invoke();
        });
    }

    [Serializable]
    public class Ranks
    {
        public int Country_Rank, Country_Max, Global_Rank, Global_Max;

        public void UpdateCountry(int rank, int max)
        {
            Country_Rank = rank;
            Country_Max = max;
        }

        public void UpdateGlobal(int rank, int max)
        {
            Global_Rank = rank;
            Global_Max = max;
        }
    }
}
