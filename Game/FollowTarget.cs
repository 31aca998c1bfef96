/*
 * Copies the target's world position and rotation in LateUpdate, after other scripts' Update
 * moves.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowTarget : MonoBehaviour
{
    public Transform target;

    private void LateUpdate()
    {
        transform.position = target.position;
        transform.rotation = target.rotation;
    }
} 
