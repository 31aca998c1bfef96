/*
 * Sends a kill to any ACharacterController touching this object. It does nothing during a replay
 * or while the controller is in PlayerFrozenState. Collisions and trigger exits always kill.
 * Trigger entries kill only when a child CubeMaterial wants a Transparent or Transparent_Cutout
 * shader.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class KillPlane : MonoBehaviour
{
	#region Members

	private bool _isKillNoHook;

	#endregion

	#region Init

	private void Awake()
	{
		// The true argument includes inactive children in the search.
		var cubeRef = GetComponentInChildren<CubeMaterial>(true);
		if (cubeRef != null)
		{
			_isKillNoHook = cubeRef.CubeDisplayState.ShaderTypeDesired ==
			                CubeMaterial.CubeShaderType.Transparent ||
			                cubeRef.CubeDisplayState.ShaderTypeDesired ==
			                CubeMaterial.CubeShaderType.Transparent_Cutout;
		}
	}

	#endregion

	#region OnCollision

	private void OnTriggerExit(Collider colli)
	{
		KillPlayer(colli.GetComponent<ACharacterController>());
	}

	private void OnCollisionEnter(Collision colli)
	{
		KillPlayer(colli.gameObject.GetComponent<ACharacterController>());
	}


	private void OnTriggerEnter(Collider other)
	{
		if (_isKillNoHook)
		{
			KillPlayer(other.GetComponent<ACharacterController>());
		}
	}

	#endregion

	#region Logic

	protected void KillPlayer(ACharacterController playerToKill)
	{
		if (GameManager.IsInReplay)
		{
			return;
		}

		// A null controller, meaning the collider had no ACharacterController, is ignored.
		if (playerToKill != null && !(playerToKill.ActiveState is PlayerFrozenState))
		{
			playerToKill.OnKill.Invoke(gameObject);
		}
	}

	#endregion
}
