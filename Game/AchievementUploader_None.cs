/// <summary>
/// Implements AchievementUploader with no effect: writes, stores and unlocks are ignored,
/// CanUseStats reports false and every stat reads as zero, so callers need no special case.
/// </summary>
public class AchievementUploader_None : AchievementUploader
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

    }

    public void UnlockAchievement(string achName)
    {

    }
}
