/*
 * A trigger volume that carries rigidbodies along its forward axis. On each stay call it pulls the
 * body toward that axis, blends its velocity toward ProjectionMaxSpeed, and can cancel gravity.
 * Entering and leaving play or stop the player's propulsion sounds. Stay calls also feed a
 * vignette progress value, which Update eases into the player's PropulsionZoneEffect; the value
 * rises while anything is being pushed and decays otherwise. OnEnvUpdate replaces the zone with
 * another pack's prefab and carries its settings over.
 */
using UnityEngine;

[ExecuteInEditMode]
[LevelSerializedAttribute(typeof(PropulzoneSerializer))]
[SelectionBase]
public class PropulsionZone : MonoBehaviour, IPreventChildSerialization, IEnvDynamic
{
    public float ProjectionForce = 5f;
    public float ProjectionMaxSpeed = 40f;
    public float VignetteEffect = -10.0f;
    public float VignetteAnimTime = 0.3f;
    [Space]
    public float PullLerp = 0.1f;
    [Space]
    public bool CancelGravity = false;
    public bool Sounds = true;
    public bool ApplyVignette = true;

    /// <summary>
    /// Shared by every zone; the first Start that finds it null searches the scene.
    /// </summary>
    private static PlayerController _playerRef = null;
    private VignetteScreenEffect _propulsionZoneEffectRef = null;

    private float _vignetteProgress = 0.0f;
    private bool _isPushing = false;
    private bool _vignetteShown = true;

    // Start is called before the first frame update
    void Start()
    {
        if(_playerRef == null)
        {
            _playerRef = FindObjectOfType<PlayerController>();
        }

        if (_playerRef != null)
        {
            _propulsionZoneEffectRef = _playerRef.PropulsionZoneEffect;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // OnTriggerStay raises _isPushing for any rigidbody, and it is consumed here. Progress
        // therefore decays only in frames with no stay call since the last Update.
        if (_isPushing)
        {
            _isPushing = false;
        }
        else
        {
            _vignetteProgress = _vignetteProgress.Reduce(Time.unscaledDeltaTime);
        }

        if(_playerRef != null)
        {
            if (ApplyVignette && _propulsionZoneEffectRef != null && !_playerRef.PlayerData._isTimeWarping && (_vignetteProgress > 0.0f || _vignetteShown))
            {
                _propulsionZoneEffectRef.DistanceMultiplier = Mathf.SmoothStep(0.0f, VignetteEffect, _vignetteProgress / VignetteAnimTime);
                // Allows one more write after progress reaches 0, so the multiplier ends at
                // SmoothStep's 0 rather than the last non-zero value.
                _vignetteShown = _vignetteProgress > 0.0f;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerController playerController = other.GetComponent<PlayerController>();
        if (playerController != null)
        {
            if (Sounds)
            {
                playerController.GetSoundList.PlayEvent("character_propulsion_in");
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.attachedRigidbody == null)
        {
            return;
        }
        _isPushing = true;

        PullRigidB(other.attachedRigidbody);
        PushRigidB(other.attachedRigidbody);

        // Capped at VignetteAnimTime so the SmoothStep ratio never passes 1.
        _vignetteProgress = Mathf.Min(_vignetteProgress + Time.unscaledDeltaTime, VignetteAnimTime);
        if (transform.forward.y > 0.0f && _playerRef != null && other.attachedRigidbody.gameObject == _playerRef.gameObject && _playerRef.GroundCheck.IsGrounded) { _playerRef.ChangeState<PlayerAirborneState>(); }

        if (CancelGravity)
        {
            Vector3 equalizingForce = -Physics.gravity;
            if (other.GetComponent<ACharacterController>() != null)
            {
                // Scaled so that the counter-acceleration matches the character's own gravity
                // multiplier.
                equalizingForce *= other.GetComponent<ACharacterController>().CharacterData.GravityMultiplier;
            }
            other.attachedRigidbody.AddForce(equalizingForce, ForceMode.Acceleration);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerController playerController = other.GetComponent<PlayerController>();
        if (playerController != null)
        {
            if (Sounds)
            {
                playerController.GetSoundList.StopEvent("character_propulsion_in");
                playerController.GetSoundList.PlayEvent("character_propulsion_out");
            }
        }
    }

    public void PushRigidB(Rigidbody rigidB)
    {
        // The blend factor is 0.1 * ProjectionForce * fixedDeltaTime. With 5 and 0.02 s it is
        // 0.01, moving velocity 1% of the way toward forward * 40 on each call.
        rigidB.velocity = Vector3.Lerp(rigidB.velocity, transform.forward * ProjectionMaxSpeed, 0.1f * ProjectionForce * Time.fixedDeltaTime);
    }

    public void PullRigidB(Rigidbody rigidB)
    {
        PlayerController p = rigidB.GetComponent<PlayerController>();

        // A locked hook skips only the pull; OnTriggerStay still applies the push.
        if (p != null && p.Hook.IsLocked)
        {
            return;
        }

        // This is the nearest point on the line through the zone's pivot along its forward axis.
        Vector3 closestTrajectoryPoint = transform.position + Vector3.Project(rigidB.position - transform.position, transform.forward);
        Vector3 finalPos = closestTrajectoryPoint - rigidB.transform.position;

        if (finalPos.magnitude < 0.1f && ProjectionForce == 0.0f)
        {
            // A body nearly on the axis of a zero-force zone loses its world X and Z velocity and
            // keeps only Y.
            rigidB.velocity = rigidB.velocity.ZeroX().ZeroZ();
        }
        // With PullLerp 0.1 and 0.02 s steps, the factor is 0.1 * 0.02 * 100 = 0.2, covering a
        // fifth of the gap to the axis per call.
        rigidB.MovePosition(Vector3.Lerp(rigidB.position, rigidB.position + finalPos, PullLerp * Time.fixedDeltaTime * 100f));
    }

    public void OnEnvUpdate(EnvPack newPack)
    {
        PropulsionZone newPropulzone = EnvPack.SwitchPrefabs<PropulsionZone>(transform, newPack.PropulsionZonePrefab);
        // No replacement was made, so nothing receives the settings.
        if (newPropulzone == null) { return; }

        newPropulzone.ProjectionForce = ProjectionForce;
        newPropulzone.ProjectionMaxSpeed = ProjectionMaxSpeed;
        newPropulzone.VignetteEffect = VignetteEffect;
        newPropulzone.VignetteAnimTime = VignetteAnimTime;
        newPropulzone.PullLerp = PullLerp;
        newPropulzone.CancelGravity = CancelGravity;
        newPropulzone.Sounds = Sounds;
        newPropulzone.ApplyVignette = ApplyVignette;
    }
}
