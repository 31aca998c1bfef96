/*
 * Collects player path recordings for the current session and turns replays into sparse position
 * tracks. PlayerDataPack keeps one static session pack whose list grows with each
 * SavePlayerPathData call. PlayerPathData samples every tenth recorded frame and always ends with
 * the final frame. OnPDPUploaded handles a GameSparks upload-complete message by logging an event
 * with the upload ID, then unsubscribes itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using UnityEngine;

[System.Serializable]
public class PlayerDataPack
{
	public static PlayerDataPack _SessionInstance;
	public List<PlayerPathData> StoredPlayerPathDataList = new List<PlayerPathData>();

	public static void SavePlayerPathDataFromReplay(ReplayData replay, bool isWin)
	{
		SavePlayerPathData(new PlayerPathData(replay, isWin));
	}

	public static void SavePlayerPathData(PlayerPathData newData)
	{
		// The session pack is created lazily on the first save.
		if (_SessionInstance == null)
		{
			_SessionInstance = new PlayerDataPack();
			Debug.Log("session instance was null");
		}

		if (_SessionInstance.StoredPlayerPathDataList == null)
		{
			_SessionInstance.StoredPlayerPathDataList = new List<PlayerPathData>();
		}

		_SessionInstance.StoredPlayerPathDataList.Add(newData);
	}

	public static void ClearLocalPDP()
	{
		// Requires an existing session pack, which a prior SavePlayerPathData creates; otherwise
		// it throws.
		_SessionInstance.StoredPlayerPathDataList.Clear();
		SaveSessionPDP();
	}

	public static void SaveSessionPDP()
	{
	}

	public static void SendPDPToServer()
	{
	}

	private static void OnPDPUploaded(UploadCompleteMessage message)
	{
		// Uploads whose file name lacks the marker are ignored and left subscribed.
		if (!message.UploadData.FileName.Contains("PDP player"))
		{
			Debug.LogError("File uploaded doesn't contain PDP player, must be a mix up with the REPLAY upload.");
			return;
		}

		((LogEventRequest)new LogEventRequest().SetEventKey("update_player_PDP").SetEventAttribute("upload_id", message.UploadId)).Send(response =>
		{
			if (response.HasErrors)
				Debug.LogError(response.Errors.JSON);
			else
				Debug.Log("Updated online PDP, message => "+ response.JSONString);

			// Unsubscribes after the response, whether or not it had errors, so one subscription
			// handles one upload.
			UploadCompleteMessage.Listener -= OnPDPUploaded;
		});
	}
}

[System.Serializable]
public class PDPList
{
	public List<PlayerDataPack> StoredList = new List<PlayerDataPack>();
}

[System.Serializable]
public class PlayerPathData
{
	/// <summary>
	/// Lets data serialized without this field still deserialize.
	/// </summary>
	[System.Runtime.Serialization.OptionalField]
	public string UniqueLevelID;
	[Obsolete("Please use UniqueLevelID")]
	public int WorldIndex;
	[Obsolete("Please use UniqueLevelID")]
	public int LevelIndex;
	public bool IsWin;
	public ArrayVector[] Positions;
	/// <summary>
	/// Shared by all instances; it sets the sampling stride.
	/// </summary>
	public static int frameRecordInterval = 10;

	public PlayerPathData(string levelID, float[][] positions, bool isWin)
	{
		Init(levelID, ArrayVector.FromFloatArray(positions), isWin);
	}

	public PlayerPathData(ReplayData replay, bool isWin)
	{
		var tempPosition = new List<ArrayVector>();
		int frameCounter = 0;
		for (int i = 0; i < replay.RecordHistory.Length; i++)
		{
			// With stride 10, frames 0, 10, 20 are kept; if frame 10 is a zero vector, the counter
			// becomes 1 and frames 11, 21, 31 follow.
			if(i % frameRecordInterval == frameCounter)
			{
				tempPosition.Add(new ArrayVector(replay.RecordHistory[i].PlayerPos));
			}
			// Compares through the implicit conversion to Vector3; a zero position is dropped and
			// the sampling phase shifts by one.
			if (tempPosition.Last() == default(Vector3))
			{
				frameCounter = (frameCounter + 1) % frameRecordInterval;
				tempPosition.Remove(tempPosition.Last());
				Debug.Log("default vector found, skipping frame");
			}
		}
		// The final frame is always appended, even when it was already sampled.
		tempPosition.Add(new ArrayVector(replay.RecordHistory[replay.RecordHistory.Length - 1].PlayerPos));
		Init(replay.SingleLevelUniqueID, tempPosition.ToArray(), isWin);
	}

	public PlayerPathData(TimeStampLevelData[] capturedFrames, string levelID, bool isWin)
	{
		var tempPosition = new List<ArrayVector>();
		int frameCounter = 0;
		for (int i = 0; i < capturedFrames.Length; i++)
		{
			if(i % frameRecordInterval == frameCounter)
			{
				tempPosition.Add(new ArrayVector(capturedFrames[i].PlayerPos));
			}
			// Same sampling and zero-skip as the replay constructor.
			if (tempPosition.Last() == default(Vector3))
			{
				frameCounter = (frameCounter + 1) % frameRecordInterval;
				tempPosition.Remove(tempPosition.Last());
				Debug.Log("default vector found, skipping frame");
			}
		}
		tempPosition.Add(new ArrayVector(capturedFrames[capturedFrames.Length - 1].PlayerPos));
		Init(levelID, tempPosition.ToArray(), isWin);
	}

	private void Init(string levelID, ArrayVector[] positions, bool isWin)
	{
		UniqueLevelID = levelID;
		IsWin = isWin;
		Positions = positions;
	}
}
