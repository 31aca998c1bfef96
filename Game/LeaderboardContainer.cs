/*
 * Drives the leaderboard panel shown around a level. It displays global, country and friend rank
 * numbers, animates rank gains with counting text and sound, and switches between the child
 * Leaderboard tabs. Ranks arrive two ways: BrainCloudManager.OnHighScoreEvent after a new score,
 * which computes a gain, and ForceUpdateLeaderboardRanks, which refetches ranks on a
 * LevelManager-hosted coroutine with no gain. The Update*Rank methods write changed ranks back
 * into either the level's serialized data or the active marathon's data, then start
 * DisplayRankGainOverTime. _targetLevelData is shared by these paths and also decides which level
 * OpenTargetLeaderboard loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using TMPro;
using GameSparks.Core;
using UnityEngine.UI;
using UnityEngine.Events;
using FMOD.Studio;

public class LeaderboardContainer : MonoBehaviour
{
    #region Variables
    [Header("Refs")]
    public Selectable OnConnectionChangeSelectable;

    [Header("Global")]
    public TextMeshProUGUI GlobalMaxRank;
    public TextMeshProUGUI GlobalRank;
    public TextMeshProUGUI GlobalRankGain;
    public TextMeshProUGUI GlobalRankGainNegative;
    public Toggle GlobalToggle;
    public Leaderboard GlobalLeaderboard;

    [Header("Country")]
    public Image CountryFlag;
    public TextMeshProUGUI CountryMaxRank;
    public TextMeshProUGUI CountryRank;
    public TextMeshProUGUI CountryRankGain;
    public TextMeshProUGUI CountryRankGainNegative;
    public Leaderboard CountryLeaderboard;

    [Header("Friends")]
    public TextMeshProUGUI FriendMaxRank;
    public TextMeshProUGUI FriendRank;
    public TextMeshProUGUI FriendRankGain;
    public TextMeshProUGUI FriendRankGainNegative;

    [FMODUnity.EventRef]
    public string RankGainEvent = "event:/SFX/Menu/sfx_menu_victory_score";
    /// <summary>
    /// Length of the rank-gain count animation, in unscaled seconds.
    /// </summary>
    private float _timeToDisplayRankGain = 0.7f;

    [Space]
    public UnityEvent OnMaximize;
    public UnityEvent OnMinimizeOrClose;
    #endregion

    #region Loops
    /// <summary>
    /// Cached child tabs, including inactive ones. They are closed together whenever one tab opens.
    /// </summary>
    private Leaderboard[] _leaderboardChildren;
    private Animator _animator;
    /// <summary>
    /// The level whose ranks are shown. It is set by the high-score event or by a forced update and
    /// falls back to LevelManager's level when empty.
    /// </summary>
    private LevelData _targetLevelData;
    private MarathonSerializedData _targetMarathonData;
    /// <summary>
    /// One coroutine handle per rank kind, so a new gain stops the previous animation of the same
    /// kind. Only the global handle is nulled when its animation ends.
    /// </summary>
    private Coroutine _globalRankGainCoroutine;
    private Coroutine _countryRankGainCoroutine;
    private Coroutine _friendRankGainCoroutine;
    private bool _isOpen = false;
    /// <summary>
    /// Runs on LevelManager.Instance rather than on this component, so it is stopped through
    /// LevelManager here and in OnDestroy.
    /// </summary>
    private Coroutine _rankUpdateCoroutine;

    private void Awake()
    {
        Init();

        BrainCloudManager.OnReadyUpdated += HandleConnectionChange;
    }
    private void Init()
    {
        // Without GameManager, Init returns before the animator and tabs are cached. Later calls
        // that use them depend on Init having succeeded.
        if (!GameManager.IsInstantiated)
        {
            Debug.Log("GameManager not found for leaderboard display.");
            return;
        }

        _animator = GetComponent<Animator>();
        _leaderboardChildren = GetComponentsInChildren<Leaderboard>(true);

        // Removing the listener before adding it keeps one subscription even if Init runs more
        // than once.
        BrainCloudManager.OnHighScoreEvent -= HighScoreListener;
        BrainCloudManager.OnHighScoreEvent += HighScoreListener;

        Minimize();

        // Dashes stand in until a rank arrives, because the Update*Rank methods leave the text
        // untouched when rank or max is zero.
        CountryMaxRank.text = CountryRank.text = GlobalMaxRank.text = GlobalRank.text = "-";
    }
    public void ForceUpdateLeaderboardRanks(bool overrideHighScore = true)
    {
        //Check connection
        BrainCloudManager.TestInternetCo();

        //Avoid multiple requests, stop last request and just use the last value
        if (_rankUpdateCoroutine != null && LevelManager.Instance != null) LevelManager.Instance.StopCoroutine(_rankUpdateCoroutine);

        // When false, the refresh is skipped while a global gain animation runs. This keeps the
        // animated numbers from being overwritten; the handle is cleared when that animation ends.
        if (overrideHighScore)
        {
            _rankUpdateCoroutine = LevelManager.Instance.StartCoroutine(WaitForBraincloudBeforeUpdate());
        }
        else
        {
            //If no rank gain is playing, just update the rank
            if (_globalRankGainCoroutine == null) _rankUpdateCoroutine = LevelManager.Instance.StartCoroutine(WaitForBraincloudBeforeUpdate());
        }
    }
    private IEnumerator WaitForBraincloudBeforeUpdate()
    {
        //Waiting for manager
        yield return new WaitForManager<BrainCloudManager>();
        // Waits first for the manager to exist, then for BrainCloud to be ready, before any rank
        // request is sent.
        yield return new WaitUntil(() => BrainCloudManager.IsReady);

        //User number doesn't reset every time
        yield return new WaitForSecondsRealtime(0.5f);

        Debug.Log("loading leaderboard => " + name);

        bool updateFinished = false;

        if (MarathonManager.MARATHON_ACTIVE)
        {
            var marathonData = MarathonManager.GetActiveMarathonData();

            marathonData.UpdateLeaderboardRank(() => { updateFinished = true; });

            // The rank update reports completion only through its callback, so the coroutine polls
            // a local flag set by that callback.
            yield return new WaitUntil(() => updateFinished);

            //Update ranks and avoid false rank gain if failed to load true time
            UpdateCountryRank(marathonData.LeaderboardRanks.Country_Rank, marathonData.LeaderboardRanks.Country_Max, 0);
            UpdateGlobalRank(marathonData.LeaderboardRanks.Global_Rank, marathonData.LeaderboardRanks.Global_Max, 0);
        }
        else
        {
            _targetLevelData = LevelManager.Instance.LevelDataSO.SerializedData;

            //Update ranks and avoid false rank gain if failed to load true time
            _targetLevelData.UpdateLeaderboardRank(() => { updateFinished = true; });

            yield return new WaitUntil(() => updateFinished);

            UpdateCountryRank(_targetLevelData.LB_Rank_country, _targetLevelData.LB_maxRank_country, 0);
            UpdateGlobalRank(_targetLevelData.LB_rank_global, _targetLevelData.LB_maxRank_global, 0);

            // The level branch saves the refreshed ranks here because the zero-gain Update*Rank
            // calls do not save.
            SaveLoadManager.SaveLevelData(_targetLevelData);
        }
    }

    public void Open() => SetActive(true);
    public void Close() => SetActive(false);
    public void SetActive(bool state)
    {
        _isOpen = state;
        // _isOpen is also read by HandleConnectionChange to decide whether to restore focus.
        _animator.SetBool("MainOpen", state);
    }
    private void HighScoreListener(BrainCloudManager.LevelRankStruct newRanks)
    {
        string idToFind = newRanks.levelID;

        _targetLevelData = GameManager.Instance.LevelPack.GetLevelFromID(idToFind)?.SerializedData;

        if (_targetLevelData == null) return;

        // Gain is the old rank minus the new rank, so climbing from 23 to 19 gives +4. With no
        // stored rank (0), the gain counts from the bottom of the board, so rank 19 of 24 gives
        // +5.
        int gainCountry = _targetLevelData.LB_Rank_country == 0 ? newRanks.country.max_rank - newRanks.country.rank : _targetLevelData.LB_Rank_country - newRanks.country.rank;
        int gainGlobal = _targetLevelData.LB_rank_global == 0 ? newRanks.global.max_rank - newRanks.global.rank : _targetLevelData.LB_rank_global - newRanks.global.rank;

        //US | 19 (- 23) | 24
        UpdateCountryRank(newRanks.country.rank, newRanks.country.max_rank, gainCountry);

        //12 (- 86) | 98
        UpdateGlobalRank(newRanks.global.rank, newRanks.global.max_rank, gainGlobal);

        // The score is scaled down by 1000, so 45230 becomes 45.23, to compare with the stored
        // BestTime.
        float bestTime = newRanks.global.score / 1000.0f;

        //Avoid issue when serverTime is update after player press retry then instant win on the same run.
        if (_targetLevelData.BestTime != 0)
        {
            //If we got a best time, keep the fastest one
            bestTime = Mathf.Min(bestTime, _targetLevelData.BestTime);
        }

        if (!MarathonManager.MARATHON_ACTIVE)
            _targetLevelData.BestTime = bestTime;

        // A top-three global finish on a board with at least ten entries triggers a message
        // through DiscordManager, except in the editor. A zero bestTime falls back to the stored
        // time.
        if (newRanks.global.rank <= 3 && newRanks.global.max_rank >= 10)
        {
            if (!Application.isEditor)
            {
                SO_Level levelToSend = GameManager.Instance.LevelPack.GetLevelFromID(idToFind);
                DiscordManager.Instance.TrySendTopMessage(levelToSend, bestTime == 0 ? _targetLevelData.BestTime : bestTime, newRanks.global.rank);
            }
        }

        // During a marathon, the level's best time and save file are left unchanged.
        if (!MarathonManager.MARATHON_ACTIVE)
            SaveLoadManager.SaveLevelData(_targetLevelData);
    }

    public void UpdateCountryRank(int rank, int max, int gain)
    {
        // On a board with one entry there is nothing to climb past, so no gain is shown.
        if (max == 1) gain = 0;

        // The flag is updated before the zero-rank check, so it reflects the connection even when
        // no rank is displayed. Offline, it is faded out instantly.
        if (BrainCloudManager.IsInstantiated)
        {
            if (BrainCloudManager.IsReady)
            {
                SetMinimizedFlag(BrainCloudManager.PlayerCountry);
            }
            else //No access to brain cloud
            {
                CountryFlag.CrossFadeAlpha(0, 0, true);
            }
        }
        else
        {
            CountryFlag.CrossFadeAlpha(0, 0, true);
        }

        if (rank == 0 || max == 0) return;

        // Ranks are persisted only when they changed. During a marathon they go to the marathon
        // data; otherwise they go to the level data, which is saved at once.
        if (gain != 0)
        {
            if (MarathonManager.MARATHON_ACTIVE)
            {
                MarathonManager.GetActiveMarathonData().LeaderboardRanks.UpdateCountry(rank, max);
            }
            else
            {
                if (_targetLevelData != null)
                {
                    _targetLevelData.LB_maxRank_country = max;
                    _targetLevelData.LB_Rank_country = rank;
                    _targetLevelData.Save();
                }
            }
        }

        CountryMaxRank.text = max.ToString();
        CountryRank.text = rank.ToString();
        CountryRankGainNegative.text = CountryRankGain.text = "";

        if (gain != 0)
        {
            if (_countryRankGainCoroutine != null) StopCoroutine(_countryRankGainCoroutine);
            // A positive gain uses the normal gain text and a negative gain uses the negative one.
            // Both were emptied just above, so only one shows.
            _countryRankGainCoroutine = StartCoroutine(DisplayRankGainOverTime(gain > 0 ? CountryRankGain : CountryRankGainNegative, CountryRank, rank, gain));
        }
    }
    public void UpdateGlobalRank(int rank, int max, int gain)
    {
        if (max == 1) gain = 0;

        if (rank == 0 || max == 0) return;

        if (gain != 0)
        {
            if (MarathonManager.MARATHON_ACTIVE)
            {
                MarathonManager.GetActiveMarathonData().LeaderboardRanks.UpdateGlobal(rank, max);
            }
            else
            {
                if (_targetLevelData != null)
                {
                    _targetLevelData.LB_maxRank_global = max;
                    _targetLevelData.LB_rank_global = rank;
                    _targetLevelData.Save();
                }
            }
        }

        GlobalMaxRank.text = max.ToString();
        GlobalRank.text = rank.ToString();
        GlobalRankGainNegative.text = GlobalRankGain.text = "";

        if (gain != 0)
        {
            if (_globalRankGainCoroutine != null) StopCoroutine(_globalRankGainCoroutine);
            _globalRankGainCoroutine = StartCoroutine(DisplayRankGainOverTime(gain > 0 ? GlobalRankGain : GlobalRankGainNegative, GlobalRank, rank, gain));
        }
    }
    public void UpdateFriendRank(int rank, int max, int gain)
    {
        if (max == 1) gain = 0;

        if (rank == 0 || max == 0) return;

        // Friend ranks are stored only outside a marathon and only when they changed. Unlike the
        // country and global paths, the level data is not saved here.
        if (_targetLevelData != null && gain != 0 && !MarathonManager.MARATHON_ACTIVE)
        {
            _targetLevelData.LB_maxRank_friend = max;
            _targetLevelData.LB_Rank_friend = rank;
        }

        FriendMaxRank.text = max.ToString();
        FriendRank.text = rank.ToString();
        FriendRankGainNegative.text = FriendRankGain.text = "";

        if (gain != 0)
        {
            if (_friendRankGainCoroutine != null) StopCoroutine(_friendRankGainCoroutine);
            _friendRankGainCoroutine = StartCoroutine(DisplayRankGainOverTime(gain > 0 ? FriendRankGain : FriendRankGainNegative, FriendRank, rank, gain));
        }
    }
    private IEnumerator DisplayRankGainOverTime(TextMeshProUGUI targetGainText, TextMeshProUGUI targetRankText, int rank, int gain)
    {
        // The rank first shows its old value, the new rank plus the gain, and holds it until the
        // animator's RankGain parameter is set.
        targetRankText.text = (rank + gain).ToString();

        yield return new WaitUntil(() => _animator.GetBool("RankGain"));

        int rankGainStepCount = 25; //How many times sound is played
        // Spreads about 25 sounds over the count. A gain of 100 gives one sound every 4 ranks.
        // Gains under 25, and negative gains, clamp to one sound per rank.
        float rankGainTriggerStep = Mathf.Max(1f, (float)gain / rankGainStepCount); //One sound is played every X rank gain
        int lastRankSoundTrigger = 0;

        EventInstance instance;
        int textValue = 0;

        for (float eT = 0; eT < _timeToDisplayRankGain; eT += Time.unscaledDeltaTime)
        {
            // The displayed gain counts from 0 up to |gain| as time passes, while the rank text
            // counts from the old rank back down to the new one.
            textValue = Mathf.Abs((int)Mathf.Lerp(0, gain, eT / _timeToDisplayRankGain));

            if (textValue >= lastRankSoundTrigger + rankGainTriggerStep)
            {
                lastRankSoundTrigger = textValue;
                instance = RuntimeManager.CreateInstance(RankGainEvent);
                // The score parameter is the step index reached, about 0 to 25.
                instance.setParameterByName("score", textValue / rankGainTriggerStep);
                instance.start();
                instance.release();
            }

            targetGainText.text = (gain >= 0 ? "+ " : "- ") + textValue;
            targetRankText.text = (rank + (int)Mathf.Lerp(gain, 0, eT / _timeToDisplayRankGain)).ToString();
            yield return null;
        }

        // After the loop, the exact final values are written, because the last frame usually stops
        // short of the end of the interpolation.
        targetRankText.text = rank.ToString();
        targetGainText.text = (gain >= 0 ? "+ " : "- ") + Mathf.Abs(gain);

        // Only the global handle is cleared. ForceUpdateLeaderboardRanks checks that handle to
        // know whether a gain animation is still playing.
        if (targetRankText == GlobalRank) _globalRankGainCoroutine = null;
    }
    public void Maximize()
    {
        _animator.SetBool("IsMinimized", false);

        //For each to try
        GlobalToggle.isOn = false;
        // Turning the toggle off and back on makes isOn change even if it was already on, so its
        // value-change listeners run. The direct call below then opens the global tab either way.
        GlobalToggle.isOn = true;
        OnToggleGlobalChange(true);

        OnMaximize?.Invoke();
    }
    public void Minimize()
    {
        _animator.SetBool("IsMinimized", true);

        OnMinimizeOrClose?.Invoke();
    }
    public void OnToggleGlobalChange(bool value)
    {
        if (value)
            OpenTargetLeaderboard(GlobalLeaderboard);
    }
    public void OnToggleCountryChange(bool value)
    {
        if (value) OpenTargetLeaderboard(CountryLeaderboard);
    }
    public void OpenTargetLeaderboard(Leaderboard targetLB)
    {
        //Stop showing every tab
        for (int i = 0; i < _leaderboardChildren.Length; i++)
        {
            _leaderboardChildren[i].Close();
        }

        targetLB.Open();

        // Prefers the level from the last rank update and otherwise uses LevelManager's current
        // level. During a marathon, the level is not used and the marathon seed picks the board.
        string levelUniqueID = (string.IsNullOrWhiteSpace(_targetLevelData?.LevelUniqueID)) ? LevelManager.Instance?.LevelDataSO?.LevelUniqueID : _targetLevelData?.LevelUniqueID;

        if (MarathonManager.MARATHON_ACTIVE)
        {
            targetLB.LoadLeaderboardFromShortcode(targetLB.LeaderboardRequestType == Leaderboard.LeaderboardType.Country ? BrainCloudManager.GetMarathonCountryLB_Code(MarathonManager.MarathonSeed) : BrainCloudManager.GetMarathonGlobalLB_Code(MarathonManager.MarathonSeed));
        }
        else
        {
            targetLB.LoadLeaderboardFromLevel(levelUniqueID);
        }
    }
    public void ClearAllLeaderboards()
    {
        if (_leaderboardChildren == null) _leaderboardChildren = GetComponentsInChildren<Leaderboard>(true);

        for (int i = 0; i < _leaderboardChildren.Length; i++)
        {
            // Each tab is emptied and closed, so the next open fetches fresh data instead of
            // re-raising a cached load.
            _leaderboardChildren[i].ClearLeaderboardContainer();
            _leaderboardChildren[i].Close();
        }

        // Clears any pending RankGain trigger so it cannot start the next gain animation early.
        ResetTriggerRankGain();

        // Show minimized
        Minimize();

        //Remove rank gains
        CountryRankGainNegative.text = CountryRankGain.text = "";
    }

    public void TriggerRankGain() => _animator.SetTrigger("RankGain");
    public void ResetTriggerRankGain() => _animator.ResetTrigger("RankGain");
    public void SetMinimizedFlag(string countryKey)
    {
        // The sprite comes from the country key via CountriesFlags.LoadFlag.
        CountryFlag.sprite = CountriesFlags.LoadFlag(countryKey);
    }
    private void HandleConnectionChange(bool state)
    {
        // Reselects a known control after a connection change while the panel is open, since
        // Leaderboard.UpdateNavigation can change which controls exist.
        if(_isOpen) OnConnectionChangeSelectable?.Select();
    }
    private void OnApplicationFocus(bool focus)
    {
    }

    private void OnDestroy()
    {
        BrainCloudManager.OnHighScoreEvent -= HighScoreListener;
        BrainCloudManager.OnReadyUpdated -= HandleConnectionChange;
        // The refresh coroutine runs on LevelManager, so it would keep going after this object is
        // gone unless it is stopped here.
        if (_rankUpdateCoroutine != null && LevelManager.Instance != null) LevelManager.Instance.StopCoroutine(_rankUpdateCoroutine);
    }
    #endregion
}
