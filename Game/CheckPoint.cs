/*
 * A checkpoint that fires when a PlayerController enters its trigger. It bursts the door
 * particles, stops its own particles and hides its collider. It also turns on a wind zone placed
 * behind the player's direction of travel and registers itself with LevelManager. LevelInit caches
 * the manager, collider and particles; without a manager the component disables itself. A hard
 * Restart undoes these effects.
 */
using UnityEngine;
using UnityEngine.VFX;

public class CheckPoint : BaseLevelObject, ILevelDynamic
{
	#region Serialize Field

	public int CheckPointIndex = 0;

	[Space] public Transform RespawnPoint;

	[Space] [Header("Effect")] public ParticleSystem[] DoorParticles;
	public WindZone TargetWindZone;

	#endregion

	private Collider _colliderRef;
	private ParticleSystem[] CheckPointParticles;
	private LevelManager _LIMRef;

	#region Init

	protected override void LevelInit()
	{
		if (TargetWindZone)
		{
			TargetWindZone.gameObject.SetActive(false);
		}
		_LIMRef = LevelManager.Instance;

		if (_LIMRef == null)
		{
			Debug.LogWarning("No LevelInstanceManager found in scene, checkpoint will not work", gameObject);
			enabled = false;
			return;
		}

		if (RespawnPoint == null)
		{
			RespawnPoint = transform;
		}

		_colliderRef = GetComponentInChildren<Collider>();
		CheckPointParticles = GetComponentsInChildren<ParticleSystem>();
	}

	#endregion

	#region Logic

	public void ActivateCheckPoint()
	{
		if (_LIMRef == null) return;
    
		var speed = _LIMRef.Player.ActiveSpeed.normalized;
		TargetWindZone?.gameObject.SetActive(true);
		if (TargetWindZone != null)
			TargetWindZone.transform.position = TargetWindZone.transform.parent.position - speed * 7;
		foreach (var t in DoorParticles)
		{
			var main = t.main;
			main.startLifetimeMultiplier = 1.5f;
			t.Emit(150);
		}

		foreach (var t in CheckPointParticles)
        {
			t.Stop();
		}

		// Hiding the collider stops the trigger from firing again until a hard reset shows it.
		_colliderRef.gameObject.SetActive(false);
		_LIMRef.SetCheckPoint(this);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.GetComponent<PlayerController>()) ActivateCheckPoint();
	}

	public void Restart(bool isHardReset)
	{
		// Soft restarts return here, so an activated checkpoint stays active across respawns.
		if (!isHardReset)
		{
			return;
		}
		TargetWindZone?.gameObject.SetActive(false);
		_colliderRef?.gameObject.SetActive(true);
		foreach (var t in DoorParticles)
		{
			var main = t.main;
			main.startLifetimeMultiplier = 0.4f;
		}

		foreach (var t in CheckPointParticles)
		{
			t.Clear();
			t.Play();
		}
	}

	#endregion
}
