/*
 * Declares the game's SteamVR input action sets and actions by path and registers them with
 * SteamVR_Input. PreInitialize drives the sequence. It creates the two action sets and stores them
 * in SteamVR_Input.actionSets, then lets SteamVR_Input build its set dictionaries. It then creates
 * the nineteen actions into private static fields, sorts them into typed arrays on SteamVR_Input,
 * and lets SteamVR_Input build its action dictionaries and finish the sets. Public static
 * properties expose each stored set or action through GetCopy, so every getter depends on fields
 * the pre-init steps fill.
 */
namespace Valve.VR
{
    public class SteamVR_Actions
    {
        
        /// <summary>
        /// Backing fields, one per action set and one per action. Each stays null until
        /// StartPreInitActionSets or PreInitActions assigns it, and only those two methods write
        /// them.
        /// </summary>
        private static SteamVR_Input_ActionSet_default p__default;
        private static SteamVR_Input_ActionSet_Cyber_Hook p_Cyber_Hook;
        private static SteamVR_Action_Boolean p_default_InteractUI;
        private static SteamVR_Action_Boolean p_default_Teleport;
        private static SteamVR_Action_Boolean p_default_GrabPinch;
        private static SteamVR_Action_Boolean p_default_GrabGrip;
        private static SteamVR_Action_Pose p_default_Pose;
        private static SteamVR_Action_Skeleton p_default_SkeletonLeftHand;
        private static SteamVR_Action_Skeleton p_default_SkeletonRightHand;
        private static SteamVR_Action_Single p_default_Squeeze;
        private static SteamVR_Action_Boolean p_default_HeadsetOnHead;
        private static SteamVR_Action_Boolean p_default_SnapTurnLeft;
        private static SteamVR_Action_Boolean p_default_SnapTurnRight;
        private static SteamVR_Action_Vibration p_default_Haptic;
        /// <summary>
        /// The Cyber_Hook set's seven actions. The default set's twelve are declared above.
        /// </summary>
        private static SteamVR_Action_Boolean p_cyber_Hook_Shoot_Hook;
        private static SteamVR_Action_Boolean p_cyber_Hook_Shoot_Gun;
        private static SteamVR_Action_Boolean p_cyber_Hook_Time_Warp;
        private static SteamVR_Action_Vector2 p_cyber_Hook_Movement_Direction;
        private static SteamVR_Action_Boolean p_cyber_Hook_Jump;
        private static SteamVR_Action_Boolean p_cyber_Hook_OpenMenu;
        private static SteamVR_Action_Pose p_cyber_Hook_Head;
        
        /// <summary>
        /// Returns what GetCopy gives for the stored default set. StartPreInitActionSets reads this
        /// property right after assigning the field, so the assignment has to come first.
        /// </summary>
        public static SteamVR_Input_ActionSet_default _default
        {
            get
            {
                return p__default.GetCopy<SteamVR_Input_ActionSet_default>();
            }
        }
        
        /// <summary>
        /// Same pattern as _default. SteamVR_Input_ActionSet_Cyber_Hook's getters reach their
        /// actions through the static action properties below, not through this set object.
        /// </summary>
        public static SteamVR_Input_ActionSet_Cyber_Hook Cyber_Hook
        {
            get
            {
                return p_Cyber_Hook.GetCopy<SteamVR_Input_ActionSet_Cyber_Hook>();
            }
        }
        
        /// <summary>
        /// Creates both sets from their paths and publishes them as a two-element array, default
        /// first. The array is filled through the public properties rather than the fields, so each
        /// entry is whatever GetCopy returns. PreInitialize runs this before
        /// SteamVR_Input.PreinitializeActionSetDictionaries.
        /// </summary>
        private static void StartPreInitActionSets()
        {
            p__default = Valve.VR.SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_default>("/actions/default");
            p_Cyber_Hook = Valve.VR.SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_Cyber_Hook>("/actions/Cyber_Hook");
            SteamVR_Input.actionSets = new Valve.VR.SteamVR_ActionSet[] {
                    _default,
                    Cyber_Hook};
        }
        
