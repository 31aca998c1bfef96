/*
 * Mirrors achievement statistics from an online stats service in public fields, and reads and
 * writes them by field name through reflection. Load creates the shared Instance. Its constructor
 * starts a coroutine on AchievementManager that waits until the uploader reports stats are usable,
 * then fills a name-to-field map and pulls each int or float value from the service. Callers
 * change values through UpdateValue or AddValue, optionally pushing one stat at once, and Save
 * later pushes every mapped field and stores them. Convention mode turns every read into zero and
 * every write into nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[Serializable]
public class AchievementData
{
	[NonSerialized] public static AchievementData Instance;
	[NonSerialized] public const long ACHIVEMENT_FILESIZE = 1024 * 32;

	/// <summary>
	/// Filled only after the wait; until then UpdateValue and AddValue ignore all names, and GetInt
	/// and GetFloat throw KeyNotFoundException.
	/// </summary>
	private Dictionary<string, FieldInfo> _allFieldsDico;
	public int world_clear;
	public int tutorial_progress;
	public int retry_amount;
	public int tries_same_level_10;
	public int got_3_stars;
	public int retries_clear_10;
	public int stars_every_level;
	public int pb_beat;
	public int no_timewarp_clear;
	public float length_run;
	public float length_fly;
	public float max_speed;
	public int watch_top_3_replay;
	public int watch_own_replay;
	public int game_finished;
	public int deaths;
	public int cubes_destroyed;

	/// <summary>
	/// Names containing _temp_ are skipped by the loader, so these values stay local to the session
	/// and are never sent.
	/// </summary>
	[NonSerialized] public int _temp_retriesSameLevel;
	[NonSerialized] public int _temp_sameLevelClear;
	[NonSerialized] public bool _temp_hasUsedTimeWarp;

	public AchievementData()
	{
		_allFieldsDico = new Dictionary<string, FieldInfo>();
		GenericSingleton<AchievementManager>.Instance.StartCoroutine(AutoLoadWait());
	}

	private IEnumerator AutoLoadWait()
	{
		yield return new WaitUntil(() => AchievementManager.Uploader.CanUseStats());
		// Every public instance field whose name lacks _temp_ is mapped, but only int and float fields are
		// assigned from the service.
		FieldInfo[] allFields = typeof(AchievementData).GetFields(BindingFlags.Instance | BindingFlags.Public);
		for (int i = 0; i < allFields.Length; i++)
		{
			// If is a value to store
			if(!allFields[i].Name.Contains("_temp_"))
			{
				_allFieldsDico.Add(allFields[i].Name, allFields[i]);

				// Find and set value from the stats database
				if (allFields[i].FieldType == typeof(float))
				{
					// The field takes GetStat's return value.
					allFields[i].SetValue(this, AchievementManager.Uploader.GetStat(allFields[i].Name, out float newValue));
				}
				else if (allFields[i].FieldType == typeof(int))
				{
					allFields[i].SetValue(this, AchievementManager.Uploader.GetStat(allFields[i].Name, out int newValue));
				}
			}
		}
	}

	public static AchievementData Load()
	{
		Instance = new AchievementData();
		return Instance;
	}

	public void Save()
	{
		// Nothing is sent in convention mode, without an instance, or while stats are unavailable.
		if (MainManager.CONVENTION_MODE)
			return;
		if(Instance == null)
		{
			Debug.LogWarning("No achievementData instance to save.");
			return;
		}

		if (!AchievementManager.Uploader.CanUseStats())
		{
			Debug.Log("Can't use Steam stats, cancelling achievement save!");
			return;
		}

		foreach (var field in _allFieldsDico)
		{
			// Each field has its own try block, so one failing cast does not stop the others;
			// every non-float field goes through an int cast.
			try
			{
				if (field.Value.FieldType == typeof(float))
				{
					AchievementManager.Uploader.SetStat(field.Value.Name, (float) field.Value.GetValue(this));
				}
				else
				{
					AchievementManager.Uploader.SetStat(field.Value.Name, (int) field.Value.GetValue(this));
				}
			}
			catch
			{
				Debug.Log("Failed parsing achievement value => " + field.Key + " / " + field.Value.GetValue(this));
			}
		}

		// StoreStats runs once after all SetStat calls, batching the upload.
		QuickStore();
	}

	public void QuickStore()
	{
		AchievementManager.Uploader.StoreStats();
	}

	public int GetInt(string nameOfVariable)
	{
		if (MainManager.CONVENTION_MODE)
			return 0;
		// Throws if the name was never mapped.
		return (int)_allFieldsDico[nameOfVariable].GetValue(this);
	}

	public float GetFloat(string nameOfVariable)
	{
		if (MainManager.CONVENTION_MODE)
			return 0f;
		return (float)_allFieldsDico[nameOfVariable].GetValue(this);
	}

	public void UpdateValue(string nameOfVariable, int value, bool forceUpdate = false)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		if (!_allFieldsDico.ContainsKey(nameOfVariable))
			return;
		// With forceUpdate, the value is read back from the field and sent and stored immediately.
		_allFieldsDico[nameOfVariable].SetValue(this, value);
		if (forceUpdate)
			SendData(nameOfVariable, (int)_allFieldsDico[nameOfVariable].GetValue(this));
	}

	public void UpdateValue(string nameOfVariable, float value, bool forceUpdate = false)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		if (!_allFieldsDico.ContainsKey(nameOfVariable))
			return;
		_allFieldsDico[nameOfVariable].SetValue(this, value);
		if (forceUpdate)
			SendData(nameOfVariable, (float) _allFieldsDico[nameOfVariable].GetValue(this));
	}

	public void AddValue(string nameOfVariable, int value, bool forceUpdate = false)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		if(!_allFieldsDico.ContainsKey(nameOfVariable))
			return;
		// If deaths is 4, AddValue("deaths", 1, true) sets it to 5 and sends 5.
		_allFieldsDico[nameOfVariable].SetValue(this, (int)_allFieldsDico[nameOfVariable].GetValue(this) + value);
		if (forceUpdate)
			SendData(nameOfVariable, (int) _allFieldsDico[nameOfVariable].GetValue(this));
	}

	public void AddValue(string nameOfVariable, float value, bool forceUpdate = false)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		if (!_allFieldsDico.ContainsKey(nameOfVariable))
			return;
		_allFieldsDico[nameOfVariable].SetValue(this, (float)_allFieldsDico[nameOfVariable].GetValue(this) + value);
		if (forceUpdate)
			SendData(nameOfVariable, (float) _allFieldsDico[nameOfVariable].GetValue(this));
	}

	/// <summary>
	/// Each call stores right away, unlike Save, which stores once for all fields.
	/// </summary>
	public void SendData(string variableName, int value)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		AchievementManager.Uploader.SetStat(variableName, value);
		AchievementManager.Uploader.StoreStats();
	}

	public void SendData(string variableName, float value)
	{
		if (MainManager.CONVENTION_MODE)
			return;
		AchievementManager.Uploader.SetStat(variableName, value);
		AchievementManager.Uploader.StoreStats();
	}

	public override string ToString()
	{
		return GetSerialiaztionName();
	}

	public static string GetSerializationPath()
	{
		// Relative path "/CyberHook/AchievementData.ach"; the caller supplies the root.
		return "/CyberHook/" + GetSerialiaztionName();
	}

	public static string GetSerialiaztionName()
	{
		return "AchievementData.ach";
	}
}
