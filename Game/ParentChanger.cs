/*
 * Moves this object under TargetParent on Awake and zeroes its local position and rotation.
 */
using UnityEngine;

public class ParentChanger : MonoBehaviour
{

	public Transform TargetParent;

    void Awake()
    {
		transform.SetParent(TargetParent, false);
		transform.localRotation = Quaternion.identity;
		transform.localPosition = Vector3.zero;
    }
}
