/*
 * Side panel that shows the linked chat account by toggling the loading, link and player divs from
 * DiscordManager state and the saved IsDiscordLinked flag. TryLogInDiscord saves the flag,
 * subscribes to the auth events and starts authentication. Each handler unsubscribes itself and
 * updates the divs. On success the current user's name is shown and the avatar is downloaded in a
 * coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using UnityEngine.Networking;


public class DiscordSidePanel : MonoBehaviour
{
    [Header("Divs")]
    public GameObject JoinDiv;
    public GameObject LoadingDiv;
    public GameObject LinkAccountDiv;
    public GameObject PlayerDiv;

    public Button MainButton;
    public Button LinkButton;

    [Space]
    public Image PlayerAvatar;
    public TextMeshProUGUI PlayerName;

    private bool _isTryingToLogInDiscord;

    private void Awake()
    {
        LinkButton.interactable = true;

        LoadingDiv.SetActive(false);
        // The link prompt is shown only once DiscordManager reports ready.
        LinkAccountDiv.SetActive(DiscordManager.IsReady);
        PlayerDiv.SetActive(false);

        // The avatar stays invisible until a downloaded texture has been applied.
        PlayerAvatar.color = PlayerAvatar.color.SetAlpha(0);

        if (DiscordManager.IsAuthenticated)
        {
            // If already authenticated, the user is shown at once. Otherwise the panel waits for
            // the next user update.
            OnUserUpdate(DiscordManager.CurrentUser);
        }
        else
        {
            DiscordManager.OnUserUpdate += OnUserUpdate;
        }
    }

    private void OnDestroy()
    {
        DiscordManager.OnUserUpdate -= OnUserUpdate;
    }

    private void OnUserUpdate(DiscordManager.UserCustom obj)
    {
        // Updates are ignored until the saved link flag is set. The subscription then stays in
        // place, so a later update can still fill the panel.
        if (!OptionManager.GameDataLoaded.IsDiscordLinked)
        {
            return;
        }

        LinkButton.interactable = false;
        // After one accepted update the handler unsubscribes, so later updates do not fetch the
        // avatar again.
        DiscordManager.OnUserUpdate -= OnUserUpdate;


        StartCoroutine(UpdatePlayerAvatar(DiscordManager.GetAvatarLink(obj.Id, obj.Avatar)));
        PlayerName.text = obj.Username;


        LoadingDiv.SetActive(false);
        LinkAccountDiv.SetActive(false);
        PlayerDiv.SetActive(true);
    }

    private IEnumerator UpdatePlayerAvatar(string avatarURL)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(avatarURL);

        // The coroutine waits here until the request completes. A failure only logs the error and
        // leaves the avatar hidden.
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(www);
            // The sprite covers the whole texture with a centered pivot.
            PlayerAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
            PlayerAvatar.color = PlayerAvatar.color.SetAlpha(1f);
        }

        www.Dispose();
    }

    public void OpenDiscordLink()
    {
        Application.OpenURL("https://community.example/discord");
    }

    public void LinkAccount()
    {
        TryLogInDiscord();
    }

    public void TryLogInDiscord()
    {
        // A repeat call while authentication is pending is ignored.
        if(_isTryingToLogInDiscord)
        {
            Debug.Log("Already trying to log in discord, chill!", gameObject);
            return;
        }

        // The flag is set before authentication because OnUserUpdate, called from the success
        // handler, returns early without it.
        OptionManager.GameDataLoaded.IsDiscordLinked = true;
        OptionManager.SaveGameData();

        _isTryingToLogInDiscord = true;
        LinkButton.interactable = false;

        LoadingDiv.SetActive(true);
        PlayerDiv.SetActive(false);

        DiscordManager.OnAuthSuccess += OnDiscordLoginSuccess;
        DiscordManager.OnAuthFail += OnDiscordLoginFail;

        DiscordManager.Instance.TryAuthentificate();
    }

    private void OnDiscordLoginSuccess(string result)
    {
        DiscordManager.OnAuthSuccess -= OnDiscordLoginSuccess;
        DiscordManager.OnAuthFail -= OnDiscordLoginFail;
        LinkButton.interactable = false;
        Debug.Log("Success auth discord");

        _isTryingToLogInDiscord = false;

        LoadingDiv.SetActive(false);
        PlayerDiv.SetActive(true);
        LinkAccountDiv.SetActive(false);

        // This fills in the player name and avatar through the same path used for user updates.
        OnUserUpdate(DiscordManager.CurrentUser);
    }

    private void OnDiscordLoginFail(string result)
    {
        DiscordManager.OnAuthFail -= OnDiscordLoginFail;
        DiscordManager.OnAuthSuccess -= OnDiscordLoginSuccess;
        Debug.LogWarning("Failed auth discord => " + result);

        LinkButton.interactable = true;
        _isTryingToLogInDiscord = false;

        LoadingDiv.SetActive(false);
        PlayerDiv.SetActive(false);
        // The link prompt comes back only if DiscordManager is ready.
        LinkAccountDiv.SetActive(DiscordManager.IsReady);
    }
}
