// Stand-in for SteamVR's input system: action sets and actions are named objects kept in the arrays the game's bindings fill; no headset is read.
namespace Valve.VR
{
    public interface ISteamVR_Action_In
    {
    }

    public interface ISteamVR_Action_Out
    {
    }

    public abstract class SteamVR_Action
    {
        public string fullPath { get; private set; }

        /// <summary>
        /// Create only records the path in this stub, so the action reads nothing; SteamVR also
        /// sets up the action's input sources for that path.
        /// </summary>
        public static T Create<T>(string newFullPath) where T : SteamVR_Action, new()
        {
            return new T { fullPath = newFullPath };
        }

        public T GetCopy<T>() where T : SteamVR_Action
        {
            return (T)this;
        }
    }

    public class SteamVR_Action_Boolean : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Single : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Vector2 : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Vector3 : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Pose : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Skeleton : SteamVR_Action, ISteamVR_Action_In
    {
    }

    public class SteamVR_Action_Vibration : SteamVR_Action, ISteamVR_Action_Out
    {
    }

    public class SteamVR_ActionSet
    {
        public string fullPath { get; private set; }

        public static T Create<T>(string newSetPath) where T : SteamVR_ActionSet, new()
        {
            return new T { fullPath = newSetPath };
        }

        public T GetCopy<T>() where T : SteamVR_ActionSet
        {
            return (T)this;
        }
    }

    public static class SteamVR_Input
    {
        public static SteamVR_ActionSet[] actionSets;
        public static SteamVR_Action[] actions;
        public static ISteamVR_Action_In[] actionsIn;
        public static ISteamVR_Action_Out[] actionsOut;
        public static SteamVR_Action_Vibration[] actionsVibration;
        public static SteamVR_Action_Pose[] actionsPose;
        public static SteamVR_Action_Boolean[] actionsBoolean;
        public static SteamVR_Action_Single[] actionsSingle;
        public static SteamVR_Action_Vector2[] actionsVector2;
        public static SteamVR_Action_Vector3[] actionsVector3;
        public static SteamVR_Action_Skeleton[] actionsSkeleton;
        public static ISteamVR_Action_In[] actionsNonPoseNonSkeletonIn;

        // Without a VR runtime there is nothing to register: the arrays above are the whole state.
        public static void PreinitializeActionSetDictionaries()
        {
        }

        public static void PreinitializeActionDictionaries()
        {
        }

        public static void PreinitializeFinishActionSets()
        {
        }
    }
}
