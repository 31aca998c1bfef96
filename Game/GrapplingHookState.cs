/*
 * Lists four grappling hook states, from Idle to Retracting.
 */
using UnityEngine;

public enum GrapplingHookState
{
    Idle,
    Launching,
    Locked,
    Retracting
}
