using FMODUnity;
using UnityEngine;

/// <summary>
/// In which we put all our options mirroring GameData variables
/// Sadly all option display mandatory must be put in a related class, Please do NOT make it in gameData since
/// it won't display
/// </summary>
public class OptionEnums
{
	public enum AvailableLanguages
	{
		en,
		fr,
		es,
		de,
		ru,
		zh,
		pt,
		jp,
	}

	public enum VsyncEnum
	{
		NoSync = 0,
		EveryFrame = 1,
		EverySecondFrame = 2,
	}

	public enum ResolutionsEnum
	{
		Resolution_800x600,
		Resolution_1280x720,
		Resolution_1600x900,
		Resolution_1920x1080,
		Resolution_2560x1440,
		Resolution_3840x2160,
	}

    public enum GroundReflexionQuality
    {
	    GroundRefexion_256,
	    GroundRefexion_512,
	    GroundRefexion_1024
    }

    public enum MaxFpsEnum
    {
	    FPS_30 = 0,
	    FPS_60,
	    FPS_144,
	    Uncapped
    }
}
