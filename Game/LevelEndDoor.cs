/*
 * Ends the level the first time any collider enters its trigger, except during replays, then
 * disables itself until Restart; environment changes swap it for the new pack's door prefab.
 */
using UnityEngine;

[LevelSerialized(typeof(EndDoorSerializer))]
public class LevelEndDoor : MonoBehaviour, ILevelDynamic, IPreventChildSerialization, IEnvDynamic
{
	public Light LightRef;
	public Collider _colliderRef;
	
	private bool _isActivable = true;
	public void Restart(bool isHardReset)
	{
		_isActivable = true;
		_colliderRef.enabled = true;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!_isActivable) return;
		if (!GameManager.IsInReplay) LevelManager.Instance.EndLevel();
		_isActivable = false;
		_colliderRef.enabled = false;
	}

	public void OnEnvUpdate(EnvPack newPack)
	{
		EnvPack.SwitchPrefabs<LevelEndDoor>(
			transform,
			newPack.LevelEndDoor
		);
	}
}
