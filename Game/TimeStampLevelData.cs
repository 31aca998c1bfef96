/*
 * One replay snapshot holds a time, the player position, the camera rotation and the action flags.
 * Gameplay code sets action flags through the static setters on one shared pending
 * NextTimeStampActions. The constructor that reads a player copies those pending flags into the
 * new snapshot and starts a fresh pending set. So a snapshot carries the actions set since the
 * previous snapshot was built. Setters do nothing while pending is null: before the first such
 * snapshot and after ResetTimeStampRef.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TimeStampLevelData
{
	/// <summary>
	/// Holds the same flags as the snapshot; it is only used as the pending set.
	/// </summary>
	public class NextTimeStampActions
	{
		public bool IsHookPullStarting;

		public bool IsHookPullStopping;

		public bool IsTimeWarpStarting;

		public bool IsTimeWarpStopping;

		public bool IsHookRetracting;

		public bool IsShooting;

		public bool IsHookLaunch;

		public bool IsHookJumping;

		public bool IsJumping;

		public bool IsAirDashing;

		[OptionalField]
		public bool IsDead;

		[OptionalField]
		public bool IsWin;

		[OptionalField]
		public string NextLevelToLoadID;
	}

	/// <summary>
	/// Shared by every recording; set to a new instance by each snapshot built from a player.
	/// </summary>
	private static NextTimeStampActions _nextTimeStamp;

	public float TimeStamp;

	public float[] PlayerPos;

	public float[] CameraRotation;

	public bool IsHookPullStarting;

	public bool IsHookPullStopping;

	public bool IsTimeWarpStarting;

	public bool IsTimeWarpStopping;

	public bool IsHookRetracting;

	public bool IsShooting;

	public bool IsHookLaunch;

	public bool IsHookJumping;

	public bool IsJumping;

	public bool IsAirDashing;

	[OptionalField]
	public bool IsDead;

	[OptionalField]
	public bool IsWin;

	[OptionalField]
	public string NextLevelToLoadID;

	public bool HasActionThisFrame;

	public static NextTimeStampActions GetNextTimeStamp => _nextTimeStamp;

	/// <summary>
	/// After this, setters are ignored and the next snapshot has no flags until one is built.
	/// </summary>
	public static void ResetTimeStampRef()
	{
		_nextTimeStamp = null;
	}

	public static void SetIsHookPullStarting()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsHookPullStarting = true;
		}
	}

	public static void SetIsHookPullStopping()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsHookPullStopping = true;
		}
	}

	public static void SetIsTimeWarpStart()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsTimeWarpStarting = true;
		}
	}

	public static void SetIsTimeWarpStop()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsTimeWarpStopping = true;
		}
	}

	public static void SetIsHookRetracting()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsHookRetracting = true;
		}
	}

	public static void SetIsShooting()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsShooting = true;
		}
	}

	public static void SetIsHookLaunch()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsHookLaunch = true;
		}
	}

	public static void SetIsHookJumping()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsHookJumping = true;
		}
	}

	public static void SetIsJumping()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsJumping = true;
		}
	}

	public static void SetIsAirDashing()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsAirDashing = true;
		}
	}

	public static void SetIsDead()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsDead = true;
		}
	}

	public static void SetIsWin()
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.IsWin = true;
		}
	}

	public static void SetNextLevelToLoad(string levelID)
	{
		if (_nextTimeStamp != null)
		{
			_nextTimeStamp.NextLevelToLoadID = levelID;
		}
	}

	/// <summary>
	/// With no pending set, as for the first snapshot, every flag and HasActionThisFrame stay
	/// false.
	/// </summary>
	public TimeStampLevelData(PlayerController targetPlayer, float timeStamp)
	{
		if (_nextTimeStamp != null)
		{
			IsHookPullStarting = _nextTimeStamp.IsHookPullStarting;
			IsHookPullStopping = _nextTimeStamp.IsHookPullStopping;
			IsTimeWarpStarting = _nextTimeStamp.IsTimeWarpStarting;
			IsTimeWarpStopping = _nextTimeStamp.IsTimeWarpStopping;
			IsHookRetracting = _nextTimeStamp.IsHookRetracting;
			IsShooting = _nextTimeStamp.IsShooting;
			IsHookLaunch = _nextTimeStamp.IsHookLaunch;
			IsHookJumping = _nextTimeStamp.IsHookJumping;
			IsJumping = _nextTimeStamp.IsJumping;
			IsAirDashing = _nextTimeStamp.IsAirDashing;
			IsDead = _nextTimeStamp.IsDead;
			IsWin = _nextTimeStamp.IsWin;
			NextLevelToLoadID = _nextTimeStamp.NextLevelToLoadID;
			// True for any flag or a non-empty next-level ID; ReplayData.RecordPlayer exempts such
			// snapshots from its throttle.
			HasActionThisFrame = !string.IsNullOrEmpty(NextLevelToLoadID) || IsWin || IsDead || IsHookPullStarting || IsHookPullStopping || IsTimeWarpStarting || IsTimeWarpStopping || IsHookRetracting || IsShooting || IsHookLaunch || IsHookJumping || IsJumping || IsAirDashing;
		}
		// Replaced even if the caller later drops this snapshot, which is why RecordPlayer only
		// drops snapshots without actions.
		_nextTimeStamp = new NextTimeStampActions();
		TimeStamp = timeStamp;
		PlayerPos = new float[3]
		{
			targetPlayer.transform.position.x,
			targetPlayer.transform.position.y,
			targetPlayer.transform.position.z
		};
		// Stored in x, y, z, w order; ReplayData reads indices 0 to 3 in that order.
		CameraRotation = new float[4]
		{
			targetPlayer.PlayerCam.transform.rotation.x,
			targetPlayer.PlayerCam.transform.rotation.y,
			targetPlayer.PlayerCam.transform.rotation.z,
			targetPlayer.PlayerCam.transform.rotation.w
		};
	}

	/// <summary>
	/// Reads no player and leaves the pending action set unchanged.
	/// </summary>
	public TimeStampLevelData(float timeStamp)
	{
		TimeStamp = timeStamp;
		PlayerPos = new float[3] { 1f, 2f, 3f };
		CameraRotation = new float[4] { 1f, 2f, 3f, 4f };
	}
}
