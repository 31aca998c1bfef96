/*
 * Exposes the Cyber_Hook action set's seven actions as instance properties on the set type. Each
 * getter forwards to the matching static property of SteamVR_Actions, so every read goes through
 * GetCopy on a shared static field, not on anything held by this instance.
 */
namespace Valve.VR
{
    using UnityEngine;
    using Valve.VR;
    
    
    public class SteamVR_Input_ActionSet_Cyber_Hook : Valve.VR.SteamVR_ActionSet
    {
        
        /// <summary>
        /// Virtual, so a subclass can return a different action. The base getter ignores the
        /// instance and reads the same static action for every set object.
        /// </summary>
        public virtual SteamVR_Action_Boolean Shoot_Hook
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Shoot_Hook;
            }
        }
        
        public virtual SteamVR_Action_Boolean Shoot_Gun
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Shoot_Gun;
            }
        }
        
        public virtual SteamVR_Action_Boolean Time_Warp
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Time_Warp;
            }
        }
        
        public virtual SteamVR_Action_Vector2 Movement_Direction
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Movement_Direction;
            }
        }
        
        public virtual SteamVR_Action_Boolean Jump
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Jump;
            }
        }
        
        public virtual SteamVR_Action_Boolean OpenMenu
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_OpenMenu;
            }
        }
        
        public virtual SteamVR_Action_Pose Head
        {
            get
            {
                return SteamVR_Actions.cyber_Hook_Head;
            }
        }
    }
}
