// Stand-in for the Discord GameSDK, a sign-in service that is not rebuilt: the SDK starts with the local user (the system's user name) signed in;
// the current-user update and the OAuth2 token request answer Ok through TryRunCallback, as the client's callbacks run.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result
    {
        Ok,
        NotRunning
    }

    public enum CreateFlags
    {
        Default,
        NoRequireDiscord
    }

    public enum LogLevel
    {
        Error = 1,
        Warn,
        Info,
        Debug
    }

    public delegate void SetLogHookHandler(LogLevel level, string message);
    public delegate void CurrentUserUpdateHandler();
    public delegate void GetOAuth2TokenHandler(Result result, ref OAuth2Token oauth2Token);

    public struct User
    {
        public long Id;
        public string Username;
        public string Discriminator;
        public string Avatar;
        public bool Bot;
    }

    public struct OAuth2Token
    {
    }

    public class Discord : IDisposable
    {
        private readonly Queue<Action> _answers = new Queue<Action>();
        private readonly UserManager _users = new UserManager();
        private readonly ApplicationManager _application;

        public Discord(long clientId, UInt64 flags)
        {
            _application = new ApplicationManager(_answers);
            _answers.Enqueue(_users.Update);
        }

        public void SetLogHook(LogLevel minLevel, SetLogHookHandler callback)
        {
        }

        public UserManager GetUserManager() => _users;

        public ApplicationManager GetApplicationManager() => _application;

        // Runs the callbacks of the requests made so far.
        public Result TryRunCallback()
        {
            for (int count = _answers.Count; count > 0; count--) _answers.Dequeue()();
            return Result.Ok;
        }

        public void Dispose()
        {
            _answers.Clear();
        }
    }

    public class UserManager
    {
        private readonly User _user = new User { Id = LocalId(Environment.UserName), Username = Environment.UserName, Discriminator = "0" };

        // The same id for the same user name, run after run.
        private static long LocalId(string name)
        {
            long id = 0;
            foreach (char c in name) id = id * 31 + c;
            return id & long.MaxValue;
        }

        public event CurrentUserUpdateHandler OnCurrentUserUpdate;

        internal void Update() => OnCurrentUserUpdate?.Invoke();

        public User GetCurrentUser() => _user;
    }

    public class ApplicationManager
    {
        private readonly Queue<Action> _answers;

        internal ApplicationManager(Queue<Action> answers)
        {
            _answers = answers;
        }

        public void GetOAuth2Token(GetOAuth2TokenHandler callback) => _answers.Enqueue(() =>
        {
            OAuth2Token token = default;
            callback(Result.Ok, ref token);
        });
    }
}
