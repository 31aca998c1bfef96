/*
 * Lets an object respond to a hook hit, given Unity's RaycastHit data.
 */
using UnityEngine;

public interface IHookActivable
{
    void HookActivation(RaycastHit colli);
}
