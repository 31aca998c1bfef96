/*
 * Keeps parallel lists of targets and pointer-arrow clones, paired by index. Each frame, Update
 * turns every arrow toward its target's direction on the camera plane and fades it by the target's
 * angle from the camera's forward. AllTrackers holds the enabled trackers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetTracker : MonoBehaviour
{
	private List<Target> _targets = new List<Target>();

	private List<CanvasGroup> _pointers = new List<CanvasGroup>();

	[SerializeField]
	private float minFOV = 0.5f;

	[SerializeField]
	private float maxFOV = 0.8f;

	public Camera LookCam;

	public CanvasGroup PointerArrow;

	public static List<TargetTracker> AllTrackers = new List<TargetTracker>();

	public void AddTarget(Target newTarget)
	{
		_targets.Add(newTarget);
		// One clone of PointerArrow is added per call, so a target added twice gets two pointers
		// and RemoveTarget removes only the first.
		_pointers.Add(Object.Instantiate(PointerArrow.gameObject, base.transform, worldPositionStays: false).GetComponent<CanvasGroup>());
	}

	public void RemoveTarget(Target oldTarget)
	{
		if (_targets.Contains(oldTarget))
		{
			int index = _targets.IndexOf(oldTarget);
			_targets.RemoveAt(index);
			Object.Destroy(_pointers[index].gameObject);
			_pointers.RemoveAt(index);
		}
	}

	private void Update()
	{
		for (int i = 0; i < _targets.Count; i++)
		{
			Vector3 toTarget = _targets[i].transform.position - LookCam.transform.position;
			float angle = Vector3.Angle(LookCam.transform.forward, toTarget.normalized);
			// Vector3.Angle gives 0 to 180, so only a target straight behind takes the else
			// branch.
			if (angle < 180f)
			{
				Vector3 toTargetOnScreen = Vector3.ProjectOnPlane(toTarget, -LookCam.transform.forward);
				_pointers[i].transform.localRotation = Quaternion.AngleAxis(Vector3.SignedAngle(LookCam.transform.up, toTargetOnScreen.normalized, LookCam.transform.forward), _targets[i].transform.forward);
				// With fieldOfView 60, alpha goes from 0 at 30° to 1 at 48°; a target at 39° gets
				// 0.5. Targets near the view centre stay hidden.
				_pointers[i].alpha = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(LookCam.fieldOfView * minFOV, LookCam.fieldOfView * maxFOV, angle));
				ParticleSystem.MainModule main = _pointers[i].GetComponentInChildren<ParticleSystem>().main;
				// Particles use 30 percent of the arrow's alpha.
				main.startColor = main.startColor.color.SetAlpha(_pointers[i].alpha * 0.3f);
				continue;
			}
			_pointers[i].alpha = 0f;
			ParticleSystem.MainModule main2 = _pointers[i].GetComponentInChildren<ParticleSystem>().main;
			main2.startColor = main2.startColor.color.SetAlpha(0f);
		}
	}

	private void OnEnable()
	{
		AllTrackers.Add(this);
	}

	private void OnDisable()
	{
		AllTrackers.Remove(this);
	}
}
