/*
 * Tracks threats and keeps one on-screen arrow per threat pointed toward it, fading each arrow in
 * as its threat gets closer. _managedThreats and _managedArrows are parallel lists: index i in one
 * matches index i in the other, so every add and removal touches both. Each frame, directions are
 * measured from ThreatDetectionPositionOverride and expressed in that transform's local frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Close and far distances bound the arrow fade, from fully shown to hidden.
/// </summary>
public struct Threat
{
    public Transform TransformThreat;
    public Collider ColliderThreat;
    public float CloseThreatDistance;
    public float FarThreatDistance;

    /// <summary>
    /// With a collider, the direction goes to the nearest point on its surface, so large hazards
    /// are measured from their closest edge; otherwise it goes to the transform's position.
    /// </summary>
    public Vector3 GetThreatDir(Vector3 posToCheck)
    {
        if (ColliderThreat != null)
        {
            return ColliderThreat.ClosestPoint(posToCheck) - posToCheck;
        }
        return this.TransformThreat.position - posToCheck;
    } 
} 

public class ThreatDetector : MonoBehaviour
{
    public float CloseThreatDistanceDefault = 10f;
    public float FarThreatDistanceDefault = 40f;

    public Animator ThreatArrowPrefab;
    public Transform ThreatArrowContainer;
    public Transform ThreatDetectionPositionOverride;
    
    private List<Threat> _managedThreats = new List<Threat>();
    private List<Animator> _managedArrows = new List<Animator>();
    
    private void Start()
    {
        // Falls back to this object's own transform when no override is assigned.
        if (ThreatDetectionPositionOverride == null)
            ThreatDetectionPositionOverride = transform;
    }

    private Vector3 tempDirToTarget;

    private void Update()
    {
        
        // Iterates backward so that RemoveThreatAt does not shift entries that have not been
        // visited yet.
        for (int i = _managedThreats.Count - 1; i >= 0; i--)
        {
            // Destroyed targets compare equal to null in Unity, so their entries and arrows are
            // cleaned up here.
            if (_managedThreats[i].TransformThreat == null)
            {
                Debug.Log("Auto cleaning Threat from detector");
                RemoveThreatAt(i);
                continue;
            }

            // The inverse rotation converts the world direction into the detector's local space.
            tempDirToTarget = Quaternion.Inverse(ThreatDetectionPositionOverride.rotation) * _managedThreats[i].GetThreatDir(ThreatDetectionPositionOverride.position);
            
            // Forward turns at rate 10 using unscaled time, so it keeps turning at time scale
            // zero; the up vector uses scaled time.
            _managedArrows[i].transform.rotation = Quaternion.LookRotation(
                Vector3.Slerp(_managedArrows[i].transform.forward, tempDirToTarget.normalized, 10f * Time.unscaledDeltaTime), 
                Vector3.Slerp(_managedArrows[i].transform.up, Vector3.up, 10f * Time.deltaTime));

            // With far 40 and close 10, a threat at 25 gives Alpha 0.5; beyond 40 gives 0, and
            // within 10 gives 1.
            _managedArrows[i].SetFloat("Alpha", Mathf.InverseLerp(_managedThreats[i].FarThreatDistance, _managedThreats[i].CloseThreatDistance, tempDirToTarget.magnitude));
        }
    }

    /// <summary>
    /// Overloads fill in defaults; note the argument order is far distance, then close distance.
    /// </summary>
    public void AddObject(Transform targetToTrack)
    {
        AddObject(targetToTrack, null, FarThreatDistanceDefault, CloseThreatDistanceDefault);
    }
    public void AddObject(Transform targetToTrack, Collider colliderThreatening)
    {
        AddObject(targetToTrack, colliderThreatening, FarThreatDistanceDefault, CloseThreatDistanceDefault);
    }
    public void AddObject(Transform targetToTrack, Collider colliderThreatening, float farThreatDistance)
    {
        AddObject(targetToTrack, colliderThreatening, farThreatDistance, CloseThreatDistanceDefault);
    }
    public void AddObject(Transform targetToTrack, Collider colliderThreatening, float farThreatDistance, float closeThreatDistance)
    {
        // A disabled detector ignores additions, so no arrow is created.
        if (!this.enabled)
            return;
        
        _managedThreats.Add(new Threat
        {
            TransformThreat = targetToTrack,
            ColliderThreat = colliderThreatening,
            FarThreatDistance = farThreatDistance,
            CloseThreatDistance = closeThreatDistance
        });
        // Arrow spawns at the container's pose as its child, keeping its index aligned with the
        // threat just added.
        _managedArrows.Add(Instantiate(ThreatArrowPrefab, ThreatArrowContainer.position, ThreatArrowContainer.rotation, ThreatArrowContainer));
    }

    public void RemoveObject(Transform targetToRemove)
    {
        if (targetToRemove == null)
        {
            Debug.LogError("No Object provided to remove in ThreatDetector", gameObject);
            return;
        }

        // Only the first entry with a matching transform is removed.
        var index = _managedThreats.FindIndex((a) => a.TransformThreat == targetToRemove);
        if (index == -1)
        {
            Debug.LogWarningFormat(gameObject, "Object => \"{0}\" not found in ThreatDetector", targetToRemove.name);
            return;
        }

        RemoveThreatAt(index);
    }

    private void RemoveThreatAt(int index)
    {
        _managedThreats.RemoveAt(index);
        Destroy(_managedArrows[index].gameObject);
        _managedArrows.RemoveAt(index);
    }
}
