/// <summary>
/// Forwards stat reads, writes, additions, storing and the usability check to SteamManager's static
/// stat methods. The int and float overloads map one to one onto SteamManager's matching overloads.
/// </summary>
public class AchievementUploader_Steam : AchievementUploader
{
    public int GetStat(string statName, out int stat)
    {
        // Returns whatever SteamManager reports and fills stat through the out argument.
        return SteamManager.GetSteamStat(statName, out stat);
    }

    public float GetStat(string statName, out float stat)
    {
        return SteamManager.GetSteamStat(statName, out stat);
    }

    public void SetStat(string statName, int value)
    {
        SteamManager.SetSteamStat(statName, value);
    }

    public void SetStat(string statName, float value)
    {
        SteamManager.SetSteamStat(statName, value);
    }

    public void AddStat(string statName, int addValue)
    {
        SteamManager.AddSteamStat(statName, addValue);
    }

    public void AddStat(string statName, float addValue)
    {
        SteamManager.AddSteamStat(statName, addValue);
    }

    public void StoreStats()
    {
        SteamManager.StoreSteamStats();
    }

    public bool CanUseStats()
    {
        return SteamManager.CanUseSteamStats();
    }

    public void RetrieveStats()
    {
            
    }

    public void UnlockAchievement(string achName)
    {

    }
}
