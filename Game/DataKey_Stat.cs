/*
 * Names of the achievement stats, as the AchievementData fields are named.
 */
public static class DataKey_Stat
{
    public const string watch_top_3_replay = nameof(AchievementData.watch_top_3_replay);
}
