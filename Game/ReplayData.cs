/*
 * Records a player's run as a time-ordered list of snapshots and plays it back, together with the
 * name, country, date, seed and level IDs saved with it. To record, call BeginRecord, then
 * RecordPlayer every frame (and ResetAt on rewind), then EndRecording, which copies the working
 * list into the serialized RecordHistory. To play back, call StartReplay first, then ApplyToPlayer
 * every frame. Each ApplyToPlayer call finds the two snapshots around the current time and moves
 * the player between them. It also fires the actions of every snapshot passed since the previous
 * call, tracked in _lastDataIndexDisplayed. LaunchReplay marks GameManager as replaying this data
 * and loads the first level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ReplayData
{
	public const string MarathonReplayFileName = "MarathonReplay {0}.shr";

	public string PlayerName = "-";

	public string Leaderboard_Version = "1.0";

	public DateTime DateBestTime = DateTime.Now;

	/// <summary>
	/// Set to the first 8 characters of a new GUID by InitReplayData; GetFileName builds the file
	/// name only from it, so two replays of one level get different names.
	/// </summary>
	public string _nameSalt;

	[HideInInspector]
	public TimeStampLevelData[] RecordHistory = new TimeStampLevelData[0];

	[OptionalField]
	public string LevelUniqueID;

	[OptionalField]
	public string[] LevelIDList;

	public int WorldIndex;

	[Obsolete("Please use GlobalGamepack indexes")]
	[HideInInspector]
	public int LevelIndex;

	public string Country;

	[OptionalField]
	public string MarathonSeed;

	[NonSerialized]
	private List<TimeStampLevelData> LastRecordedHistory;

	[NonSerialized]
	public Action OnReplayFinishPlaying;

	[NonSerialized]
	private int _lastDataIndexDisplayed;

	[NonSerialized]
	private List<Action> _actionToForce;

	[NonSerialized]
	private SO_Level _cachedFirstLevel;

	/// <summary>
	/// Returns the first entry of LevelIDList, or LevelUniqueID when that list is null.
	/// </summary>
	public string SingleLevelUniqueID
	{
		get
		{
			if (LevelIDList == null)
			{
				return LevelUniqueID;
			}
			return LevelIDList[0];
		}
	}

	/// <summary>
	/// Returns -1 when nothing is recorded; otherwise the last snapshot's time, which is the
	/// largest because times only increase.
	/// </summary>
	public float FinalTime
	{
		get
		{
			if (RecordHistory.Length == 0)
			{
				return -1f;
			}
			return RecordHistory.Last().TimeStamp;
		}
	}

	public ReplayData(string levelUniqueID)
	{
		InitReplayData(new string[1] { levelUniqueID });
	}

	public ReplayData(string[] levelIDList)
	{
		InitReplayData(levelIDList);
	}

	/// <summary>
	/// Both constructors end here; a single ID becomes a one-element list. Each call draws a new
	/// salt.
	/// </summary>
	private void InitReplayData(string[] levelIDList)
	{
		LevelIDList = levelIDList;
		Country = BrainCloudManager.PlayerCountry;
		_nameSalt = Guid.NewGuid().ToString().Substring(0, 8);
	}

	/// <summary>
	/// The new instance gets a fresh salt and country from its constructor. History, name, date and
	/// level list are copied into new arrays, but the snapshot objects in them are shared.
	/// WorldIndex, MarathonSeed and LevelUniqueID are not copied.
	/// </summary>
	public ReplayData CloneReplayData()
	{
		ReplayData replayData = new ReplayData(SingleLevelUniqueID);
		replayData.RecordHistory = new TimeStampLevelData[RecordHistory.Length];
		Array.Copy(RecordHistory, replayData.RecordHistory, RecordHistory.Length);
		// A blank name is replaced on this instance too, not only on the copy.
		if (string.IsNullOrWhiteSpace(PlayerName))
		{
			PlayerName = "New Player " + Guid.NewGuid();
		}
		replayData.PlayerName = string.Copy(PlayerName);
		replayData.DateBestTime = new DateTime(DateBestTime.Ticks);
		replayData.LevelIDList = new string[LevelIDList.Length];
		Array.Copy(LevelIDList, replayData.LevelIDList, LevelIDList.Length);
		return replayData;
	}

	/// <summary>
	/// Takes the source's best replay. Its in-memory LastRecordedHistory wins when it exists;
	/// otherwise a clone of its saved RecordHistory is used. Without a best replay the history
	/// stays empty.
	/// </summary>
	public static ReplayData CreateFromLevelData(LevelData source)
	{
		ReplayData replayData = new ReplayData(source.LevelUniqueID);
		if (source.BestReplay != null)
		{
			replayData.RecordHistory = ((source.BestReplay.LastRecordedHistory != null) ? source.BestReplay.LastRecordedHistory.ToArray() : ((TimeStampLevelData[])source.BestReplay.RecordHistory.Clone()));
		}
		else
		{
			Debug.LogWarning("Level source has no best replay loaded");
		}
		replayData.PlayerName = string.Copy(source.PlayerName);
		replayData.DateBestTime = new DateTime(source.DateBestTime.Ticks);
		replayData.LevelUniqueID = source.LevelUniqueID;
		replayData.WorldIndex = source.WorldIndex;
		return replayData;
	}

	/// <summary>
	/// Throws when no level ID is set; the name itself uses only the salt. ToString calls this, so
	/// it throws in the same case.
	/// </summary>
	public string GetFileName()
	{
		if (string.IsNullOrWhiteSpace(SingleLevelUniqueID))
		{
			throw new NullReferenceException("No LevelUniqueID found for leveldata => " + PlayerName + " " + _nameSalt);
		}
		return "LevelReplay # " + _nameSalt;
	}

	/// <summary>
	/// Must run before ApplyToPlayer, which adds to _actionToForce.
	/// </summary>
	public void StartReplay()
	{
		_lastDataIndexDisplayed = 0;
		_actionToForce = new List<Action>();
	}

	/// <summary>
	/// The forced snapshot at time 0 skips the throttle, so the list is never empty afterwards.
	/// RecordPlayer relies on that when it reads Last().
	/// </summary>
	public void BeginRecord(PlayerController targetPlayer)
	{
		if (LastRecordedHistory != null)
		{
			LastRecordedHistory.Clear();
		}
		else
		{
			LastRecordedHistory = new List<TimeStampLevelData>();
		}
		RecordPlayer(targetPlayer, 0f, importantRecord: true);
	}

	/// <summary>
	/// A time that is not strictly later than the last snapshot is dropped before a snapshot is
	/// built, so pending action flags stay queued for the next one.
	/// </summary>
	public void RecordPlayer(PlayerController targetPlayer, float timeSinceStart, bool importantRecord = false)
	{
		if (LastRecordedHistory.Count != 0 && timeSinceStart <= LastRecordedHistory[LastRecordedHistory.Count - 1].TimeStamp)
		{
			return;
		}
		TimeStampLevelData item = new TimeStampLevelData(targetPlayer, timeSinceStart);
		// Only snapshots with no action are throttled to about 15 per second, so dropping them
		// loses no flags. With the last snapshot at 1.00, a plain snapshot at 1.05 is dropped and
		// one at 1.07 is kept.
		if (!importantRecord && !item.HasActionThisFrame)
		{
			float minRecordInterval = 1f / 15f;
			if (timeSinceStart - LastRecordedHistory.Last().TimeStamp < minRecordInterval)
			{
				return;
			}
		}
		LastRecordedHistory.Add(item);
	}

	/// <summary>
	/// Removes every snapshot strictly later than timeSinceStart. With times 0, 0.5, 1.0, 1.5 and a
	/// reset at 1.0, the cut is at index 3 and 0, 0.5, 1.0 remain. The following RecordPlayer at
	/// 1.0 is then dropped, since its time is not later.
	/// </summary>
	public void ResetAt(PlayerController targetPlayer, float timeSinceStart)
	{
		int cutIndex = -1;
		for (int i = 0; i < LastRecordedHistory.Count; i++)
		{
			if (LastRecordedHistory[i].TimeStamp > timeSinceStart)
			{
				cutIndex = i;
				break;
			}
		}
		if (cutIndex != -1)
		{
			LastRecordedHistory.RemoveRange(cutIndex, LastRecordedHistory.Count - cutIndex);
		}
		else
		{
			Debug.Log("No nextData index found to ResetAt(); (no TimeStamp is higher than timeSinceStart)");
		}
		RecordPlayer(targetPlayer, timeSinceStart, importantRecord: true);
	}

	/// <summary>
	/// Copies the working list into the serialized array and stamps seed, displayed name and UTC
	/// date.
	/// </summary>
	public void EndRecording()
	{
		MarathonSeed = MarathonManager.MarathonSeed;
		PlayerName = OptionManager.GameDataLoaded.DisplayedName;
		DateBestTime = DateTime.UtcNow;
		RecordHistory = LastRecordedHistory.ToArray();
	}

	/// <summary>
	/// Returns the live recording list, which may be null, or the saved array.
	/// </summary>
	private IList<TimeStampLevelData> GetValidRecordHistory(bool useLastRecorded)
	{
		if (useLastRecorded)
		{
			return LastRecordedHistory;
		}
		return RecordHistory;
	}

	/// <summary>
	/// Returns false for an empty or null history or a time past the last snapshot. A negative time
	/// sets index 0 but still returns false. Otherwise the index is the first snapshot later than
	/// the time, or the last one when none is later. With times 0, 0.5, 1.0: t=0.7 gives 2, t=1.0
	/// gives 2, t=1.2 gives false.
	/// </summary>
	private bool GetNextDataIndex(float timeSinceStart, bool useLastRecorded, out int nextDataIndex)
	{
		nextDataIndex = -1;
		IList<TimeStampLevelData> validRecordHistory = GetValidRecordHistory(useLastRecorded);
		if (validRecordHistory == null || validRecordHistory.Count == 0 || timeSinceStart > validRecordHistory.Last().TimeStamp)
		{
			return false;
		}
		if (timeSinceStart < 0f)
		{
			nextDataIndex = 0;
			return false;
		}
		for (int i = 0; i < validRecordHistory.Count; i++)
		{
			if (validRecordHistory[i].TimeStamp > timeSinceStart)
			{
				nextDataIndex = i;
				break;
			}
		}
		if (nextDataIndex == -1)
		{
			nextDataIndex = validRecordHistory.Count - 1;
		}
		return true;
	}

	/// <summary>
	/// customDataIndex lets a caller pass an index it already found. The earlier end is
	/// _lastDataIndexDisplayed, or one before it when it equals the next index. At index 0 both
	/// ends are the same snapshot, so the exact recorded position is used. Example: x=2 at 0.5 and
	/// x=4 at 1.0 give x=3 at time 0.75 (InverseLerp clamps t to 0..1).
	/// </summary>
	public void ApplyPosition(ref Transform targetTransform, float timeSinceStart, bool useLastRecorded, int customDataIndex = -1)
	{
		int nextDataIndex = customDataIndex;
		if (nextDataIndex == -1 && !GetNextDataIndex(timeSinceStart, useLastRecorded, out nextDataIndex))
		{
			Debug.Log("Can't find valid next Data Index");
			return;
		}
		int previousDataIndex = ((nextDataIndex != _lastDataIndexDisplayed) ? _lastDataIndexDisplayed : (_lastDataIndexDisplayed - 1));
		IList<TimeStampLevelData> validRecordHistory = GetValidRecordHistory(useLastRecorded);
		TimeStampLevelData previousData = ((nextDataIndex == 0) ? validRecordHistory[nextDataIndex] : validRecordHistory[previousDataIndex]);
		TimeStampLevelData nextData = validRecordHistory[nextDataIndex];
		float t = Mathf.InverseLerp(previousData.TimeStamp, nextData.TimeStamp, timeSinceStart);
		targetTransform.position = new Vector3(Mathf.Lerp(previousData.PlayerPos[0], nextData.PlayerPos[0], t), Mathf.Lerp(previousData.PlayerPos[1], nextData.PlayerPos[1], t), Mathf.Lerp(previousData.PlayerPos[2], nextData.PlayerPos[2], t));
	}

	/// <summary>
	/// Same choice of ends as ApplyPosition, but it interpolates the four stored quaternion
	/// components one by one.
	/// </summary>
	public void ApplyRotation(ref Transform targetTransform, float timeSinceStart, bool useLastRecorded, int customDataIndex = -1)
	{
		int nextDataIndex = customDataIndex;
		if (nextDataIndex == -1 && !GetNextDataIndex(timeSinceStart, useLastRecorded, out nextDataIndex))
		{
			Debug.Log("Can't find valid next Data Index");
			return;
		}
		int previousDataIndex = ((nextDataIndex != _lastDataIndexDisplayed) ? _lastDataIndexDisplayed : (_lastDataIndexDisplayed - 1));
		IList<TimeStampLevelData> validRecordHistory = GetValidRecordHistory(useLastRecorded);
		TimeStampLevelData previousData = ((nextDataIndex == 0) ? validRecordHistory[nextDataIndex] : validRecordHistory[previousDataIndex]);
		TimeStampLevelData nextData = validRecordHistory[nextDataIndex];
		float t = Mathf.InverseLerp(previousData.TimeStamp, nextData.TimeStamp, timeSinceStart);
		targetTransform.rotation = new Quaternion(Mathf.Lerp(previousData.CameraRotation[0], nextData.CameraRotation[0], t), Mathf.Lerp(previousData.CameraRotation[1], nextData.CameraRotation[1], t), Mathf.Lerp(previousData.CameraRotation[2], nextData.CameraRotation[2], t), Mathf.Lerp(previousData.CameraRotation[3], nextData.CameraRotation[3], t));
	}

	/// <summary>
	/// Fires OnReplayFinishPlaying whenever no next index is found, which includes negative times.
	/// </summary>
	public void ApplyToPlayer(ref PlayerController targetPlayer, bool useLastRecorded, float timeSinceStart)
	{
		int lastSnapIndex = -1;
		if (!GetNextDataIndex(timeSinceStart, useLastRecorded, out var nextDataIndex))
		{
			OnReplayFinishPlaying?.Invoke();
			Debug.Log("Can't find valid next Data Index");
			return;
		}
		Transform targetTransform = targetPlayer.transform;
		ApplyPosition(ref targetTransform, timeSinceStart, useLastRecorded, nextDataIndex);
		ApplyRotation(ref targetPlayer.PlayerCamRotationX, timeSinceStart, useLastRecorded, nextDataIndex);
		int previousDataIndex = ((nextDataIndex != _lastDataIndexDisplayed) ? _lastDataIndexDisplayed : (_lastDataIndexDisplayed - 1));
		IList<TimeStampLevelData> validRecordHistory = GetValidRecordHistory(useLastRecorded);
		TimeStampLevelData previousData = ((nextDataIndex == 0) ? validRecordHistory[nextDataIndex] : validRecordHistory[previousDataIndex]);
		TimeStampLevelData nextData = validRecordHistory[nextDataIndex];
		// Velocity is the move between the two ends divided by their time gap. x=2 at 0.5 and x=4
		// at 1.0 give 4 units per second. A zero gap, as at index 0, leaves velocity unchanged.
		if (nextData.TimeStamp - previousData.TimeStamp > 0f)
		{
			targetPlayer.GetComponent<Rigidbody>().velocity = new Vector3((nextData.PlayerPos[0] - previousData.PlayerPos[0]) / (nextData.TimeStamp - previousData.TimeStamp), (nextData.PlayerPos[1] - previousData.PlayerPos[1]) / (nextData.TimeStamp - previousData.TimeStamp), (nextData.PlayerPos[2] - previousData.PlayerPos[2]) / (nextData.TimeStamp - previousData.TimeStamp));
			targetPlayer.ActiveSpeed = new Vector3((nextData.PlayerPos[0] - previousData.PlayerPos[0]) / (nextData.TimeStamp - previousData.TimeStamp), (nextData.PlayerPos[1] - previousData.PlayerPos[1]) / (nextData.TimeStamp - previousData.TimeStamp), (nextData.PlayerPos[2] - previousData.PlayerPos[2]) / (nextData.TimeStamp - previousData.TimeStamp));
		}
		// Goes through every snapshot from the last one handled up to, but not including, the next
		// one, and queues one action per set flag. Shooting and hook launches also remember their
		// index for the snap below.
		for (int i = _lastDataIndexDisplayed; i < nextDataIndex; i++)
		{
			if (validRecordHistory[i].IsShooting)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionShoot);
				lastSnapIndex = i;
			}
			if (validRecordHistory[i].IsHookLaunch)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionHook);
				lastSnapIndex = i;
			}
			if (validRecordHistory[i].IsHookJumping)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionHookJump);
			}
			if (validRecordHistory[i].IsHookRetracting)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionRetract);
			}
			if (validRecordHistory[i].IsHookPullStarting)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionPullStart);
			}
			if (validRecordHistory[i].IsHookPullStopping)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionPullStop);
			}
			if (validRecordHistory[i].IsTimeWarpStarting)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionTimeWarpStart);
			}
			if (validRecordHistory[i].IsTimeWarpStopping)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionTimeWarpStop);
			}
			if (validRecordHistory[i].IsJumping)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.ActionJump);
			}
			if (validRecordHistory[i].IsAirDashing)
			{
				_actionToForce.Add(targetPlayer.ActivePlayerState.AirDashAction);
			}
			if (validRecordHistory[i].IsWin)
			{
				_actionToForce.Add(LevelManager.Instance.EndLevel);
			}
			if (validRecordHistory[i].IsDead)
			{
				_actionToForce.Add(LevelManager.Instance.ReplayKillPlayer);
			}
			// A level change ends this call at once. ForceLoadNextLevel moves the index and clears
			// the queue, so the snap and this call's queued actions are skipped. nextLoadIndex is
			// clamped to the last snapshot.
			if (!string.IsNullOrWhiteSpace(validRecordHistory[i].NextLevelToLoadID))
			{
				int nextLoadIndex = Mathf.Min(nextDataIndex + 1, validRecordHistory.Count - 1);
				ForceLoadNextLevel(validRecordHistory[i].NextLevelToLoadID, nextLoadIndex, validRecordHistory[nextLoadIndex].TimeStamp);
				return;
			}
		}
		// The next call's loop starts here, and interpolation uses it as the earlier end.
		_lastDataIndexDisplayed = nextDataIndex;
		// Places player and camera exactly at the pose of the last shot or hook launch, instead of
		// the interpolated one, before the actions run.
		if (lastSnapIndex != -1)
		{
			targetPlayer.transform.position = new Vector3(validRecordHistory[lastSnapIndex].PlayerPos[0], validRecordHistory[lastSnapIndex].PlayerPos[1], validRecordHistory[lastSnapIndex].PlayerPos[2]);
			targetPlayer.PlayerCamRotationX.rotation = new Quaternion(validRecordHistory[lastSnapIndex].CameraRotation[0], validRecordHistory[lastSnapIndex].CameraRotation[1], validRecordHistory[lastSnapIndex].CameraRotation[2], validRecordHistory[lastSnapIndex].CameraRotation[3]);
		}
		// Runs the actions in the order they were queued, then empties the buffer for the next
		// call.
		for (int j = 0; j < _actionToForce.Count; j++)
		{
			_actionToForce[j]();
		}
		_actionToForce.Clear();
	}

	/// <summary>
	/// Looks at no more than 101 entries (startingIndex to startingIndex+100). On a hit it returns
	/// the index after that entry; otherwise it returns startingIndex and an empty ID.
	/// </summary>
	private bool CheckForNextLevelToLoad(TimeStampLevelData[] recordHistory, int startingIndex, out string levelToLoad, out int newIndex)
	{
		for (int i = startingIndex; i < recordHistory.Length && i <= startingIndex + 100; i++)
		{
			if (!string.IsNullOrWhiteSpace(recordHistory[i].NextLevelToLoadID))
			{
				newIndex = i + 1;
				levelToLoad = recordHistory[i].NextLevelToLoadID;
				return true;
			}
		}
		newIndex = startingIndex;
		levelToLoad = "";
		return false;
	}

	/// <summary>
	/// The first argument carries NextLevelToLoadID. newTime is the time of the snapshot where
	/// playback should resume in the loaded level.
	/// </summary>
	private void ForceLoadNextLevel(string levelIndex, int newIndex, float newTime)
	{
		Debug.Log("FORCING LEVEL LOAD");
		_lastDataIndexDisplayed = newIndex;
		_actionToForce.Clear();
		GenericSingleton<PauseManager>.Instance.OpenVictory(-1f);
		LevelManager.Instance.ActiveBehavior.Exit(false);
		LevelManager.ReplayLevelLoadRequest(levelIndex, newTime);
	}

	/// <summary>
	/// Saves under customPath when it is not blank, otherwise under SaveLoadManager.ReplaySaveRoot.
	/// </summary>
	public void SaveLastReplay(string customName = null, string customPath = null)
	{
		string saveRoot = customPath;
		if (string.IsNullOrWhiteSpace(customPath))
		{
			saveRoot = SaveLoadManager.ReplaySaveRoot;
		}
		GenericSingleton<SaveLoadManager>.Instance.SaveReplayData(this, saveRoot);
	}

	/// <summary>
	/// Only a non-null result is cached, so a failed lookup runs again on the next call. Without a
	/// GameManager it returns null.
	/// </summary>
	public SO_Level GetFirstLevel()
	{
		if (_cachedFirstLevel != null)
		{
			return _cachedFirstLevel;
		}
		if (GenericSingleton<GameManager>.IsInstantiated)
		{
			_cachedFirstLevel = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(SingleLevelUniqueID);
			return _cachedFirstLevel;
		}
		Debug.Log("Gamemanager is not instantiated, can't getFirstLevel of replay => " + ToString());
		return null;
	}

	/// <summary>
	/// Counts the watch_own_replay achievement when the replay's name matches the player's. The
	/// GameManager replay statics are set before Launch is called.
	/// </summary>
	public void LaunchReplay()
	{
		if (_cachedFirstLevel == null)
		{
			GetFirstLevel();
		}
		if (_cachedFirstLevel == null)
		{
			Debug.LogError("No level found to launch replay !");
		}
		else
		{
			if (PlayerName == OptionManager.GameDataLoaded.DisplayedPlayerName)
			{
				AchievementData.Instance.UpdateValue("watch_own_replay", 1);
			}
			GameManager.IsInReplay = true;
			GameManager.ReplayDataActive = this;
			Debug.Log("Request level load => " + _cachedFirstLevel.LevelNameKey + " + Pause scene");
			_cachedFirstLevel.Launch(false, false);
		}
	}

	/// <summary>
	/// Returns the file name, so it throws when no level ID is set.
	/// </summary>
	public override string ToString()
	{
		return GetFileName();
	}
}
