/*
 * Base for a character's states: Init takes the owner controller's rigidbody, AnimationToolkit and
 * character data, then registers the state in the controller's type-keyed dictionary. The public
 * __Internal* methods run the virtual hooks in a fixed order. Each update reads the rigidbody
 * velocity back into _activeSpeed, divided by the speed multiplier. It then lets the subclass
 * adjust it, clamps it to GlobalMaxSpeed and writes it back multiplied. Entering and leaving
 * record four kinds of time stamp, and OnValidate keeps the component itself disabled.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterState : MonoBehaviour {
	#region VARIABLES

	protected Transform transformController {
		get { return _ControllerTarget.transform; }
	}

	protected GameObject gameObjectController {
		get { return _ControllerTarget.gameObject; }
	}

	protected ACharacterController _ControllerTarget;
	protected Rigidbody _rigidB;
	protected AnimationToolkit _animToolkit;
	protected SO_CharacterData _characterData;

	protected float
		_timeStampEnterState,
		_timeStampEnterStateFixed,
		_timeStampEnterStateUnscaled,
		_timeStampEnterStateReal;

	protected float
		_timeStampExitState,
		_timeStampExitStateFixed,
		_timeStampExitStateUnscaled,
		_timeStampExitStateReal;

	protected Vector3 _activeSpeed;
	protected Vector3 _previousSpeed;

	private bool _isInit = false;

	/// <summary>
	/// The setter writes the value to the rigidbody as is, without applying _speedMultiplier, while
	/// the internal updates always multiply.
	/// </summary>
	public Vector3 ActiveSpeed {
		get { return _activeSpeed; }
		set {
			_activeSpeed = value;
			_rigidB.velocity = _activeSpeed;
		}
	}

	public void TransmitPreviousSpeed(CharacterState state) {
		state._previousSpeed = _previousSpeed;
	}

	#endregion

	public CharacterState(ACharacterController targetController) {
		Init(targetController);
	}

	protected virtual void AssignToController(ACharacterController targetController) {
		// The dictionary is keyed by the concrete runtime type, so a controller holds at most one
		// state per type. A duplicate is only logged and not stored, but Init still marks the
		// state as initialised.
		if (!targetController.StateTypeDictionnary.ContainsKey(GetType())) {
			targetController.StateTypeDictionnary.Add(GetType(), this);
		}
		else {
			Debug.Log("Target controller => " + targetController.name + " already has state with type => " + GetType());
		}
	}

	#region CONTROLLER COMMANDS

	public void __InternalStart__() {
		// Seeds _activeSpeed from the raw rigidbody velocity, not divided by the multiplier as in
		// the updates.
		_activeSpeed = _rigidB.velocity;
		_timeStampEnterState = Time.time;
		_timeStampEnterStateUnscaled = Time.unscaledTime;
		_timeStampEnterStateReal = Time.realtimeSinceStartup;
		_timeStampEnterStateFixed = Time.fixedTime;

		OnEnterState();
	}

	public void __InternalUpdate__() {
		// Reading the velocity back first keeps any change made by physics since the last write,
		// such as a collision, before Update works on it.
		_activeSpeed = GetUnscaledVelocity();
		Update();

		//Clamp speed
		_activeSpeed = Vector3.ClampMagnitude(_activeSpeed, _characterData.GlobalMaxSpeed);

		// Example: multiplier 2, GlobalMaxSpeed 10 and _activeSpeed of magnitude 12 clamp to 10
		// and give a rigidbody speed of 20. The next read divides 20 by 2 to recover 10.
		_rigidB.velocity = _activeSpeed * _characterData._speedMultiplier;
	}

	public void __InternalFixedUpdate__() {
		_activeSpeed = GetUnscaledVelocity();
		ProcessGravity();
		FixedUpdate();

		//Clamp speed
		_activeSpeed = Vector3.ClampMagnitude(_activeSpeed, _characterData.GlobalMaxSpeed);

		_rigidB.velocity = _activeSpeed * _characterData._speedMultiplier;

		// Transitions are tested after the clamped velocity has been applied. _previousSpeed is
		// then set even if the state changed, so TransmitPreviousSpeed can hand it to the next
		// state.
		ProcessNextState();

		_previousSpeed = _activeSpeed;
	}

	public void __InternalLateUpdate__() {
		LateUpdate();
		ProcessNextState();
	}

	private Vector3 GetUnscaledVelocity() {
		float multiplier = _characterData._speedMultiplier;
		// A zero multiplier would divide by zero, so the last _activeSpeed is kept instead.
		return multiplier != 0f ? _rigidB.velocity / multiplier : _activeSpeed;
	}

	public void __InternalStop__() {
		_timeStampExitState = Time.time;
		_timeStampExitStateUnscaled = Time.unscaledTime;
		_timeStampExitStateReal = Time.realtimeSinceStartup;
		_timeStampExitStateFixed = Time.fixedTime;

		OnLeaveState();
	}

	#endregion

	#region Template Functions

	public virtual void Init(ACharacterController targetController) {
		// A second Init is refused, so the state stays bound to its first controller and is not
		// registered twice.
		if (_isInit) {
			Debug.LogError("State " + ToString() + " is already init, cancelling second init");
			return;
		}
		_ControllerTarget = targetController;
		_rigidB = _ControllerTarget.GetComponent<Rigidbody>();
		_animToolkit = _ControllerTarget.GetComponent<AnimationToolkit>();
		_characterData = _ControllerTarget.CharacterData;

		AssignToController(_ControllerTarget);

		_isInit = true;
	}

	public virtual void OnEnterState() {
	}

	public virtual void OnLeaveState() {
	}

	public virtual void Update() {
	}

	public virtual void FixedUpdate() {
	}

	public virtual void LateUpdate() {
	}

	public virtual void OnCollisionEnter(Collision colli) {
	}

	public virtual void OnCollisionStay(Collision colli) {
	}

	public virtual void OnCollisionExit(Collision colli) {
	}

	public virtual void OnTriggerEnter(Collider colli) {
	}

	public virtual void OnTriggerStay(Collider colli) {
	}

	public virtual void OnTriggerExit(Collider colli) {
	}

	public virtual void OnKill(GameObject killer) {
	}

	public virtual void OnRestart(bool isHardReset, bool isSilentRespawn = false) {
	}

	public virtual void BulletHit(RayCastCollisionCustom colli) {
	}

	#endregion

	#region Nonvirtual Functions

	protected virtual void ProcessGravity() {
		// Example: gravity (0, -9.81, 0), fixedDeltaTime 0.02 and GravityMultiplier 2 add about
		// -0.39 to the vertical speed each fixed step.
		_activeSpeed += Physics.gravity * Time.fixedDeltaTime * _characterData.GravityMultiplier;
	}

	protected virtual void ProcessNextState() {
	}

	// ########
	//
	//  Transition Functions
	//
	// ########

	public T GetState<T>() where T : CharacterState {
		return _ControllerTarget.GetState<T>();
	}

	public void ChangeCharacterState(CharacterState newState) {
		_ControllerTarget.ChangeState(newState);
	}

	public void ChangeCharacterState<T>() where T : CharacterState {
		_ControllerTarget.ChangeState<T>();
	}

	#endregion

	#region Editor Editor Functions

	/// <summary>
	/// Any edit that leaves the component enabled turns it off again in the editor.
	/// </summary>
	private void OnValidate() {
		if (enabled) {
			enabled = false;
			Debug.Log("Character States need to be disabled, all events are handled by the parent controller");
		}
	}

	#endregion
}
