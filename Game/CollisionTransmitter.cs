/*
 * Relays the collision and trigger enter, stay and exit callbacks this object receives to
 * TargetObject through SendMessage, using the same method names. This lets scripts on another
 * GameObject react to contacts on this object's colliders. Each handler returns early when
 * TargetObject is unset or destroyed. DontRequireReceiver lets the target lack a matching method
 * without raising an error.
 */
using UnityEngine;

public class CollisionTransmitter : MonoBehaviour
{
    /// <summary>
    /// Receiver of all forwarded messages; while it is null, every callback is dropped.
    /// </summary>
    public GameObject TargetObject;

    void OnCollisionEnter(Collision collision)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
    }

    void OnCollisionStay(Collision collision)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnCollisionStay", collision, SendMessageOptions.DontRequireReceiver);
    }

    void OnCollisionExit(Collision collision)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnCollisionExit", collision, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerEnter(Collider other)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerStay(Collider other)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnTriggerStay", other, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerExit(Collider other)
    {
        if (TargetObject == null)
        {
            return;
        }

        TargetObject.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
    }
}
