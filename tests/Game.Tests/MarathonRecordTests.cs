/*
 * Tests the marathon save store. Records added through MarathonSerializer are written to the
 * marathon file, read back by a fresh serializer's Init, found by seed and version, and updated
 * with new level lists. A theory checks how the star count follows from a run time compared
 * against the star thresholds.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MarathonRecordTests : GameTest
{
    [Fact]
    public void Record_AddedAndSaved_IsReadBackFromTheMarathonFile_AndFoundBySeedAndVersion()
    {
        MarathonSerializer store = new MarathonSerializer();
        store.Init();
        Assert.True(store.IsReady);
        Assert.Empty(store.AllSerializedData);

        MarathonSerializedData record = new MarathonSerializedData("202405", "1.0", "level-a#level-b");
        record.BestTime = 95.5f;
        record.UploadID = "upload-1";
        record.LeaderboardRanks.UpdateGlobal(4, 120);
        Assert.True(store.TryAddSerializedData(record, true));
        // A second record with the same seed and version is refused, while the same seed under
        // another version is accepted.
        Assert.False(store.TryAddSerializedData(new MarathonSerializedData("202405", "1.0", "level-c"), true));
        Assert.True(store.TryAddSerializedData(new MarathonSerializedData("202405", "2.0", "level-c"), false));
        Assert.True(File.Exists(SaveLoadManager.SavePath + SaveLoadManager.MarathonSaveFullPath));

        MarathonSerializer readBack = new MarathonSerializer();
        readBack.Init();
        Assert.True(readBack.TryGetSerializedData("202405", "1.0", out MarathonSerializedData found));
        Assert.Equal("202405-1.0", found.GetID());
        // The '#'-separated level string comes back split into its IDs.
        Assert.Equal(new[] { "level-a", "level-b" }, found.LevelIDs);
        Assert.Equal(95.5f, found.BestTime);
        Assert.Equal("upload-1", found.UploadID);
        Assert.Equal(4, found.LeaderboardRanks.Global_Rank);
        Assert.Equal(120, found.LeaderboardRanks.Global_Max);
        Assert.False(readBack.TryGetSerializedData("202405", "2.0", out _));
        Assert.False(readBack.TryGetSerializedData("202406", "1.0", out _));

        // An update replaces the level list but keeps the best time. Updating a seed and version
        // with no record fails.
        Assert.True(readBack.TryUpdateSerializedData("202405", "1.0", new BrainCloudManager.BCMarathonData("monthly", "level-c#level-d"), true));
        Assert.False(readBack.TryUpdateSerializedData("202406", "1.0", new BrainCloudManager.BCMarathonData("monthly", "level-e"), true));
        readBack.TryGetSerializedData("202405", "1.0", out found);
        Assert.Equal(new[] { "level-c", "level-d" }, found.LevelIDs);
        Assert.Equal(95.5f, found.BestTime);
    }

    [Theory]
    [InlineData(0f, 0)]
    [InlineData(70f, 0)]
    [InlineData(60.01f, 0)]
    [InlineData(60f, 1)]
    [InlineData(45.5f, 1)]
    [InlineData(45f, 2)]
    [InlineData(30.5f, 2)]
    [InlineData(30f, 3)]
    [InlineData(12f, 3)]
    public void GetStars_CountsTheStarTimesTheRunIsWithin(float time, int stars)
    {
        // With thresholds 60, 45 and 30, a time at or under a threshold earns that star, so 45
        // gives 2 and 45.5 gives 1. A time of 0 gives none, as the data expects.
        MarathonSerializedData record = new MarathonSerializedData("1", "1.0", "");
        record.Stars = new[] { 60f, 45f, 30f };
        Assert.Equal(stars, record.GetStars(time));
    }
}
