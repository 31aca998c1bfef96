/*
 * Shows one tab of ranked times fetched through BrainCloudManager, as a global or country board
 * for a level or for the active marathon. A load starts from a level ID or a shortcode and passes
 * through LoadLeaderboardFromShortcode, which is guarded by _isLoaded and _isLoading. It then
 * fetches the player's own spot, then the top list, and spawns LeaderboardEntry rows one at a time
 * in a coroutine. OnLeaderboardFinishedLoading then raises OnLeaderboardLoaded and sets the
 * animator's IsLoaded flag. The last requested shortcode and level ID are kept so a BrainCloud
 * ready event can restart the load. A loaded tab only re-raises its event until
 * ClearLeaderboardContainer resets the flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Only Country takes its own branch in GetLeaderboardShortCode; Global and Friends both
    /// resolve to the global shortcode.
    /// </summary>
    public enum LeaderboardType { Global, Country, Friends }

    /// <summary>
    /// Raised with this instance when a load completes or fails. It is also raised again when a
    /// load is requested on a tab that is already loaded.
    /// </summary>
    public System.Action<Leaderboard> OnLeaderboardLoaded;
    public System.Action LeaderboardInitComplete;

    public LeaderboardEntry EntryPrefab;
    [Space]
    public Transform EntryContainer;
    public ScrollRect TargetScrollRect;

    public GameObject OwnTimeContainer;
    public Selectable ParentSelectable;
    public GameObject InternetConnectObject;
    public Selectable OnLeftSelectableDefault;

    [Space]
    public LeaderboardType LeaderboardRequestType = LeaderboardType.Global;

    /// <summary>
    /// Rows spawned by the current load, in rank order. UpdateNavigation links them in this order,
    /// and ClearLeaderboardContainer empties the list.
    /// </summary>
    [HideInInspector] public List<LeaderboardEntry> LoadedEntries = new List<LeaderboardEntry>();
    private Animator _animator;
    /// <summary>
    /// _isLoading blocks overlapping requests while BrainCloud calls are in flight. _isLoaded makes
    /// later requests re-raise OnLeaderboardLoaded instead of fetching again. Both are reset by
    /// ClearLeaderboardContainer, RetryLoadLastLeaderboard and OnDestroy.
    /// </summary>
    private bool _isLoaded = false, _isLoading = false;
    /// <summary>
    /// Read from the animator, so it follows Open and Close. DisplayEntriesOverTimeBC waits on it
    /// before spawning each row.
    /// </summary>
    public bool IsOpen => _animator.GetBool("IsOpen");
    /// <summary>
    /// The last shortcode and level ID requested, kept so RetryLoadLastLeaderboard can repeat the
    /// request once BrainCloud reports ready.
    /// </summary>
    private string _leaderboardToLoad;
    private string _levelIDToLoad;
    #endregion

    #region Loops
    /// <summary>
    /// Get the appropriate shortcode for a leaderboard using the assigned leaderboardrequesttype
    /// </summary>
    /// <param name="levelUniqueId"></param>
    public string GetLeaderboardShortCode(string levelUniqueId)
    {
        //Globals
        if (!BrainCloudManager.IsReady) return "";

        // Picks the shortcode from two switches, board type and marathon state. During a marathon,
        // the level ID is ignored and the marathon seed selects the board.
        if(LeaderboardRequestType == LeaderboardType.Country)
        {
            if (!MarathonManager.MARATHON_ACTIVE)
            {
                return BrainCloudManager.GetLBCountryCode(levelUniqueId);
            }
            else
            {
                return BrainCloudManager.GetMarathonCountryLB_Code(MarathonManager.MarathonSeed);
            }
        }
        else
        {
            if (!MarathonManager.MARATHON_ACTIVE)
            {
                return BrainCloudManager.GetLBGlobalCode(levelUniqueId);
            }
            else
            {
                return BrainCloudManager.GetMarathonGlobalLB_Code(MarathonManager.MarathonSeed);
            }
        }
    }

    private void Start()
    {
        _animator = GetComponent<Animator>();

        // Unsubscribed in OnDestroy, so a destroyed tab is not called on later ready changes.
        BrainCloudManager.OnReadyUpdated += OnGameSparksReadyChange;

        OwnTimeContainer.SetActive(false);

        TestInternetConnection();
    }
    private void TestInternetConnection()
    {
        InternetConnectObject.SetActive(false);
    }

    /// <summary>
    /// Open and test connection
    /// </summary>
    public void Open()
    {
        TestInternetConnection();
        _animator.SetBool("IsOpen", true);
    }
    /// <summary>
    /// Close
    /// </summary>
    public void Close()
    {
        // Close can arrive from LeaderboardContainer before this component's Start has run, so the
        // animator is fetched here if it is still missing.
        if (_animator == null) _animator = GetComponent<Animator>();
        _animator.SetBool("IsOpen", false);
    }
    /// <summary>
    /// Retry connection
    /// </summary>
    public void TryConnectGameSparks()
    {
    }

    /// <summary>
    /// Called when GS is connected/disconnected.
    /// </summary>
    /// <param name="isReady"></param>
    private void OnGameSparksReadyChange(bool isReady)
    {
        TestInternetConnection();

        // When BrainCloud drops, nothing is reset. The stored shortcode or level ID stays so the
        // next ready event can retry.
        if (!isReady)
        {
            Debug.Log("GameSpark is not ready, leaderboard keeps waiting");
            return;
        }

        RetryLoadLastLeaderboard();
    }
    private void RetryLoadLastLeaderboard()
    {
        // A stored shortcode wins over a stored level ID. _isLoading is cleared first because a
        // load cut off by a disconnect would otherwise block the retry at the guard.
        if (string.IsNullOrWhiteSpace(_leaderboardToLoad))
        {
            if (string.IsNullOrWhiteSpace(_levelIDToLoad))
            {
                Debug.LogWarning($"No previous leaderboard loaded for leaderboard type => {LeaderboardRequestType}, call LoadLeaderboard() first.");
                return;
            }

            _isLoading = false;
            LoadLeaderboardFromLevel(_levelIDToLoad);
        }
        else
        {
            _isLoading = false;
            LoadLeaderboardFromShortcode(_leaderboardToLoad);
        }
    }

    /// <summary>
    /// Load using level ID
    /// </summary>
    /// <param name="levelUniqueID"></param>
    public void LoadLeaderboardFromLevel(string levelUniqueID)
    {
        _levelIDToLoad = levelUniqueID;
        // The level ID is stored before the shortcode is resolved, so a retry can resolve the
        // shortcode again. This matters if the shortcode was empty because BrainCloud was not
        // ready.
        LoadLeaderboardFromShortcode(GetLeaderboardShortCode(levelUniqueID));
    }
    /// <summary>
    /// Load using shortcode
    /// </summary>
    /// <param name="shortCode"></param>
    public void LoadLeaderboardFromShortcode(string shortCode)
    {
        //If finished, 
        if (_isLoaded)
        {
            // Once a board has loaded, any later request returns the already shown rows, even for
            // a different shortcode, until ClearLeaderboardContainer runs.
            OnLeaderboardLoaded?.Invoke(this);
            return;
        }

        //Stop to avoid multiple commands
        if (_isLoading) return;

        // The shortcode is stored only after both guards pass, so an ignored request does not
        // replace the one a retry will repeat.
        _leaderboardToLoad = shortCode;

        if (!BrainCloudManager.IsReady)
        {
            Debug.Log("User isn't connected to Braincloud");
            // When offline, the animator leaves its loading state but _isLoaded stays false, so
            // the next ready event can still load the board.
            _animator.SetBool("IsLoaded", true);
            return;
        }
        else
        {
            _animator.SetBool("IsLoaded", false);
        }

        _isLoading = true;

        // Players ranked above 30 get a separate own-time row under the list. Players ranked 30 or
        // better are expected to appear in the top list.
        int minToShowBottom = 30;
        DisplayTargetLeaderboard(shortCode, minToShowBottom);
    }

    private void DisplayTargetLeaderboard(string leaderboardShortCode, int rankMinToDisplayBottomRank = 30)
    {
        // Zero means no own rank was received. The scroll step after the rows spawn treats zero as
        // nothing to scroll to.
        int playerRank = 0;

        //Get self rank
        GetSelfSpotOnLeaderboard(leaderboardShortCode, (BrainCloudManager.BCLeaderboardEntry ownEntry) =>
        {
            playerRank = ownEntry.rank;

            //If rank is less than 30, we are already displaying in the main lb, no need to display twice.
            if (playerRank > rankMinToDisplayBottomRank)
            {
                OwnTimeContainer.SetActive(true);
                OwnTimeContainer.GetComponentInChildren<LeaderboardEntry>(true)
                ?.Init(ownEntry.rank, null, ownEntry.playerName, FloatExtensions.ToTimerString(ownEntry.score), ownEntry.country, ownEntry.replayURL);
                Debug.Log("Owntime has been init");
            }

            //Display top X
            BrainCloudManager.GetLeaderboardTopX(leaderboardShortCode, EntriesFound);
            void EntriesFound(List<BrainCloudManager.BCLeaderboardEntry> entryList)
            {
                StartCoroutine(
                    DisplayEntriesOverTimeBC(
                    entriesFound: entryList,
                    callback: () =>
                    {
                        if (TargetScrollRect != null)
                        {
                            // Scrolls toward the player's row by position. For rank 5 among 30
                            // spawned children, the value is 1 − 5/30 ≈ 0.83, where 1 is the top.
                            // Max(1, …) avoids dividing by zero when the container is empty.
                            if (playerRank != 0 && playerRank <= rankMinToDisplayBottomRank)
                            {
                                //Select self if exist between 0 and require rank
                                TargetScrollRect.verticalScrollbar.value = Mathf.Clamp01(1 - ((float)playerRank / Mathf.Max(1, EntryContainer.childCount)));
                            }
                            else
                            {
                                //Select first if we don't have a time to show
                                TargetScrollRect.verticalScrollbar.value = 1.0f;
                            }
                        }

                        OnLeaderboardFinishedLoading();
                    }
                    ));
            }
        },
        failedCallback: () =>
        {
            // A failed own-spot request still finishes the load, so _isLoading does not stay set
            // and the animator leaves its loading state.
            Debug.Log("Failed to retrieve own time for leaderboard");
            OnLeaderboardFinishedLoading();
        });
    }

    private void DisplayFriendsOnly(string levelUniqueID)
    {
    }


    /// <summary>
    /// Load self spot
    /// </summary>
    /// <param name="leaderboardShortCode"></param>
    /// <param name="successCallback"></param>
    /// <param name="failedCallback"></param>
    private void GetSelfSpotOnLeaderboard(string leaderboardShortCode, System.Action<BrainCloudManager.BCLeaderboardEntry> successCallback, System.Action failedCallback)
    {
        BrainCloudManager.GetLBOwnSpot(leaderboardShortCode, successCallback, failedCallback);
    }

    /// <summary>
    /// List over entries found, with delay between each entry, it's used to make animation
    /// </summary>
    /// <param name="entriesFound"></param>
    /// <param name="callback"></param>
    private IEnumerator DisplayEntriesOverTimeBC(List<BrainCloudManager.BCLeaderboardEntry> entriesFound, Action callback)
    {
        foreach (BrainCloudManager.BCLeaderboardEntry leaderboardData in entriesFound)
        {
            // Rows spawn only while the tab is open. A closed tab pauses here with its load still
            // marked in progress.
            yield return new WaitUntil(() => IsOpen);

            //None are loading yet, reserve its position and colors during the load.
            var newEntry = Instantiate(EntryPrefab.gameObject, EntryContainer).GetComponent<LeaderboardEntry>();
            newEntry.Init(leaderboardData.rank, null, leaderboardData.playerName, FloatExtensions.ToTimerString(leaderboardData.score), leaderboardData.country, leaderboardData.replayURL);
            // The player's own row is found by matching player IDs and gets a highlighted
            // background.
            newEntry.SetOwnBackgroundActive(leaderboardData.playerId == BrainCloudManager.PlayerID);
            LoadedEntries.Add(newEntry);

            // Uses real time so the staggered reveal also runs while the time scale is zero.
            yield return new WaitForSecondsRealtime(0.01f);
        }

        // Navigation is rebuilt once, after every row exists, and before the callback marks the
        // load finished.
        UpdateNavigation();

        callback();
    }

    /// <summary>
    /// Leaderboard has finished to load, update controllers.
    /// </summary>
    public void OnLeaderboardFinishedLoading()
    {
        OnLeaderboardLoaded?.Invoke(this);

        _animator.SetBool("IsLoaded", true);
        _isLoaded = true;
        _isLoading = false;
    }

    /// <summary>
    /// Clear every child of entryContainer from its LeaderboardEntry script
    /// </summary>
    public void ClearLeaderboardContainer()
    {
        // Includes inactive children, so rows hidden by the animator are destroyed too.
        var entries = GetComponentsInChildren<LeaderboardEntry>(true);

        for (int i = 0; i < entries.Length; i++)
        {
            Destroy(entries[i].gameObject);
        }

        LoadedEntries.Clear();

        _animator.SetBool("IsLoaded", false);
        _isLoaded = false;
        _isLoading = false;

        // Stops a reveal coroutine still in progress, so its callback cannot later mark the
        // freshly cleared tab as loaded.
        StopAllCoroutines();
    }

    public void UpdateNavigation()
    {
        // When offline, the parent's navigation leads to the selectable inside the connection
        // object instead of the list.
        if (!BrainCloudManager.TestInternetCo())
        {
            ParentSelectable.MakeNav(null, InternetConnectObject.GetComponentInChildren<Selectable>());
            return;
        }

        //Handle up and down for first entry
        if (LoadedEntries.Count != 0)
        {
            ParentSelectable.MakeNav(null, LoadedEntries.First().ButtonSelf, OnLeftSelectableDefault);
        }

        //Only up and down navigation is necessary
        for (int i = 0; i < LoadedEntries.Count; i++)
        {
            // Builds a chain: each row's first target is the previous row and its second is the
            // next row. Both ends loop back to ParentSelectable, and OnLeftSelectableDefault is
            // each row's third target.
            LoadedEntries[i].ButtonSelf.MakeNav(i == 0 ? ParentSelectable : LoadedEntries[i - 1].ButtonSelf,
                i == LoadedEntries.Count - 1 ? ParentSelectable : LoadedEntries[i + 1].ButtonSelf, OnLeftSelectableDefault);
        }
    }
    private void OnDestroy()
    {
        _isLoaded = _isLoading = false;
        BrainCloudManager.OnReadyUpdated -= OnGameSparksReadyChange;
    }
    #endregion
}