        /// <summary>
        /// Every action getter below follows one pattern: it calls GetCopy on the matching field
        /// and returns the result. Before PreInitActions has run, that field is still null.
        /// </summary>
        public static SteamVR_Action_Boolean default_InteractUI
        {
            get
            {
                return p_default_InteractUI.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean default_Teleport
        {
            get
            {
                return p_default_Teleport.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean default_GrabPinch
        {
            get
            {
                return p_default_GrabPinch.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean default_GrabGrip
        {
            get
            {
                return p_default_GrabGrip.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Pose default_Pose
        {
            get
            {
                return p_default_Pose.GetCopy<SteamVR_Action_Pose>();
            }
        }
        
        public static SteamVR_Action_Skeleton default_SkeletonLeftHand
        {
            get
            {
                return p_default_SkeletonLeftHand.GetCopy<SteamVR_Action_Skeleton>();
            }
        }
        
        public static SteamVR_Action_Skeleton default_SkeletonRightHand
        {
            get
            {
                return p_default_SkeletonRightHand.GetCopy<SteamVR_Action_Skeleton>();
            }
        }
        
        public static SteamVR_Action_Single default_Squeeze
        {
            get
            {
                return p_default_Squeeze.GetCopy<SteamVR_Action_Single>();
            }
        }
        
        public static SteamVR_Action_Boolean default_HeadsetOnHead
        {
            get
            {
                return p_default_HeadsetOnHead.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean default_SnapTurnLeft
        {
            get
            {
                return p_default_SnapTurnLeft.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean default_SnapTurnRight
        {
            get
            {
                return p_default_SnapTurnRight.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        /// <summary>
        /// The only output action. It goes into actionsOut and actionsVibration and is left out of
        /// every input array.
        /// </summary>
        public static SteamVR_Action_Vibration default_Haptic
        {
            get
            {
                return p_default_Haptic.GetCopy<SteamVR_Action_Vibration>();
            }
        }
        
        public static SteamVR_Action_Boolean cyber_Hook_Shoot_Hook
        {
            get
            {
                return p_cyber_Hook_Shoot_Hook.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean cyber_Hook_Shoot_Gun
        {
            get
            {
                return p_cyber_Hook_Shoot_Gun.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean cyber_Hook_Time_Warp
        {
            get
            {
                return p_cyber_Hook_Time_Warp.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        /// <summary>
        /// The only Vector2 action, so actionsVector2 holds just this one entry.
        /// </summary>
        public static SteamVR_Action_Vector2 cyber_Hook_Movement_Direction
        {
            get
            {
                return p_cyber_Hook_Movement_Direction.GetCopy<SteamVR_Action_Vector2>();
            }
        }
        
        public static SteamVR_Action_Boolean cyber_Hook_Jump
        {
            get
            {
                return p_cyber_Hook_Jump.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        public static SteamVR_Action_Boolean cyber_Hook_OpenMenu
        {
            get
            {
                return p_cyber_Hook_OpenMenu.GetCopy<SteamVR_Action_Boolean>();
            }
        }
        
        /// <summary>
        /// The second pose action alongside default_Pose. Both go into actionsPose, and neither
        /// goes into actionsNonPoseNonSkeletonIn.
        /// </summary>
        public static SteamVR_Action_Pose cyber_Hook_Head
        {
            get
            {
                return p_cyber_Hook_Head.GetCopy<SteamVR_Action_Pose>();
            }
        }
        
        /// <summary>
        /// Sorts the actions into the typed arrays on SteamVR_Input, reading each one through its
        /// property. Membership follows each action's type: 19 in actions, 18 in actionsIn (all but
        /// Haptic), 12 booleans, 2 poses, 2 skeletons, 1 single, 1 Vector2 and no Vector3. Each
        /// list is written out by hand, so a new action has to be added to actions and to every
        /// array its type belongs to.
        /// </summary>
        private static void InitializeActionArrays()
        {
            SteamVR_Input.actions = new Valve.VR.SteamVR_Action[] {
                    default_InteractUI,
                    default_Teleport,
                    default_GrabPinch,
                    default_GrabGrip,
                    default_Pose,
                    default_SkeletonLeftHand,
                    default_SkeletonRightHand,
                    default_Squeeze,
                    default_HeadsetOnHead,
                    default_SnapTurnLeft,
                    default_SnapTurnRight,
                    default_Haptic,
                    cyber_Hook_Shoot_Hook,
                    cyber_Hook_Shoot_Gun,
                    cyber_Hook_Time_Warp,
                    cyber_Hook_Movement_Direction,
                    cyber_Hook_Jump,
                    cyber_Hook_OpenMenu,
                    cyber_Hook_Head};
            SteamVR_Input.actionsIn = new Valve.VR.ISteamVR_Action_In[] {
                    default_InteractUI,
                    default_Teleport,
                    default_GrabPinch,
                    default_GrabGrip,
                    default_Pose,
                    default_SkeletonLeftHand,
                    default_SkeletonRightHand,
                    default_Squeeze,
                    default_HeadsetOnHead,
                    default_SnapTurnLeft,
                    default_SnapTurnRight,
                    cyber_Hook_Shoot_Hook,
                    cyber_Hook_Shoot_Gun,
                    cyber_Hook_Time_Warp,
                    cyber_Hook_Movement_Direction,
                    cyber_Hook_Jump,
                    cyber_Hook_OpenMenu,
                    cyber_Hook_Head};
            SteamVR_Input.actionsOut = new Valve.VR.ISteamVR_Action_Out[] {
                    default_Haptic};
            SteamVR_Input.actionsVibration = new Valve.VR.SteamVR_Action_Vibration[] {
                    default_Haptic};
            SteamVR_Input.actionsPose = new Valve.VR.SteamVR_Action_Pose[] {
                    default_Pose,
                    cyber_Hook_Head};
            // Twelve entries, seven from default and five from Cyber_Hook, kept in the same
            // relative order as in actions.
            SteamVR_Input.actionsBoolean = new Valve.VR.SteamVR_Action_Boolean[] {
                    default_InteractUI,
                    default_Teleport,
                    default_GrabPinch,
                    default_GrabGrip,
                    default_HeadsetOnHead,
                    default_SnapTurnLeft,
                    default_SnapTurnRight,
                    cyber_Hook_Shoot_Hook,
                    cyber_Hook_Shoot_Gun,
                    cyber_Hook_Time_Warp,
                    cyber_Hook_Jump,
                    cyber_Hook_OpenMenu};
            SteamVR_Input.actionsSingle = new Valve.VR.SteamVR_Action_Single[] {
                    default_Squeeze};
            SteamVR_Input.actionsVector2 = new Valve.VR.SteamVR_Action_Vector2[] {
                    cyber_Hook_Movement_Direction};
            // No action here is a Vector3, so this is an empty array rather than null.
            SteamVR_Input.actionsVector3 = new Valve.VR.SteamVR_Action_Vector3[0];
            SteamVR_Input.actionsSkeleton = new Valve.VR.SteamVR_Action_Skeleton[] {
                    default_SkeletonLeftHand,
                    default_SkeletonRightHand};
            // This is actionsIn minus the two pose and two skeleton actions, which leaves 14
            // entries. Squeeze and Movement_Direction stay in because they are neither poses nor
            // skeletons.
            SteamVR_Input.actionsNonPoseNonSkeletonIn = new Valve.VR.ISteamVR_Action_In[] {
                    default_InteractUI,
                    default_Teleport,
                    default_GrabPinch,
                    default_GrabGrip,
                    default_Squeeze,
                    default_HeadsetOnHead,
                    default_SnapTurnLeft,
                    default_SnapTurnRight,
                    cyber_Hook_Shoot_Hook,
                    cyber_Hook_Shoot_Gun,
                    cyber_Hook_Time_Warp,
                    cyber_Hook_Movement_Direction,
                    cyber_Hook_Jump,
                    cyber_Hook_OpenMenu};
        }
        
        /// <summary>
        /// Creates each action from its full path: /actions/&lt;set&gt;/in/&lt;name&gt; for inputs
        /// and /actions/&lt;set&gt;/out/&lt;name&gt; for the haptic output. Create receives the
        /// path string, not the field name, so a path can differ from its field's spelling.
        /// </summary>
        private static void PreInitActions()
        {
            p_default_InteractUI = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/InteractUI");
            p_default_Teleport = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/Teleport");
            p_default_GrabPinch = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/GrabPinch");
            p_default_GrabGrip = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/GrabGrip");
            p_default_Pose = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Pose>("/actions/default/in/Pose");
            p_default_SkeletonLeftHand = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Skeleton>("/actions/default/in/SkeletonLeftHand");
            p_default_SkeletonRightHand = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Skeleton>("/actions/default/in/SkeletonRightHand");
            p_default_Squeeze = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Single>("/actions/default/in/Squeeze");
            p_default_HeadsetOnHead = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/HeadsetOnHead");
            p_default_SnapTurnLeft = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/SnapTurnLeft");
            p_default_SnapTurnRight = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/default/in/SnapTurnRight");
            p_default_Haptic = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Vibration>("/actions/default/out/Haptic");
            // This path contains a space where the field name has an underscore. Movement
            // Direction below does the same, while Shoot_Gun and Time_Warp keep underscores in
            // their paths.
            p_cyber_Hook_Shoot_Hook = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/Cyber_Hook/in/Shoot Hook");
            p_cyber_Hook_Shoot_Gun = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/Cyber_Hook/in/Shoot_Gun");
            p_cyber_Hook_Time_Warp = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/Cyber_Hook/in/Time_Warp");
            p_cyber_Hook_Movement_Direction = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Vector2>("/actions/Cyber_Hook/in/Movement Direction");
            p_cyber_Hook_Jump = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/Cyber_Hook/in/Jump");
            p_cyber_Hook_OpenMenu = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Boolean>("/actions/Cyber_Hook/in/OpenMenu");
            p_cyber_Hook_Head = Valve.VR.SteamVR_Action.Create<Valve.VR.SteamVR_Action_Pose>("/actions/Cyber_Hook/in/Head");
        }
        
        /// <summary>
        /// Runs the setup in a fixed order: sets, set dictionaries, actions, action arrays, action
        /// dictionaries, then finishing the sets. InitializeActionArrays reads the action
        /// properties, so it has to follow PreInitActions, just as StartPreInitActionSets reads the
        /// set properties it has just assigned. Calling this again calls Create anew and replaces
        /// every field and array.
        /// </summary>
        public static void PreInitialize()
        {
            StartPreInitActionSets();
            Valve.VR.SteamVR_Input.PreinitializeActionSetDictionaries();
            PreInitActions();
            InitializeActionArrays();
            Valve.VR.SteamVR_Input.PreinitializeActionDictionaries();
            Valve.VR.SteamVR_Input.PreinitializeFinishActionSets();
        }
    }
}
