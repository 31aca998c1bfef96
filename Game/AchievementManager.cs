/*
 * Unlocks threshold achievements: each CheckAchievements call compares a reported value against
 * every still-locked entry whose VariableName matches, and sends each match to the uploader
 * created in Init.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class AchievementManager : GenericSingleton<AchievementManager>
{
    public AchievementUnlock[] AchievementArray;
    public static AchievementUploader Uploader;

    protected override void Init()
    {
        Uploader = new AchievementUploader_GOG();
    }

    public void CheckAchievements(string variableName, float value)
    {
        for (int i = 0; i < AchievementArray.Length; ++i)
        {
            if (AchievementArray[i].IsUnlocked)
                continue;

            if (AchievementArray[i].VariableName == variableName)
            {
                // The threshold is inclusive: with VariableValue 10, a value of 10 unlocks but 9.5
                // does not.
                if(value >= AchievementArray[i].VariableValue)
                {
                    Uploader.UnlockAchievement(AchievementArray[i].Name);
                    AchievementArray[i].IsUnlocked = true;
                }
            }
        }
    }
}


[Serializable]
public class AchievementUnlock
{
    public string Name;
    public string VariableName;
    public float VariableValue;
    /// <summary>
    /// Not serialized, so it starts false on each run.
    /// </summary>
    [NonSerialized] public bool IsUnlocked;
}
