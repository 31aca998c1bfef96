/*
 * Shows the open marathon's best time and its global and country ranks, and runs the expanded
 * leaderboard view beside them. Ranks come either from a server request (RequestUpdate, answered
 * by the LevelRankStruct callback) or from locally stored MarathonSerializedData. Both paths build
 * a MarathonResultStruct and go through UpdateDetail and DisplayRank. Opening a leaderboard sets
 * the parent Animator's "Secondary IsOpen" bool, opens one board for the active div's seed and
 * points the play and leaderboard buttons' right navigation at it. Closing removes that link at
 * once and empties and closes both boards after a short real-time delay.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarathonDetail : MonoBehaviour
{
	public Animator ParentAnimator;
	public Button ButtonPlay;
	public Button ButtonLeaderboard;
	public TextMeshProUGUI LevelTime;

	[Header("Short Leaderboard")]
	public Image CountryFlag;
	public TextMeshProUGUI GlobalRank;
	public TextMeshProUGUI GlobalRankMax;
	public TextMeshProUGUI CountryRank;
	public TextMeshProUGUI CountryRankMax;

    [Header("Long Leaderboard")]
	public Leaderboard GlobalLeaderboard;
	public Leaderboard CountryLeaderboard;
	/// <summary>
	/// Lets OpenLeaderboard reopen whichever tab was shown last; it starts as the global board.
	/// </summary>
	private Leaderboard _lastLeaderboardOpened;
	private MarathonSerializedData _activeMarathonData;

	private MarathonPanel _parentPanel;

	void Awake()
	{
		_parentPanel = GetComponentInParent<MarathonPanel>();
		_lastLeaderboardOpened = GlobalLeaderboard;

        // When the manager is ready the country is already known; otherwise the flag is set when
        // OnPlayerCountryUpdated fires, and OnDestroy removes that handler.
        if (GenericSingleton<BrainCloudManager>.IsInstantiated && BrainCloudManager.IsReady)
        {
            SetMinimizedFlag(BrainCloudManager.PlayerCountry);
        }
        else
        {
            BrainCloudManager.OnPlayerCountryUpdated += SetMinimizedFlag;
        }
	}

	void OnDestroy()
	{
		BrainCloudManager.OnPlayerCountryUpdated -= SetMinimizedFlag;
	}

	public void SetMinimizedFlag(string countryKey)
	{
		CountryFlag.sprite = CountriesFlags.LoadFlag(countryKey);
	}

    #region LevelDetail Info
    public void RequestUpdate(string seed)
    {
        BrainCloudManager.GetLeaderboardRanks(BrainCloudManager.GetMarathonGlobalLB_Code(seed),
                                              BrainCloudManager.GetMarathonCountryLB_Code(seed),
                                              MarathonUpdateCallback);
    }

    private void MarathonUpdateCallback(BrainCloudManager.LevelRankStruct obj)
    {
        // The global score is divided by 1000 for the timer text, so 83500 becomes 83.5.
        MarathonResultStruct _testStruct = new MarathonResultStruct()
        {
            CountryRank = obj.country.rank,
            CountryRankMax = obj.country.max_rank,
            GlobalRank = obj.global.rank,
            GlobalRankMax = obj.global.max_rank,
            Time = obj.global.score / 1000f
        };

        UpdateDetail(_testStruct);
    }

    private void MarathonUpdateCallback(GameSparks.Api.Responses.LogEventResponse obj)
    {
        if (obj.HasErrors)
        {
            Debug.LogError("Error getting marathon update");
            Debug.LogError(obj.Errors.JSON);
            return;
        }
    }
    private void UpdateDetail(MarathonResultStruct marathonResult)
	{
		// A positive server time wins, then a positive local best time, then "-". A null
		// GetOpenMarathonData counts as 0.
		float _localTimer = _parentPanel.GetOpenMarathonData?.BestTime ?? 0;
		LevelTime.text = marathonResult.Time > 0 ? marathonResult.Time.ToTimerString() : _localTimer > 0 ? _localTimer.ToTimerString() : "-";

		DisplayRank(marathonResult);
	}

	private void DisplayRank(MarathonResultStruct marathonResult)
	{
		CountryRankMax.text = marathonResult.CountryRankMax.ToString();
		GlobalRankMax.text = marathonResult.GlobalRankMax.ToString();

		// A Time of 0 means no recorded run, so ranks show "-" while the max counts still show.
		CountryRank.text = marathonResult.Time > 0 ? marathonResult.CountryRank.ToString() : "-";
		GlobalRank.text = marathonResult.Time > 0 ? marathonResult.GlobalRank.ToString() : "-";
	}
    #endregion

    public void DisplayDetailsFromData(MarathonSerializedData data)
    {
        // When the div has no stored record, the displayed values stay as they were.
        if (data == null)
            return;

        MarathonResultStruct _giveData = new MarathonResultStruct()
        {
            CountryRank = data.LeaderboardRanks.Country_Rank,
            CountryRankMax = data.LeaderboardRanks.Country_Max,
            GlobalRank = data.LeaderboardRanks.Global_Rank,
            GlobalRankMax = data.LeaderboardRanks.Global_Max,
            Time = data.BestTime
        };

        UpdateDetail(_giveData);
    }

    #region Leaderboard
    public void OpenLeaderboard()
	{
        ParentAnimator.SetBool("Secondary IsOpen", true);
		OpenTargetLeaderboard(_lastLeaderboardOpened);
	}
	public void CloseLeaderboard()
	{
		ParentAnimator.SetBool("Secondary IsOpen", false);
		// The clear waits 0.3 s in real time, so a timeScale of 0 does not hold it. The right-hand
		// links are cleared immediately.
		StartCoroutine(DelayLeaderboardClear());

		ButtonPlay.MakeNav( ButtonPlay.navigation.selectOnUp,
							ButtonPlay.navigation.selectOnDown,
							ButtonPlay.navigation.selectOnLeft, null);
		ButtonLeaderboard.MakeNav(  ButtonLeaderboard.navigation.selectOnUp,
									ButtonLeaderboard.navigation.selectOnDown,
									ButtonLeaderboard.navigation.selectOnLeft, null);
	}

	IEnumerator DelayLeaderboardClear()
	{
        yield return new WaitForSecondsRealtime(0.3f);
        GlobalLeaderboard.ClearLeaderboardContainer();
        CountryLeaderboard.ClearLeaderboardContainer();

        GlobalLeaderboard.Close();
        CountryLeaderboard.Close();
    }

	/// <summary>
	/// Only the left link of both buttons changes; up, down and right are kept.
	/// </summary>
	public void UpdateNavigation(Selectable leftSelectable)
	{
		ButtonPlay.MakeNav( ButtonPlay.navigation.selectOnUp,
							ButtonPlay.navigation.selectOnDown,
							leftSelectable,
							ButtonPlay.navigation.selectOnRight);
		ButtonLeaderboard.MakeNav(  ButtonLeaderboard.navigation.selectOnUp,
									ButtonLeaderboard.navigation.selectOnDown,
									leftSelectable,
									ButtonLeaderboard.navigation.selectOnRight);
	}

	/// <summary>
	/// Toggle callbacks fire for both on and off, and only the toggle turning on acts, so a tab
	/// switch opens its board once.
	/// </summary>
	public void OnToggleGlobalChange(bool value)
	{
		if (!value)
			return;

		OpenTargetLeaderboard(GlobalLeaderboard);
	}
	public void OnToggleCountryChange(bool value)
	{
		if (!value)
			return;

		OpenTargetLeaderboard(CountryLeaderboard);
	}

	/// <summary>
	/// Both boards close first so only the target stays open. Data loads only when a div is active;
	/// a Country board gets the country shortcode and any other type gets the global one.
	/// </summary>
	public void OpenTargetLeaderboard(Leaderboard targetLB)
	{
		GlobalLeaderboard.Close();
		CountryLeaderboard.Close();
		targetLB.Open();

		if (_parentPanel.MarathonDivActive != null)
		{
			if (targetLB.LeaderboardRequestType == Leaderboard.LeaderboardType.Country)
				targetLB.LoadLeaderboardFromShortcode(BrainCloudManager.GetMarathonCountryLB_Code(_parentPanel.MarathonDivActive.MarathonSeed));
			else
				targetLB.LoadLeaderboardFromShortcode(BrainCloudManager.GetMarathonGlobalLB_Code(_parentPanel.MarathonDivActive.MarathonSeed));
		}

		ButtonPlay.MakeNav( ButtonPlay.navigation.selectOnUp,
							ButtonPlay.navigation.selectOnDown,
							ButtonPlay.navigation.selectOnLeft,
							targetLB.ParentSelectable);
		ButtonLeaderboard.MakeNav(  ButtonLeaderboard.navigation.selectOnUp,
									ButtonLeaderboard.navigation.selectOnDown,
									ButtonLeaderboard.navigation.selectOnLeft,
									targetLB.ParentSelectable);
		// Recorded so the next OpenLeaderboard reopens this same board.
		_lastLeaderboardOpened = targetLB;
	}
	#endregion

	private void DeactivateControls()
	{
		GetComponentInParent<GraphicRaycaster>().enabled = false;
	}

	/// <summary>
	/// Common shape for both rank sources; a Time of 0 means no result.
	/// </summary>
	public struct MarathonResultStruct
	{
		public float Time;
		public int CountryRank, CountryRankMax, GlobalRank, GlobalRankMax;
	}
}
