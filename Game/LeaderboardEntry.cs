/*
 * Fills one leaderboard row with rank, name, time and flag, and lets the player download and play
 * that row's replay. Init sizes the row by rank and stores the replay URL. OnClickAction then
 * steps through two states: the first click downloads the replay through SaveLoadManager, and once
 * ViewButton shows, the next click launches it. In convention mode, all replay buttons are hidden
 * and clicks do nothing.
 */
using BrainCloud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DiscordManager;

public class LeaderboardEntry : MonoBehaviour
{
    #region Variables
    [Space]
    public Button ButtonSelf;
    [SerializeField] TextMeshProUGUI Rank;
    [SerializeField] Image Icon;
    [SerializeField] TextMeshProUGUI PlayerName;
    [SerializeField] TextMeshProUGUI Time;
    [SerializeField] Image CountryFlag;
    [SerializeField] GameObject OwnTimeBackground;

    public GameObject DownloadButton;
    public GameObject Loading;
    public GameObject ViewButton;

    [HideInInspector]
    [System.Obsolete("Please use ReplayURL for clarity")]
    private string ReplayUploadID;
    private ReplayData ReplayLoaded;

    /// <summary>
    /// Row sizes paired by index with RankDelimiter, so the two arrays must have the same length.
    /// </summary>
    public Vector2[] RankSizeDelta = new Vector2[]
    {
        new Vector2(300f, 20f), //High
        new Vector2(300f, 14f), //Mid
        new Vector2(300f, 9f), //Low
    };
    /// <summary>
    /// Lowest rank of each size band. With these values, ranks 1–2 use the first size, ranks 3–5
    /// the second, and ranks 6 and up the third.
    /// </summary>
    public int[] RankDelimiter = new int[]
    {
        1,
        3,
        6,
    };
    public bool Resize = true;

    /// <summary>
    /// The same rank is written to both country and global fields in Init. LaunchReplay reads them
    /// for its top-three check.
    /// </summary>
    private int LB_Country_Rank, LB_Country_RankMax;
    private int LB_Global_Rank, LB_Global_RankMax;
    /// <summary>
    /// Set when a replay launches and never cleared in this class, so each row launches its replay
    /// only once.
    /// </summary>
    private bool _isLaunchingReplay = false;
    #endregion

    #region Loops        
    private string ReplayURL
    {
        get => ReplayUploadID;
        set => ReplayUploadID = value;
    }
    private void Awake()
    {
        Loading.SetActive(false);
        ViewButton.SetActive(false);

        SetOwnBackgroundActive(false);
    }
    public void Init(DevTime_SO targetDevTime)
    {
        DownloadButton.SetActive(false);
        ViewButton.SetActive(true);

        //Forcefully used dev time (Send time as a seconds value via GS first)
        Init(1, null, targetDevTime.PlayerName, FloatExtensions.ToTimerString(targetDevTime.TimeToBeat), null, "");
    }
    public void Init(int rank, Sprite icon, string playername, string time, string flagKey, string replayURL)
    {
        Rank.text = rank.ToString();
        LB_Global_Rank = LB_Country_Rank = rank;

        Icon.gameObject.SetActive(icon != null);
        Icon.sprite = icon;

        PlayerName.text = string.IsNullOrWhiteSpace(playername) ? "-" : playername;
        Time.text = time;

        var sprite = CountriesFlags.LoadFlag(flagKey);
        // The flag image is hidden when no sprite is found for the key.
        CountryFlag.gameObject.SetActive(sprite != null);

        CountryFlag.sprite = sprite;

        ReplayURL = replayURL;

        if (MainManager.CONVENTION_MODE)
        {
            DownloadButton.SetActive(false);
            Loading.SetActive(false);
            ViewButton.SetActive(false);
        }

        if (Resize)
            SetHeightBasedOfRank();
    }
    public void SetOwnBackgroundActive(bool active)
    {
        OwnTimeBackground.SetActive(active);
    }
    public void SetHeightBasedOfRank()
    {
        RectTransform rt = GetComponent<RectTransform>();
        
        int rank = 0;

        // Scans bands from the highest delimiter down and applies the first one the rank reaches.
        // Rank 4 matches delimiter 3 and gets the middle size. Rank 0, or text that does not
        // parse, leaves the size unchanged.
        for (int i = RankDelimiter.Length - 1; i >= 0; i--)
        {
            if (int.TryParse(Rank.text, out rank))
            {
                if (rank >= RankDelimiter[i])
                {
                    rt.sizeDelta = RankSizeDelta[i];
                    return;
                }
            }
        }
    }

    public void DownloadReplay()
    {
        if (string.IsNullOrWhiteSpace(ReplayURL))
        {
            Debug.LogError("No replay ID found for object => " + gameObject.name, gameObject);
            return;
        }

        Loading.SetActive(true);
        // The download button stays hidden while a download is pending, so repeated clicks cannot
        // start a second one. A failed download shows it again.
        DownloadButton.SetActive(false);

        SaveLoadManager.Instance.DownloadFileFromBC<ReplayData>(ReplayURL, OnDownloadResponse);
    }
    private void OnDownloadResponse(ReplayData dataReceived)
    {
        if (dataReceived != null)
        {
            ReplayLoaded = dataReceived;
            OnDownloadSuccess();
        }
        else
        {
            OnDownloadFailed();
        }
    }
    private void OnDownloadSuccess()
    {
        Loading.SetActive(false);
        ViewButton.SetActive(true);
    }
    private void OnDownloadFailed()
    {
        Loading?.SetActive(false);
        DownloadButton?.SetActive(true);
    }

    public void LaunchReplay()
    {
        if (_isLaunchingReplay) return;

        if (ReplayLoaded == null)
        {
            Debug.LogError("No replay loaded !");
            return;
        }

        //If replay is in top 3, update its status
        if (LB_Country_Rank <= 3 || LB_Global_Rank <= 3)
        {
            AchievementData.Instance.UpdateValue(DataKey_Stat.watch_top_3_replay, 1);
        }

        _isLaunchingReplay = true;
        //Launcher have priority and will override its own settings at startup from an awake call
        ReplayLoaded.LaunchReplay();
    }
    public void OnClickAction()
    {
        if (MainManager.CONVENTION_MODE) return;

        // A visible ViewButton means the replay was downloaded, so the click plays it. Otherwise
        // the click starts the download.
        if (ViewButton.gameObject.activeSelf)
        {
            LaunchReplay();
        }
        else
        {
            DownloadReplay();
        }
    }
    #endregion
}
