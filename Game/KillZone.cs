/*
 * A KillPlane that also kills a controller each physics step while it stays inside the trigger.
 */
using UnityEngine;

public class KillZone : KillPlane
{
	#region OnCollision

	private void OnTriggerStay(Collider colli)
	{
		KillPlayer(colli.GetComponent<ACharacterController>());
	}

	#endregion
}
