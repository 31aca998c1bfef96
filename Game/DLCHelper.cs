/*
 * Holds the available downloadable content entries as an asset and finds one by tag. The static
 * Instance resolves lazily from GameManager's reference, or from whichever asset last ran
 * OnValidate.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "New DLC Helper", menuName = "CyberHook/DLC Helper")]
public class DLCHelper : ScriptableObject
{
	public static DLCHelper _instance;

	public static DLCHelper Instance
	{
		get
		{
			if (_instance == null && GenericSingleton<GameManager>.IsInstantiated)
				_instance = GenericSingleton<GameManager>.Instance.DLCHelperRef;
			return _instance;
		}
	}

	public List<DLCData> DLCListAvailable;

	public DLCData FindDLC(string DLCTag)
	{
		// Returns null when no entry has the tag, and the first match when several do.
		return DLCListAvailable.Find((a) => a.Tag == DLCTag);
	}

	private void OnValidate()
	{
		// Runs in the editor when the asset changes.
		_instance = this;
	}
}

[System.Serializable]
public class DLCData
{
	public string Tag;
	public string BundleName = "dlc_01";
	public int AppID = 0;
}
