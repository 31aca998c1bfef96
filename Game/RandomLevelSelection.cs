/*
 * Set of levels tied to one month, stored as the year in DateActive.x and the month in
 * DateActive.y, and matched against the local clock.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomLevelSelection : ISerializationCallbackReceiver {
    public SO_Level[] SelectedLevels;
    public Vector2Int DateActive = new Vector2Int(2020, 5);

    public int GetMonth() => DateActive.y;

    public int GetYear() => DateActive.x;

    public bool IsActiveNow() => DateActive.x == DateTime.Now.Year && DateActive.y == DateTime.Now.Month;

    public void OnAfterDeserialize() {
        // A zero vector is treated as unset and replaced with the current year and month.
        if (DateActive == new Vector2Int()) {
            DateActive = new Vector2Int(DateTime.Now.Year, DateTime.Now.Month);
        }
    }

    public void OnBeforeSerialize() {

    }
}
