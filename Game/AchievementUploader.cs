/*
 * Interface for a stats and achievements backend. Named stats can be read, set or increased as
 * ints or floats, and achievements are unlocked by name.
 */
using FMODUnity;
using UnityEngine;

public interface AchievementUploader
{
    int GetStat(string statName, out int stat);
    float GetStat(string statName, out float stat);

    void SetStat(string statName, int value);
    void SetStat(string statName, float value);
    
    void AddStat(string statName, int addValue);
    void AddStat(string statName, float addValue);

    bool CanUseStats();
    void StoreStats();
    void RetrieveStats();
    void UnlockAchievement(string AchName);
}
