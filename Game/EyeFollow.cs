/*
 * Moves a chain of eye parts toward a target every frame. The eye-to-target vector is clamped to
 * MaxDistance, flattened onto the plane facing this object and turned into local space. Each
 * listed part then eases toward that offset, scaled by ChildMovementMultiplicator raised to the
 * part's index.
 */
using UnityEngine;

public class EyeFollow : MonoBehaviour
{
    public Transform FromPoint;
    public Transform ToPoint;
    private Vector3 ToPointTarget;

    [Space]
    public float MaxDistance = 0.5f;
    public Transform[] PointsToMove;
    public float ChildMovementMultiplicator = 0.1f;

    private void Awake()
    {
        if (ToPoint == null)
        {
            Debug.Log("ToPoint for EyeFollow Script was null, seeking main player.");
            // Falls back to the first PlayerController in the scene; if none exists, Update does
            // nothing.
            ToPoint = FindObjectOfType<PlayerController>()?.transform;
        }
    }

    private void Update()
    {
        if (ToPoint == null)
            return;
        
        ToPointTarget = ToPoint.position;

        var vecEyeToTarget = ToPoint.position - FromPoint.position;
        var vectorEyeTracking = vecEyeToTarget;
        
        //redirect
        vectorEyeTracking = Quaternion.Inverse(transform.rotation) * Vector3.ProjectOnPlane(Vector3.ClampMagnitude(vecEyeToTarget, MaxDistance), transform.forward);
        // Vertical travel is limited to half of MaxDistance, e.g. MaxDistance 0.5 allows y from
        // -0.25 to 0.25.
        vectorEyeTracking.y = Mathf.Clamp(vectorEyeTracking.y, -MaxDistance * 0.5f, MaxDistance * 0.5f);
        
        for (var childIndex = 0; childIndex < PointsToMove.Length; childIndex++)
        {
            // With the default multiplier, index 0 gets the full offset, index 1 gets 0.1 of it
            // and index 2 gets 0.01.
            var curChildVector = vectorEyeTracking * Mathf.Pow(ChildMovementMultiplicator, childIndex);
            // SmoothStep with t 0.3 covers part of the distance each frame; z is written straight
            // from the target with no easing.
            curChildVector.x = Mathf.SmoothStep(PointsToMove[childIndex].localPosition.x, curChildVector.x, 0.3f);
            curChildVector.y = Mathf.SmoothStep(PointsToMove[childIndex].localPosition.y, curChildVector.y, 0.3f);
            PointsToMove[childIndex].localPosition = curChildVector;
        }
    }
}
