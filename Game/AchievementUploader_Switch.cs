/// <summary>
/// Keeps no stats: CanUseStats is false, stat reads return zero, and writes and unlocks are
/// ignored. StoreStats alone acts, saving achievement data to disk through SaveLoadManager.
/// </summary>
public class AchievementUploader_Switch : AchievementUploader
{
    public void AddStat(string statName, int addValue)
    {
    }

    public void AddStat(string statName, float addValue)
    {
    }

    public bool CanUseStats()
    {
        return false;
    }

    public int GetStat(string statName, out int stat)
    {
        // The return value and the out value are both zero, so either way of reading gives the
        // same result.
        stat = 0;
        return 0;
    }

    public float GetStat(string statName, out float stat)
    {
        stat = 0f;
        return 0f;
    }

    public void RetrieveStats()
    {
    }

    public void SetStat(string statName, int value)
    {

    }

    public void SetStat(string statName, float value)
    {

    }

    public void StoreStats()
    {
        SaveLoadManager.SaveAchievementDataToDisk();
    }

    public void UnlockAchievement(string achName)
    {

    }
}
