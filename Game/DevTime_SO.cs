/*
 * Captures a developer reference run from a replay: its player name, its full frame history, and
 * the final frame's timestamp as the time to beat.
 */
using UnityEngine;

public class DevTime_SO : ScriptableObject
{
	public string PlayerName;
	public float TimeToBeat;
	public TimeStampLevelData[] RecordHistory = new TimeStampLevelData[0];

	public static DevTime_SO CreateFromReplay(ReplayData replay)
	{
		var data = (DevTime_SO)CreateInstance(typeof(DevTime_SO));

		data.PlayerName = replay.PlayerName;
		// Needs a non-empty history, or indexing throws.
		data.TimeToBeat = replay.RecordHistory[replay.RecordHistory.Length - 1].TimeStamp;
		// Assigns the same array reference, so the replay and this asset share frames.
		data.RecordHistory = replay.RecordHistory;
		
		return data;
	}
}
