// Stand-in for the Discord GameSDK: the Discord client is not running here, so creating the SDK fails with Result.NotRunning and every other call reports the same.
using System;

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

    public class ResultException : Exception
    {
        public readonly Result Result;

        public ResultException(Result result) : base(result.ToString())
        {
            Result = result;
        }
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
        public Discord(long clientId, UInt64 flags)
        {
            throw new ResultException(Result.NotRunning);
        }

        public void SetLogHook(LogLevel minLevel, SetLogHookHandler callback)
        {
        }

        public UserManager GetUserManager() => new UserManager();

        public ApplicationManager GetApplicationManager() => new ApplicationManager();

        public Result TryRunCallback() => Result.NotRunning;

        public void Dispose()
        {
        }
    }

    public class UserManager
    {
        public event CurrentUserUpdateHandler OnCurrentUserUpdate;

        public User GetCurrentUser() => throw new ResultException(Result.NotRunning);
    }

    public class ApplicationManager
    {
        public void GetOAuth2Token(GetOAuth2TokenHandler callback)
        {
            OAuth2Token token = default;
            callback(Result.NotRunning, ref token);
        }
    }
}
