/*
 * Eases its transform toward Target's position and rotation each frame, each at its own rate, and
 * offers methods that snap to the target at once.
 */
using UnityEngine;

public class LerpFollowTarget : MonoBehaviour {
    public Transform Target;
    
    [Space]
    [Tooltip("Set to 0 to disable")]
    public float FollowPositionLerp = 5;
    [Tooltip("Set to 0 to disable")]
    public float FollowRotationLerp = 5;

    public bool IsTimeScaled = true;

    /// <summary>
    /// Falls back to its own transform when Target is null, so nothing moves.
    /// </summary>
    private Transform __Internal__Target
    {
        get { return Target != null ? Target : this.transform; }
    }

    private float DeltaTimeValue
    {
        get
        {
            if (!IsTimeScaled)
                return Time.unscaledDeltaTime;

            return Time.deltaTime;
        }
    }

    private void Start()
    {
        if(Target == null)
        {
            Debug.LogWarning("Target is null! Will not follow anything.");
        }
    }

    void Update ()
    {
        // Covers rate times delta of the remaining gap each frame: 5 at 0.02 seconds closes 10
        // percent, and a product of 1 or more snaps, as Lerp clamps.
        if(FollowPositionLerp > 0f)
            transform.position = Vector3.Lerp(transform.position, __Internal__Target.position, FollowPositionLerp * DeltaTimeValue);

        if (FollowRotationLerp > 0f)
            transform.rotation = Quaternion.Lerp(transform.rotation, __Internal__Target.rotation, FollowRotationLerp * DeltaTimeValue);
	}

    public void ResetPosition()
    {
        transform.position = __Internal__Target.position;
    }

    public void ResetRotation()
    {
        transform.rotation = __Internal__Target.rotation;
    }

    public void ResetAll()
    {
        ResetPosition();
        ResetRotation();
    }
}
