// Stand-in for the GOG Galaxy SDK, a sign-in and stats service that is not rebuilt: Init starts it; sign-in (as the local user), the request for the user's
// stats and achievements, and their storing answer success to their listeners at the next ProcessData, as the SDK's listeners are called; the stats are
// kept in memory while the SDK runs and read back, and the unlocked achievements kept beside them. Any call before Init or after Shutdown fails with GalaxyInstance.Error.
using System;
using System.Collections.Generic;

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

        private static LocalUser s_User;
        private static LocalStats s_Stats;
        private static readonly Queue<Action> s_Answers = new Queue<Action>();

        /// <summary>
        /// The client ID and secret are ignored here; the real SDK uses them to identify the game
        /// to the service.
        /// </summary>
        public static void Init(InitParams initParams)
        {
            s_Answers.Clear();
            s_User = new LocalUser();
            s_Stats = new LocalStats();
        }

        public static IUser User() => s_User ?? throw NotInitialized();

        public static IStats Stats() => s_Stats ?? throw NotInitialized();

        // Calls the listeners of the requests made so far.
        public static void ProcessData()
        {
            if (s_User == null) throw NotInitialized();
            for (int count = s_Answers.Count; count > 0; count--) s_Answers.Dequeue()();
        }

        public static void Shutdown(bool unloadModule)
        {
            if (s_User == null) throw NotInitialized();
            s_User = null;
            s_Stats = null;
            s_Answers.Clear();
        }

        private class LocalUser : IUser
        {
            private readonly GalaxyID _id = new GalaxyID();
            private bool _signedIn;

            public override void SignInGalaxy(bool requireOnline, IAuthListener listener) => s_Answers.Enqueue(() =>
            {
                _signedIn = true;
                listener.OnAuthSuccess();
            });

            public override GalaxyID GetGalaxyID() => _id;
            public override bool SignedIn() => _signedIn;
            public override bool IsLoggedOn() => _signedIn;
        }

        private class LocalStats : IStats
        {
            private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
            private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
            private readonly HashSet<string> _achievements = new HashSet<string>();

            public override void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener) =>
                s_Answers.Enqueue(() => listener.OnUserStatsAndAchievementsRetrieveSuccess(userID));

            public override void SetAchievement(string name) => _achievements.Add(name);
            public override void StoreStatsAndAchievements(IStatsAndAchievementsStoreListener listener) => s_Answers.Enqueue(listener.OnUserStatsAndAchievementsStoreSuccess);
            public override void SetStatInt(string name, int value) => _ints[name] = value;
            public override void SetStatFloat(string name, float value) => _floats[name] = value;
            public override int GetStatInt(string name) => _ints.TryGetValue(name, out int value) ? value : 0;
            public override float GetStatFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
        }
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
