/*
 * An enum of collision phases and a small record holding a contact point and its normal.
 */
using UnityEngine;

public enum CollisionType
{
    Enter,
    Stay,
    Exit
}

public struct ContactPointCustom
{
    public Vector3 point;
    public Vector3 normal;
}
