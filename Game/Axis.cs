/*
 * Names the three spatial axes as enum values.
 */
using UnityEngine;

public enum Axis
{
    x,
    y,
    z
}
