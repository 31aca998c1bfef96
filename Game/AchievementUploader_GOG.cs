/// <summary>
/// Passes every stat and achievement call straight to GogGalaxyManager, with the int and float
/// overloads mapping onto its matching overloads, so each read, write, add, store and unlock
/// follows that manager's own state. The one exception is RetrieveStats, which fetches nothing and
/// only logs an error, because retrieval is left to GogGalaxyManager.
/// </summary>
public class AchievementUploader_GOG : AchievementUploader
{
    public void AddStat(string statName, int addValue)
    {
        GogGalaxyManager.AddStat(statName, addValue);
    }

    public void AddStat(string statName, float addValue)
    {
        GogGalaxyManager.AddStat(statName, addValue);
    }

    public bool CanUseStats()
    {
        return GogGalaxyManager.CanUseGOGStats();
    }

    public int GetStat(string statName, out int stat)
    {
        return GogGalaxyManager.GetStat(statName, out stat);
    }

    public float GetStat(string statName, out float stat)
    {
        return GogGalaxyManager.GetStat(statName, out stat);
    }

    public void RetrieveStats()
    {
        UnityEngine.Debug.LogError("GOG stats should be retrieved in manager!");
    }

    public void SetStat(string statName, int value)
    {
        GogGalaxyManager.SetStat(statName, value);
    }

    public void SetStat(string statName, float value)
    {
        GogGalaxyManager.SetStat(statName, value);
    }

    public void StoreStats()
    {
        GogGalaxyManager.StoreStats();
    }

    public void UnlockAchievement(string achName)
    {
        GogGalaxyManager.UnlockAchievement(achName);
    }
}
