/*
 * Turns Source each frame toward Target's position plus Offset by slerping its forward direction
 * at ForceMultiplier times Force per second, always with world up as up. Source defaults to its
 * own transform.
 */
using UnityEngine;

public class LookAtLerp : MonoBehaviour
{
    public Transform Source;
    public Transform Target;
    public Vector3 Offset;

    public float Force = 3;
    /// <summary>
    /// Not serialized, so it starts at 1 on each load.
    /// </summary>
    [System.NonSerialized]
    public float ForceMultiplier = 1;

    Vector3 tempDir;

    void Start()
    {
        if(Source == null)
        {
            Source = this.transform;
        }
    }

    public void Update()
    {
        if (Target == null) return;
        
        tempDir = (Target.position + Offset - Source.position).normalized;
        float dot = Vector3.Dot(Source.transform.forward, tempDir);
        Source.rotation = Quaternion.LookRotation(
            Vector3.Slerp(Source.transform.forward, tempDir.Multiply(Axis.y, Mathf.Max(0.1f, dot)), ForceMultiplier * Force * Time.deltaTime),
            Vector3.up);
    }
}
