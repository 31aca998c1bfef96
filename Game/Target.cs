/*
 * A target that registers with every TargetTracker in the static list when enabled and unregisters
 * when disabled, playing an FMOD one-shot sound each time. Start waits until a tracker exists,
 * then turns the object off and on so OnEnable registers it. Restart only deactivates it. Activate
 * runs its coroutine on GameManager and fires the Animator trigger once the animator is
 * initialized.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class Target : MonoBehaviour, ILevelDynamic
{
	public string ActivateSoundEvent = "event:/SFX/Environment/sfx_env_target_fade_in";

	public string DeactivateSoundEvent = "event:/SFX/Environment/sfx_env_target_fade_out";

	private IEnumerator Start()
	{
		if (base.isActiveAndEnabled)
		{
			yield return new WaitUntil(() => TargetTracker.AllTrackers.Count != 0);
			base.gameObject.SetActive(value: false);
			base.gameObject.SetActive(value: true);
		}
	}

	public void Activate()
	{
		GenericSingleton<GameManager>.Instance.StartCoroutine(WaitForAnimatorInit("Activated"));
	}

	/// <summary>
	/// Checks once per frame; it stops without a trigger if there is no Animator.
	/// </summary>
	private IEnumerator WaitForAnimatorInit(string triggerName)
	{
		Animator tempAnimator = GetComponent<Animator>();
		while (true)
		{
			if (tempAnimator == null)
			{
				yield break;
			}
			if (tempAnimator.isInitialized)
			{
				break;
			}
			yield return null;
		}
		GetComponent<Animator>().SetTrigger(triggerName);
	}

	private void OnEnable()
	{
		RuntimeManager.PlayOneShot(ActivateSoundEvent, base.transform.position);
		for (int i = 0; i < TargetTracker.AllTrackers.Count; i++)
		{
			TargetTracker.AllTrackers[i].AddTarget(this);
		}
	}

	private void OnDisable()
	{
		RuntimeManager.PlayOneShot(DeactivateSoundEvent, base.transform.position);
		for (int i = 0; i < TargetTracker.AllTrackers.Count; i++)
		{
			TargetTracker.AllTrackers[i].RemoveTarget(this);
		}
	}

	public void Restart(bool isHardReset)
	{
		base.gameObject.SetActive(value: false);
	}
}
