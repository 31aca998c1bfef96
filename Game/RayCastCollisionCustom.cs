/*
 * Lets raycast results travel as a Collision: the public fields hide Collision's read-only members
 * so callers can fill in contacts, impulse and a sender themselves.
 */
using UnityEngine;

public class RayCastCollisionCustom : Collision
{
#pragma warning disable CS0109 // Member does not hide an inherited member; new keyword is not required
    public new Vector3 relativeVelocity;
    public new Rigidbody rigidbody;
    public new Collider collider;
    public new Transform transform;
    public new GameObject gameObject;
    public new ContactPointCustom[] contacts;
    public new Vector3 impulse;
    public new GameObject collisionSender;

}
