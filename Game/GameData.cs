/*
 * Holds the player's saved settings and progress as one serializable object, with attributes that
 * describe each option for menus, and brings older saves up to the current GameVersion.
 * UpdateGameData hands the instance to GameDataUpdater, which compares RecordedGameVersion with
 * GameVersion as integers. It finds the UpdateTo_ methods by reflection and runs, in version
 * order, those newer than the recorded version, then stamps the new version and saves. Option
 * callbacks push volume and language changes to FMOD and the language manager, and
 * GetFieldFromName reads fields by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FMODUnity;
using UnityEngine;

[System.Serializable]
public class GameData
{
	#region Versions

	/// <summary>
	/// This is the version NUMBER of the game. Never update this unless you want to publish to stores NEW VERSION
	/// </summary>
	public const string GameVersion = "1.1.0";

	public const string MarathonFullLeaderboardVersion = "1.0";
	public const string MarathonLeaderboardVersion = "1.0"; // aka. V1
	public const string LeaderboardVersion = "1.0";
	/// <summary>
	/// A fresh instance starts at 0.0.0, so every UpdateTo_ method runs on it before GameVersion is
	/// stamped, which is why a new save ends up with values such as shadows on and gyro sensitivity
	/// 2.
	/// </summary>
	public string RecordedGameVersion = "0.0.0"; // Updated at the end of GameDataUpdater.UpdateGameData()
	#endregion

	public static readonly long FileSize = 16384L;

	#region Flags
	[Flags]
	public enum GlitchList
	{
		None    = 0,
		Zero1	= 1 << 0,
		Zero2	= 1 << 1,
		Zero3	= 1 << 2,
		Zero4	= 1 << 3,
		Zero5	= 1 << 4,
		Zero6	= 1 << 5,
	}
	#endregion

	/// <summary>
	/// This GUID is used as unique identifier when connecting to the GameSparks backend
	/// It should never change for a user, as it is used in order to know if a player created a score
	/// </summary>
	public string UniquePlayerID = Guid.NewGuid().ToString();
	public string OnlinePDPid = ""; // This might not exist, so we can store it here in order to create the user if it doesn't exist yet

	#region Game_General
	[Obsolete("Old and stupid, I got to keep it here to avoid breaking serialization :P")]
	public GlitchList UnlockedGlitchKeys;

	/// <summary>
	/// We need to store the DisplayName as pure string memory in order to avoid issues when displayed name is from steam (like UFO for example)
	/// </summary>
	[OptionString(50, "([^a-z0-9A-Z</#> _.=-])+"), OptionDynamic("Gameplay/option_player_name", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public string DisplayedPlayerName = null; // null so that we overwrite it when switching between desktop and console (not needed FOR NOW, but wtv, I want it to be here)
	[NonSerialized] // We don't care about serializing this value
	public bool DisplayNameIsDirty = false;
	/// <summary>
	/// Writing through this property sets DisplayNameIsDirty; assigning DisplayedPlayerName
	/// directly, as UpdateTo_0_2_9 does, leaves the flag unchanged.
	/// </summary>
	public string DisplayedName
	{
		get
		{
			return DisplayedPlayerName;
		}
		set
		{
			DisplayedPlayerName = value;
			DisplayNameIsDirty = true;
		}
	}

	/// <summary>
	/// The enum member's name itself becomes the language key through GetLanguageKey.
	/// </summary>
	[OptionEnum(typeof(OptionEnums.AvailableLanguages)), OptionDynamic("Gameplay/option_language", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	[OptionCallback(nameof(OnLanguageUpdated))]
	[System.Runtime.Serialization.OptionalField]
	public OptionEnums.AvailableLanguages LanguageEnum;

	[Space]
	[OptionDynamic("Gameplay/option_look_inversion", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	public bool LookYInversion = false;

    [Space]
    [OptionDynamic("Speedrun/option_hide_hands", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [System.Runtime.Serialization.OptionalField]
	public bool HideHands = false;

    [OptionDynamic("Speedrun/option_autoskip_levelintro", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [System.Runtime.Serialization.OptionalField]
	public bool AutoSkipIntro = false;

    [OptionDynamic("Speedrun/option_autorelease_hook", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [System.Runtime.Serialization.OptionalField]
	public bool AutoReleaseHook = false;

	#region Discord

	[System.Runtime.Serialization.OptionalField]
	public bool IsDiscordLinked = false;

	#endregion
	#endregion

	#region Graphics
	[OptionEnum(typeof(OptionEnums.VsyncEnum)), OptionDynamic("Graphics/option_vertical_sync", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public int Vsync = 0;

	#region Resolution
	/// <summary>
	/// All the available resolutions that we want the player to be able to select
	/// </summary>
	[NonSerialized] public static int[] AvailableResolutions = new[]{
		800, //800x600
		1280, 1600, 1920, 2560, 3840 //Even resolutions (width)
	};
	[OptionEnum(typeof(OptionEnums.ResolutionsEnum)), OptionDynamic("Graphics/option_resolution", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public int Resolution = 3;

	public static void ProcessAvailableResolutions()
     {
	}

	public static void SetResolution(int resolutionIndex)
	{
		Debug.Log("Should add a dynamic when to display available resolutions");
	}
	[OptionDynamic("Graphics/option_fullscreen", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public bool FullScreen = true;

	[OptionDynamic("Graphics/option_anti_aliasing", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public bool AntiAliasing = true;

	[OptionDynamic("Graphics/option_shadows_active", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	[System.Runtime.Serialization.OptionalField]
    public bool ShadowsActive = false;

    [OptionDynamic("Graphics/option_motion_blur", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	public bool MotionBlur = true;

    [OptionDynamic("Graphics/option_ground_reflexions", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
    public bool GroundReflexions = true;

    [OptionEnum(typeof(OptionEnums.GroundReflexionQuality)), OptionDynamic("Graphics/option_ground_reflexion_quality", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
	public int GroundReflexionQuality = 2;
	public readonly static int[] AvailableGroundReflexionQuality = new int[]
	{
		256, 512, 1024, 2048
	};
	/// <summary>
	/// GroundReflexionQuality is an index into AvailableGroundReflexionQuality: the default 2 gives
	/// 1024, and values outside 0–3 throw.
	/// </summary>
	public int GetReflexionValue()
	{
		return AvailableGroundReflexionQuality[GroundReflexionQuality];
	}

    [OptionEnum(typeof(OptionEnums.MaxFpsEnum)), OptionDynamic("Graphics/option_max_fps", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
    public int MaxFps = 1;
	public readonly static int[] AvailableFPS = new int[]
	{
		30, 60, 144, 1000
	};
	#endregion
	#endregion

	#region Gameplay

    [System.Runtime.Serialization.OptionalField]
    public int TutorialPhaseDone = 0;
    public int DeathsBeforeHelp = 3;
	public bool AllowHookRotation = true;


    /// <summary>
    /// The index of the last story we've read (should corresponds to level.ID fo now)
    /// This value is used to know what story to show on the next level open, if NeedsToDisplayStory returns true
    /// </summary>
    [System.Obsolete("Please use StoryManager instead")]
	[System.Runtime.Serialization.OptionalField]
    public int StoryIndexShown = -1;

	[System.Obsolete("Please use StoryManager instead")]
    [System.Runtime.Serialization.OptionalField]
    public int StoryIndexRequested = -1;
	public StoryProgressObj StoryProgression = new StoryProgressObj();

    /// <summary>
    /// The index of the last LevelSelect unlock we've read (should corresponds to pack.GetFirstIndex() for now)
    /// This value is used to know what LevelList to show on the next pack open, if NeedsToDisplayLevelSelectUnlock returns true
    /// </summary>
    [System.Runtime.Serialization.OptionalField]
    public int LevelSelectIndexShown = 0;
    [System.Runtime.Serialization.OptionalField]
    public int LevelSelectIndexRequested = 0;

    [NonSerialized]
	public AchievementData AchievementDataLoaded; // Not serialized.

	/// <summary>
	/// The list of entries unlocked by the player
	/// </summary>
	[System.Runtime.Serialization.OptionalField]
	public List<string> UnlockedCollectiblesID = new List<string>();
	#endregion
	#region Input



	#region Camera
	[Range(1, 10), OptionDynamic("Gameplay/option_sensitivity_x", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	public float XSensitivity = 5.0F;

	[Range(1, 10), OptionDynamic("Gameplay/option_sensitivity_y", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	public float YSensitivity = 5.0F;

	[Space]
	[OptionDynamic("Gameplay/option_gyroscope_active", OptionDynamicAttribute.ConsoleDependencyEnum.Switch)]
	public bool GyroIsActive = true;

	[Range(0, 5), OptionDynamic("Gameplay/option_gyroscope_sensitivity_y", OptionDynamicAttribute.ConsoleDependencyEnum.Switch)]
	[System.Runtime.Serialization.OptionalField]
	public float GyroSensitivityX = 1.5f;
	[Range(0, 5), OptionDynamic("Gameplay/option_gyroscope_sensitivity_x", OptionDynamicAttribute.ConsoleDependencyEnum.Switch)]
	[System.Runtime.Serialization.OptionalField]
	public float GyroSensitivityY = 1.5f;

    public bool GyroLookYInversion = false;

    [Space]
    [Range(0, 2), OptionDynamic("Gameplay/option_crosshair_size", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	public float CrosshairSize = 0.75f;

	[Space]
	[OptionDynamic("Gameplay/option_internet_test", OptionDynamicAttribute.ConsoleDependencyEnum.Switch)]
	[System.Runtime.Serialization.OptionalField]
	public InternetConnectionTest InternetConnectionTest = new InternetConnectionTest();

	[Range(60, 120), OptionDynamic("Speedrun/option_fov", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	[System.Runtime.Serialization.OptionalField]
	public float CameraFOV = 80F;

    [Range(90, 150), OptionDynamic("Speedrun/option_camera_max_angle", OptionDynamicAttribute.ConsoleDependencyEnum.Desktop)]
    [System.Runtime.Serialization.OptionalField]
    public float CameraMaxAngle = 120F;

    [Range(0, 2), OptionDynamic("Speedrun/option_screen_shake", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [System.Runtime.Serialization.OptionalField]
	public float ScreenShakeMultiplier = 1.0f;

	[OptionDynamic("Speedrun/option_screen_flash_brightness", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
	[Range(0, 1)]
    [System.Runtime.Serialization.OptionalField]
    public float FlashBrightness = 1.0f;


    [OptionDynamic("Speedrun/option_aim_assist", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [System.Runtime.Serialization.OptionalField]
    public bool AimAssist = true;

    #endregion
    #endregion

    #region Audio
    [Range(0, 100), OptionDynamic("Audio/option_volume_master", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [OptionCallback(nameof(OnMasterVolumeChange))]
    public float MasterVolume = 100f;
    [Range(0, 100), OptionDynamic("Audio/option_volume_music", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [OptionCallback(nameof(OnMusicVolumeChange))]
    public float MusicVolume = 75f;

    [Range(0, 100), OptionDynamic("Audio/option_volume_sfx", OptionDynamicAttribute.ConsoleDependencyEnum.Any)]
    [OptionCallback(nameof(OnSFXVolumeChange))]
    public float SFXVolume = 75f;

	[Obsolete("Please use GetLanguageKey() + LanguageEnum" +
		"\n\tkept here for serialization compatibility only", true)]
	public string LanguageKey = "en";
	/// <summary>
	/// Each volume callback unboxes its argument as float, so it must be passed a boxed float; the
	/// 0–100 slider maps to 0–1 on the named FMOD VCA, e.g. 75 becomes 0.75.
	/// </summary>
	public void OnMasterVolumeChange(object volumeValue) => RuntimeManager.GetVCA("vca:/Master").setVolume(((float)volumeValue) / 100f);
	public void OnMusicVolumeChange(object volumeValue) => RuntimeManager.GetVCA("vca:/Music").setVolume(((float)volumeValue) / 100f);
	public void OnSFXVolumeChange(object volumeValue) => RuntimeManager.GetVCA("vca:/SFX").setVolume(((float)volumeValue) / 100f);

    /// <summary>
    /// Returns the enum member's name, so renaming a member of AvailableLanguages changes the key
    /// handed to LanguageManager.
    /// </summary>
    public string GetLanguageKey()
	{
		return LanguageEnum.ToString();
	}

	/// <summary>
	/// Ignores its argument and reads LanguageEnum instead, so the field must already hold the new
	/// value when this callback runs.
	/// </summary>
	public void OnLanguageUpdated(object value)
	{
		// Returns quietly when no LanguageManager exists yet.
		if (GenericSingleton<LanguageManager>.IsInstantiated == false)
		{
			return;
		}
		GenericSingleton<LanguageManager>.Instance.LanguageKey = GetLanguageKey();
    }
    #endregion
	[Obsolete("Please use StoryManager instead")]
	public bool NeedsToDisplayStory {
		get { return StoryIndexShown < StoryIndexRequested; }
	}

    /// <summary>
    /// True while the requested index is ahead of the shown one, e.g. shown 0 and requested 5;
    /// equal values mean nothing is pending.
    /// </summary>
    public bool NeedsToDisplayLevelSelectUnlock {
        get { return LevelSelectIndexShown < LevelSelectIndexRequested; }
    }

    #region StaticGetsetClone

    /// <summary>
    /// Will clone the GameData (a shallow copy)
    /// Careful if you put references inside !
    /// </summary>
    /// <returns></returns>
    public GameData Clone()
	{
		// Reference fields such as UnlockedCollectiblesID, StoryProgression and
		// InternetConnectionTest are shared with the original, so changing their contents through
		// the clone changes both.
		return (GameData)(MemberwiseClone());
	}
	#endregion

	#region IDataFontGettable

	public T GetFieldFromName<T>(string fieldName)
	{
		// Type.GetField without binding flags finds only public fields, so a private field ends in
		// the error branch; a field whose type is not T makes the cast throw InvalidCastException.
		if (typeof(GameData).GetField(fieldName) != null)
		{
			return (T)typeof(GameData).GetField(fieldName).GetValue(this);
		}
		else
		{
			Debug.LogError($"No field found for name => {fieldName} / Make sure the field IS PUBLIC and has its exact name in the OptionReferences enum");
			return default;
		}
	}

	#endregion

	/// <summary>
	/// Resolution processing runs before the version update; the updater saves to disk only when
	/// the recorded version differs from GameVersion.
	/// </summary>
	public void UpdateGameData()
	{
		GameData.ProcessAvailableResolutions();
		GameDataUpdater.UpdateGameData(this);
	}

	public void Save()
	{
		SaveLoadManager.SaveGameDataToDisk(this);
	}

	/// <summary>
	/// Both callbacks skip a null StoryProgression and otherwise forward to its custom
	/// serialization hooks.
	/// </summary>
	public void PreSaveCallback()
	{
		StoryProgression?.OnBeforeSerializeCustom();
	}

	public void PostLoadCallback()
	{
		StoryProgression?.OnAfterDeserializeCustom();
	}

	public int GetVersionInt()
	{
		return GetVersionInt(RecordedGameVersion);
	}

	/// <summary>
	/// Packs major.minor.patch into one integer, e.g. "1.0.3" gives 1000003 and "0.2.10" gives
	/// 2010; minor and patch must stay below 1000 to keep the ordering, and a string without three
	/// numeric parts throws.
	/// </summary>
	public int GetVersionInt(string version)
	{
		string[] parts = version.Split('.');
		return int.Parse(parts[0]) * 1000000 + int.Parse(parts[1]) * 1000 + int.Parse(parts[2]);
	}
}

/// <summary>
/// Update the GameData's version
/// </summary>
public static class GameDataUpdater
{
	/// <summary>
	/// Migrates data from RecordedGameVersion to GameVersion one step at a time; returns early
	/// without saving when both already match.
	/// </summary>
	public static void UpdateGameData(GameData data)
	{
		if (data.GetVersionInt(data.RecordedGameVersion) == data.GetVersionInt(GameData.GameVersion))
		{
			Debug.Log("GameData is up to date => " + data.RecordedGameVersion);
			return;
		}

		var list = new List<MethodInfo>();
		// Only static non-public methods are collected, and the prefix filter keeps just the
		// UpdateTo_ ones, so a new migration must be a non-public static method named
		// UpdateTo_X_Y_Z that takes one GameData.
		list.AddRange(typeof(GameDataUpdater).GetMethods(BindingFlags.Static | BindingFlags.NonPublic));
		// Sorting uses the number parsed from each name, so UpdateTo_0_2_10 (2010) comes after
		// UpdateTo_0_2_9 (2009) even though it sorts earlier as text.
		List<MethodInfo> sorted = list.Where((m) => m.Name.StartsWith("UpdateTo_")).OrderBy((m) => data.GetVersionInt(m.Name.Substring("UpdateTo_".Length).Replace('_', '.'))).ToList();
		string versionName = data.RecordedGameVersion.Replace('.', '_');
		
		Debug.Log("Start version => " + versionName);

		// Finds the last migration at or below the recorded version; for a recorded 1.0.3 that is
		// UpdateTo_1_0_3, so the loop then runs 1_0_4, 1_0_5, 1_0_6 and 1_1_0.
		var index = sorted.FindLastIndex((a) => { return data.GetVersionInt(a.Name.Substring("UpdateTo_".Length).Replace('_', '.')) <= data.GetVersionInt(data.RecordedGameVersion); });
		// Index 0 means the recorded version lies below the second migration, so the empty
		// UpdateTo_0_0_0 is run directly before the loop continues from index 1.
		if (index == 0)
		{
			UpdateTo_0_0_0(data);
		}

		for (int i = index + 1; i < sorted.Count; i++)
		{
			if (sorted[i].Name.Contains("UpdateTo_"))
			{
				sorted[i].Invoke(null, new object[] { data });
			}
		}

		// The version is stamped and saved only after every migration has run, so a migration that
		// throws leaves the old version recorded.
		data.RecordedGameVersion = GameData.GameVersion;
		data.Save();
		Debug.Log("Set game version to => " + data.RecordedGameVersion);
	}

	/// <summary>
	/// Copies each level's LevelUniqueID into its serialized data; logs an error and returns when
	/// no GameManager exists.
	/// </summary>
	private static void EnforceLevelID()
	{
		if (GenericSingleton<GameManager>.IsInstantiated == false)
		{
			Debug.LogError("GameManager is not Instantiated, can't enforce LevelIDs");
			return;
		}
		var levels = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelListWithChildren;
		for (int i = 0; i < levels.Count; i++)
		{
			levels[i].SerializedData.LevelUniqueID = levels[i].LevelUniqueID;
		}
	}

	/// <summary>
	/// Resets and saves the serialized data of every level, children included, and assumes a
	/// GameManager instance already exists.
	/// </summary>
	private static void ForceClearAllUploadID()
	{
		var levels = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelListWithChildren;
		for (int i = 0; i < levels.Count; i++)
		{
			levels[i].SerializedData.ResetData();
			SaveLoadManager.SaveLevelData(levels[i].SerializedData);
		}
	}

	#region Update_Methods
	static void UpdateTo_0_0_0(GameData data)
	{
	}

	/// <summary>
	/// Goes through DisplayedName, so the dirty flag is set along with the OS user name.
	/// </summary>
	static void UpdateTo_0_2_1(GameData data)
	{
		data.DisplayedName = System.Environment.UserName;
	}

	static void UpdateTo_0_2_3(GameData data)
	{
		data.CrosshairSize = 0.75f;
	}

	static void UpdateTo_0_2_4(GameData data)
	{
		data.DeathsBeforeHelp = 3;
		data.AllowHookRotation = true;
		data.GroundReflexions = true;
		data.GroundReflexionQuality = 2;
	}

	static void UpdateTo_0_2_5(GameData data)
	{
		//Nothing, was only a updater for DebugCrates => DebugModeToggle
	}

	static void UpdateTo_0_2_7(GameData data)
	{
		data.TutorialPhaseDone = 0;
	}

	/// <summary>
	/// The sensitivities are set to 2, not to the declared default of 1.5.
	/// </summary>
	static void UpdateTo_0_2_8(GameData data)
	{
		data.GyroIsActive = true;
		data.GyroLookYInversion = false;
		data.GyroSensitivityX = 2f;
		data.GyroSensitivityY = 2f;
	}

	static void UpdateTo_0_2_9(GameData data)
	{
		try
		{
			// If reading the OS user name throws, the name becomes "Player " plus the first 8
			// characters of a new GUID.
			data.DisplayedPlayerName = System.Environment.UserName;
		}
		catch (Exception e)
		{
			Debug.Log("Couldn't dynamically get playerName, defaulting to guid");
			Debug.Log("Error was => " + e.Message);
			data.DisplayedPlayerName = "Player " + Guid.NewGuid().ToString().Substring(0, 8);
		}
		Debug.Log("Steam isn't used");
	}


	static void UpdateTo_0_2_10(GameData data)
	{
		// Only FOV values under 70 are reset: 65 becomes 80, while 75 is kept.
		if (data.CameraFOV < 70)
		{
			data.CameraFOV = 80;
		}
	}

	static void UpdateTo_0_2_11(GameData data)
	{
		data.ScreenShakeMultiplier = 1.0f;
		data.HideHands = false;
	}

	static void UpdateTo_0_2_12(GameData data)
	{
		data.IsDiscordLinked = false;
	}

	static void UpdateTo_0_2_13(GameData data)
	{
		data.FlashBrightness = 1;
	}

	static void UpdateTo_0_2_15(GameData data)
	{
		// Turns shadows on for migrated saves even though a new GameData declares them off; a
		// fresh save also passes through here, so it ends with shadows on.
		data.ShadowsActive = true;
	}

	static void UpdateTo_0_3_1(GameData data)
	{
		data.AutoReleaseHook = false;
	}

	static void UpdateTo_0_3_2(GameData data)
	{
		data.LevelSelectIndexRequested = 0;
		data.LevelSelectIndexShown = 0;
	}

	static void UpdateTo_1_0_0(GameData data)
	{
        data.LevelSelectIndexRequested = 0;
        data.LevelSelectIndexShown = 0;

    }

	static void UpdateTo_1_0_1(GameData data)
	{

	}

	static void UpdateTo_1_0_2(GameData data)
	{
		// Replaces the list, dropping any IDs already collected in an older save.
		data.UnlockedCollectiblesID = new List<string>();
	}

	static void UpdateTo_1_0_3(GameData data)
	{
		data.CameraMaxAngle = 120f;
	}

	static void UpdateTo_1_0_4(GameData data)
	{
	}

	static void UpdateTo_1_0_5(GameData data)
	{
		// The new object is created first, and InitFromData then fills it from this GameData.
		data.StoryProgression = new StoryProgressObj();
        data.StoryProgression.InitFromData(data);
    }

	static void UpdateTo_1_0_6(GameData data)
	{
        data.AimAssist = true;
    }

	static void UpdateTo_1_1_0(GameData data)
	{

	}
    #endregion
}
