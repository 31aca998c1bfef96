/*
 * Turns each frame to face Target, with Target's down direction as its up.
 */
using UnityEngine;

public class FaceTarget : MonoBehaviour 
{
    public Transform Target;

    private void Update()
    {
        transform.LookAt(Target, -Target.up);
    }
} 
