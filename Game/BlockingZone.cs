/*
 * Each physics step moves every target body along the line to this object, by an amount that
 * depends on where its distance falls between Range.y and Range.x. The sign of Range.x minus
 * Range.y picks whether bodies are pulled toward the object or pushed away.
 */
using UnityEngine;

public class BlockingZone : MonoBehaviour
{
    public float Force = 10f;
    public Rigidbody[] TargetBodies;
    public Vector2 Range;

    public void FixedUpdate()
    {
        Vector3 posDir;
        float timeMultiplier;
        float posInverseLerp;
        for (var index = 0; index < TargetBodies.Length; index++)
        {
            timeMultiplier = Mathf.Sign(Range.x - Range.y);
            posDir = transform.position - TargetBodies[index].transform.position;
            // For example, with Range (2, 10) at distance 6 the factor is 0.5 and the sign is −1.
            // The body is pushed away by 0.5 × Force × fixedDeltaTime, and at 10 or more the
            // factor is 0 and it is skipped.
            posInverseLerp = Mathf.InverseLerp(Range.y, Range.x, posDir.magnitude);
            if (posInverseLerp == 0) continue;
            posDir = posDir.normalized * posInverseLerp * Time.fixedDeltaTime * Force *  timeMultiplier;
            TargetBodies[index].MovePosition(TargetBodies[index].position + posDir);
            TargetBodies[index].velocity += posDir;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, Range.x);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, Range.y);
    }
}
