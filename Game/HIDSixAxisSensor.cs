/*
 * Keeps controller-style flags, a timed vibration record and per-asset sample queries behind
 * static play and stop calls. The static calls keep no state, and every PlayVibration overload
 * returns null, so callers must handle a null instance. A VibrationInstance fixes its clock when
 * it is built, and GetTimeProgression reads that same clock later.
 */
using Rewired;
using Rewired.Utils;
using UnityEngine;

public class HidSixAxisSensor : MonoBehaviour
{
	/// <summary>
	/// Each style other than None is a distinct power of two, so styles can be OR-combined and
	/// tested with bit masks.
	/// </summary>
	public enum OverrideNpadStyle
	{
		None = 0,
		FullKey = 1,
		Handheld = 2,
		JoyConDual = 4,
		JoyConLeft = 8,
		JoyConRight = 0x10,
		Invalid = 0x20
	}

	private class VibrationCustomStructure
	{
		public class VibrationValue
		{
		}

		public virtual int GetSampleRate()
		{
			return 0;
		}

		public virtual int GetSampleLength()
		{
			return 0;
		}

		public virtual void GetVibrationValue(ref VibrationValue tempVibrationValue, float time)
		{
		}
	}

	private class VibrationCustomStructure_SO : VibrationCustomStructure
	{
		public VibrationCustom_SO TargetSO;

		public override int GetSampleRate()
		{
			return 1;
		}

		public override int GetSampleLength()
		{
			// With a sample rate of one, the length is whole seconds: the later last key time of
			// the two curves, floored. For example, last keys at 2.7 and 1.4 give 2.
			return Mathf.FloorToInt(Mathf.Max(TargetSO.AmplitudeCurve.curveMin.keys.Last().time, TargetSO.FrequencyCurve.curveMin.keys.Last().time));
		}

		public override void GetVibrationValue(ref VibrationValue tempVibrationValue, float time)
		{
		}
	}

	public class VibrationInstance
	{
		public bool IsTimeScaled;

		public bool Loop;

		public string VibrationName;

		public float TimeStampStart;

		public OverrideNpadStyle ControllerStyle;

		public VibrationInstance(string vibrationName, OverrideNpadStyle controllerStyle, bool loop, bool isTimeScaled)
		{
			VibrationName = vibrationName;
			Loop = loop;
			IsTimeScaled = isTimeScaled;
			ControllerStyle = controllerStyle;
			// Unscaled time keeps progressing while timeScale is zero, so a vibration that is not
			// time-scaled still advances during a pause.
			TimeStampStart = ((!IsTimeScaled) ? Time.unscaledTime : Time.time);
		}

		public float GetTimeProgression()
		{
			// Reads the same clock chosen at construction. For example, a start at 10 read at 12.5
			// gives 2.5 seconds.
			return ((!IsTimeScaled) ? Time.unscaledTime : Time.time) - TimeStampStart;
		}
	}

	public TextAsset[] VibrationBinaryArray;

	public VibrationCustom_SO[] VibrationSOArray;

	public static void ClearGamepadVibration(Controller.Extension gamepad)
	{
	}

	public static VibrationInstance PlayVibration(string vibrationName)
	{
		return null;
	}

	public static VibrationInstance PlayVibration(string vibrationName, OverrideNpadStyle controllerIndex)
	{
		return null;
	}

	public static VibrationInstance PlayVibration(string vibrationName, OverrideNpadStyle controllerIndex, bool loop)
	{
		return null;
	}

	public static VibrationInstance PlayVibration(string vibrationName, OverrideNpadStyle controllerIndex, bool loop, bool isTimeScaled)
	{
		return null;
	}

	public static void StopVibration(string vibrationName)
	{
	}

	public static void StopVibration(VibrationInstance vibrationInstance)
	{
	}

	public static void StopAllVibrations()
	{
	}
}
