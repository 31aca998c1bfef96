// Stand-in for the GOG Galaxy SDK: the Galaxy client cannot be reached here, so Init fails with GalaxyInstance.Error and the SDK stays uninitialised; any later call fails the same way.
using System;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        private static Error NotInitialized() => new Error("Galaxy SDK is not initialized");

        public static void Init(InitParams initParams) => throw new Error("Galaxy client is not available");

        public static IUser User() => throw NotInitialized();

        public static IStats Stats() => throw NotInitialized();

        public static void ProcessData() => throw NotInitialized();

        public static void Shutdown(bool unloadModule) => throw NotInitialized();
    }

    public class InitParams
    {
        public string clientID, clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }

    public class GalaxyID
    {
    }

    public abstract class IUser
    {
        public abstract void SignInGalaxy(bool requireOnline, IAuthListener listener);
        public abstract GalaxyID GetGalaxyID();
        public abstract bool SignedIn();
        public abstract bool IsLoggedOn();
    }

    public abstract class IStats
    {
        public abstract void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener);
        public abstract void SetAchievement(string name);
        public abstract void StoreStatsAndAchievements(IStatsAndAchievementsStoreListener listener);
        public abstract void SetStatInt(string name, int value);
        public abstract void SetStatFloat(string name, float value);
        public abstract int GetStatInt(string name);
        public abstract float GetStatFloat(string name);
    }

    public abstract class IAuthListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE
        }

        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    public abstract class IStatsAndAchievementsStoreListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE
        }

        public abstract void OnUserStatsAndAchievementsStoreSuccess();
        public abstract void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
    }
}
