/*
 * Drives a character through CharacterState components, of which at most one is active at a time.
 * The active state receives the frame, physics, trigger, collision, bullet, kill and restart
 * callbacks forwarded here. LevelInit caches the Rigidbody and starts Init, which clones
 * CharacterData, hooks OnKill, initialises every state and enters StartingState. State switches
 * can be locked for a span of unscaled time or until unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
[RequireComponent(typeof(Rigidbody))]
public class ACharacterController : BaseLevelObject, ILevelDynamic, IBulletActivable {

	#region VARIABLES

	// Delegates

	public delegate void KillTrigger(GameObject Killer);

	public delegate void RespawnTrigger();

	// Public Vars

	[SerializeField]
	[ReadOnly]
	protected CharacterState _activeState;

	public CharacterState
		StartingState;

	[SerializeField]
	protected CharacterState[] _characterStatesRefs;

	public Dictionary<Type, CharacterState>
		StateTypeDictionnary = new Dictionary<Type, CharacterState>();

	[Space]
	public SO_CharacterData CharacterData;

	public Transform AimTransform;

	public KillTrigger OnKill;
	public RespawnTrigger OnRespawn;

	// Hidden Vars

	[NonSerialized] public Rigidbody RigidbodyRef;

	protected bool _allowInput = true;

	/// <summary>
	/// -1 locks until unlocked; any other value locks while unscaled time is at or before it, so
	/// the default -100 leaves changes open.
	/// </summary>
	[NonSerialized] public float LockStateTimeStamp = -100;

	public CharacterState ActiveState {
		get { return _activeState; }
	}

	public virtual bool AllowInput {
		get { return _allowInput; }
		set { _allowInput = value; }
	}

	public bool IsStateChangeLocked {
		get {
			return LockStateTimeStamp == -1 || Time.unscaledTime - LockStateTimeStamp <= 0;
		}

		set {
			// Setting true stores -1; setting false stores 0, which unlocks once unscaled time is
			// past 0.
			LockStateTimeStamp = value ? -1 : 0;
		}
	}

	public void LockStateChange(float time = -1) {
		// A positive time locks until that moment: called at 10 s with 2, the stamp is 12 and
		// changes are refused through 12 s.
		LockStateTimeStamp = time == -1 ? -1 : Time.unscaledTime + time;
	}

	public void UnlockStateChange() {
		LockStateTimeStamp = -100;
	}

	#endregion

	#region INIT

	protected override void LevelInit() {
		RigidbodyRef = GetComponent<Rigidbody>();
		if (AimTransform == null) AimTransform = transform;

		// Init's first part runs inside StartCoroutine up to its yield, so the starting state is
		// already active when LevelInit returns.
		StartCoroutine(Init());
	}

	protected virtual void Update() {
		_activeState?.__InternalUpdate__();
	}

	protected virtual void FixedUpdate() {
		_activeState?.__InternalFixedUpdate__();
	}

	protected virtual void LateUpdate() {
		_activeState?.__InternalLateUpdate__();
	}

	protected virtual void OnKillCallBack(GameObject killer) {
		_activeState?.OnKill(killer);
	}

	public virtual void Restart(bool isHardReset) {
		Restart(isHardReset, false);
	}

	public virtual void Restart(bool isHardReset, bool isSilentRespawn) {
		// Unity's equality reports a destroyed object as null, so this catches calls on a
		// destroyed character.
		if (this == null) {
			Debug.LogError("Object is already destroyed, can't restart");
			return;
		}

		if (isActiveAndEnabled) {
			_activeState?.OnRestart(isHardReset, isSilentRespawn);
		}
	}

	protected virtual IEnumerator Init() {
		// Working on a clone keeps runtime changes, such as SetStartLocationTo, off the shared
		// asset; before this line they would reach the asset itself.
		CharacterData = Instantiate(CharacterData);

		OnKill += OnKillCallBack;

		AssignState();

		ChangeState(StartingState);

		yield return null;
	}

	#endregion

	#region STATE MANAGEMENT

	protected virtual void AssignState() {
		foreach (CharacterState c in _characterStatesRefs) {
			c.Init(this);
		}
	}

	public void ChangeState<T>() where T : CharacterState {
		ChangeState(typeof(T));
	}

	public void ChangeState(Type newState) {
		// The type must be registered in StateTypeDictionnary; an unknown type only logs an error
		// and leaves the state unchanged.
		if (StateTypeDictionnary.ContainsKey(newState)) {
			ChangeState(StateTypeDictionnary[newState]);
			return;
		}
		Debug.LogError("No state found with name => " + newState + " in character \"" + gameObject.name + "\"");
	}

	public void ChangeState(CharacterState newState) {
		// A locked request is dropped silently, not queued.
		if (IsStateChangeLocked) return;

		CharacterState previousState = _activeState;
		// The new state is stored before the old one stops, so ActiveState already returns the new
		// state during the old state's stop and speed hand-over.
		_activeState = newState;

		if (previousState != null) {
			previousState.__InternalStop__();
			previousState.TransmitPreviousSpeed(_activeState);
		}

		_activeState?.__InternalStart__();
	}

	public T GetState<T>() where T : CharacterState {
		return (T) StateTypeDictionnary[typeof(T)];
	}

	#endregion

	#region MISC. FUNCTIONS

	public void SetStartLocationTo(Transform newPosition) {
		CharacterData._respawnPoint = newPosition;
	}

	#endregion

	#region EVENT FUNCTIONS REFERENCING

	protected virtual void OnDestroy() {
		if (LevelManager.Instance != null) {
			LevelManager.Instance.RemoveDynamicObject(this);
		}
	}

	private void OnTriggerEnter(Collider colli) {
		_activeState?.OnTriggerEnter(colli);
	}

	private void OnTriggerStay(Collider colli) {
		_activeState?.OnTriggerStay(colli);
	}

	private void OnTriggerExit(Collider colli) {
		_activeState?.OnTriggerExit(colli);
	}

	private void OnCollisionEnter(Collision colli) {
		_activeState?.OnCollisionEnter(colli);
	}

	private void OnCollisionStay(Collision colli) {
		_activeState?.OnCollisionStay(colli);
	}

	private void OnCollisionExit(Collision colli) {
		_activeState?.OnCollisionExit(colli);
	}

	public void BulletActivation(RayCastCollisionCustom colli) {
		_activeState?.BulletHit(colli);
	}

	public bool GetBulletActivatedState() {
		return false;
	}

	#endregion

	private void OnValidate() {
		// Editor only: states are gathered from all children, inactive ones included, and the
		// first becomes the default starting state.
		_characterStatesRefs = GetComponentsInChildren<CharacterState>(true);

		if(StartingState == null && _characterStatesRefs.Length > 0) {
			StartingState = _characterStatesRefs[0];
		}
	}
}
