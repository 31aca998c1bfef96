/*
 * An empty subclass that gives the default SteamVR action set its type.
 */
namespace Valve.VR
{
    using UnityEngine;
    using Valve.VR;
    
    
    public class SteamVR_Input_ActionSet_default : Valve.VR.SteamVR_ActionSet
    {
    }
}
