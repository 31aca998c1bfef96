/*
 * Holds, as inspector settings, a transform to move, its target, and position and rotation curves.
 */
using UnityEngine;

public class BringObjToPoint : MonoBehaviour
{
	public Transform ObjectToBring;

	public Transform TargetObject;

	public AnimationCurve PositionCurve;

	public AnimationCurve RotationCurve;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
