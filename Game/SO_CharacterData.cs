/*
 * Holds per-character movement tuning as an asset; the wall-ride state reads Acceleration.x as its
 * per-second input acceleration.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCharacterData", menuName = "CyberHook/CharacterData")]
public class SO_CharacterData : ScriptableObject
{
	[Header("Speed")]
	public float GlobalMaxSpeed = 85f;
	public float GravityMultiplier = 1f;
	public Vector2 Drag = new Vector2(10f, 1f);
	public Vector2 Acceleration = new Vector2(100f,3f);
	public float _speedMultiplier = 1f;
	[HideInInspector]
	public Transform _respawnPoint;
}
