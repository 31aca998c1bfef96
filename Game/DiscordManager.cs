/*
 * Connects to the local Discord client through the Discord Game SDK and exposes the current user
 * and the authentication state to the rest of the game. Init creates the SDK object and subscribes
 * to user updates, and Update pumps the SDK callbacks each frame, which is when
 * OnCurrentUserUpdate and the OAuth2 token response fire. Results leave through the static events
 * and CurrentUser, and the user id is also sent to BrainCloud as a player attribute. OnDestroy
 * disposes the SDK object and clears it, which makes IsReady false.
 */
using System;
using System.Collections.Generic;
using Discord;
using UnityEngine;
using User = Discord.User;
using UnityEngine.Networking;
using System.Net.Http;
using System.Threading.Tasks;

public class DiscordManager : GenericSingleton<DiscordManager>
{
    #region Methods
    /// <summary>
    /// A copy of the Discord user fields, stored in CurrentUser and passed to OnUserUpdate
    /// subscribers.
    /// </summary>
    public struct UserCustom
    {
        public long Id;
        public string Username;
        public string Discriminator;
        public string Avatar;
        public bool Bot;

        public UserCustom(User src)
        {
            Id = src.Id;
            Username = src.Username;
            Discriminator = src.Discriminator;
            Avatar = src.Avatar;
            Bot = src.Bot;
        }
    }

    public static UserCustom CurrentUser;

    private static bool _isAuthenticated;
    public static event Action<string> OnAuthSuccess;
    public static event Action<string> OnAuthFail;
    public static event Action<UserCustom> OnUserUpdate;
    public static bool IsAuthenticated => _isAuthenticated;
    public static bool IsReady => _discordRef != null;

    const long CLIENT_ID = 0;

    private static readonly HttpClient client = new HttpClient();

    private const string GetUserURL = "https://discord.com/api/users/@me";
    private static Discord.Discord _discordRef;

    protected override void Init()
    {
        base.Init();
        try
        {
            // NoRequireDiscord is passed so a missing Discord client produces an error here, not a
            // forced relaunch; the catch then leaves _discordRef null, and every method checks it.
            _discordRef = new Discord.Discord(CLIENT_ID, (UInt64)Discord.CreateFlags.NoRequireDiscord);
            _discordRef.SetLogHook(Discord.LogLevel.Debug, DiscordHookLog);
            _discordRef.GetUserManager().OnCurrentUserUpdate += OnCurrentUserUpdate;
        }
        catch (Exception e)
        {
            Debug.Log($"Discord isn't ready => {e.Message}");
        }

    }

    private void DiscordHookLog(LogLevel level, string message)
    {
        Debug.LogFormat("Log[{0}] {1}", level, message);
    }

    private void OnCurrentUserUpdate()
    {
        if (_discordRef == null)
        {
            return;
        }

        // Being told the current user counts as authenticated, even without the OAuth2 flow.
        CurrentUser = new UserCustom((_discordRef.GetUserManager().GetCurrentUser()));
        _isAuthenticated = true;
        OnUserUpdate?.Invoke(CurrentUser);
        BrainCloudManager.UpdatePlayerAttribute("discordID", CurrentUser.Id.ToString());
    }

    public void TryAuthentificate()
    {
        if (_isAuthenticated)
        {
            // When already authenticated, the stored token is replayed through the response
            // handler, so subscribers get OnAuthSuccess again without a new request.
            GetOAuthTokenResponse(Result.Ok, ref _tempToken);
            return;
        }

        if (_discordRef == null)
        {
            OnAuthFail?.Invoke("Discord is not open");
            return;
        }

        // The response arrives later, through GetOAuthTokenResponse, during a TryRunCallback call
        // in Update.
        _discordRef.GetApplicationManager()?.GetOAuth2Token(GetOAuthTokenResponse);
    }

    private OAuth2Token _tempToken;

    void GetOAuthTokenResponse(Result result, ref OAuth2Token oauth2Token)
    {
        if (result == Result.Ok)
        {
            _isAuthenticated = true;
            _tempToken = oauth2Token;
            OnAuthSuccess?.Invoke(result.ToString());
            return;
        }

        OnAuthFail?.Invoke(result.ToString());
    }


    private static Task<HttpResponseMessage> SendPost(string url, Dictionary<string, string> formValues)
    {
        return client.PostAsync(url, new FormUrlEncodedContent(formValues));
    }

    private Result _discordCallbackResult;

    void Update()
    {
        if (_discordRef == null)
        {
            return;
        }

        // The SDK only delivers events and responses while TryRunCallback is called, so it must
        // run every frame.
        _discordCallbackResult = _discordRef.TryRunCallback();
    }

    public bool TrySendTopMarathonMessage(string marathonMode, float time, int rank)
    {
        return true;
    }

    public bool TrySendTopMessage(SO_Level level, float time, int rank)
    {
        return true;
    }

    public static void SendTop3MessageToServer(string message)
    {
        
    }

    #region AVATAR
    const string getAvatarLink = "https://cdn.discordapp.com/avatars/{0}/{1}.png";
    /// <summary>
    /// Inserts the user id and then the avatar hash into the CDN avatar path template.
    /// </summary>
    public static string GetAvatarLink(long playerID, string avatarHash)
    {
        return string.Format(getAvatarLink, playerID, avatarHash);
    }
    #endregion AVATAR

    void OnDestroy()
    {
        if (_discordRef == null)
        {
            return;
        }

        _discordRef.Dispose();
        _discordRef = null;
    }

    #endregion Methods
}
