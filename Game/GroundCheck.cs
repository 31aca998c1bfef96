/*
 * Tells whether the player stands on ground. Its trigger colliders under the player report ground
 * touched during the physics step, a ray down gives the ground's normal, and a ray along the
 * velocity finds the ground the player will land on within the next step.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
    public Collider[] GroundCheckColliders;
    public LayerMask GroundMask;
    [Tooltip("Distance from the player's centre to its feet, plus a margin")]
    public float GroundDistance = 1.6f;
    [Tooltip("Steepest slope still counted as ground, in degrees")]
    public float MaxGroundAngle = 50f;

    public bool IsGrounded { get; private set; }
    public Vector3 ContactNormal { get; private set; } = Vector3.up;

    private bool _isTouchingGround;

    private void FixedUpdate()
    {
        IsGrounded = _isTouchingGround;
        _isTouchingGround = false;
        ContactNormal = Physics.Raycast(transform.position, -transform.up, out RaycastHit hit, GroundDistance, GroundMask, QueryTriggerInteraction.Ignore) ? hit.normal : transform.up;
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.isTrigger && (GroundMask.value & 1 << other.gameObject.layer) != 0)
        {
            _isTouchingGround = true;
        }
    }

    /// <summary>
    /// Casts along the velocity over the next physics step; true on ground that is not too steep.
    /// </summary>
    public bool ProcessGroundRaycast(Vector3 velocity, out RaycastHit hit)
    {
        return Physics.Raycast(transform.position, velocity, out hit, velocity.magnitude * Time.fixedDeltaTime + GroundDistance, GroundMask, QueryTriggerInteraction.Ignore)
            && Vector3.Angle(hit.normal, transform.up) <= MaxGroundAngle;
    }
}
