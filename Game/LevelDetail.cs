/*
 * Drives the level detail panel of the stage select. It fills the title, image, star icons, best
 * and target times and leaderboard ranks from one SO_Level, and opens or closes the panel and its
 * leaderboard view through bools and triggers on StageSelectAnimator. Callers set the level with
 * ChangeTargetLevel, which only refreshes ranks, and then show the rest with DisplayLevelData.
 * LoadLevel turns off the parent GraphicRaycaster and launches the level, first loading "Scene
 * Root" additively when no MainManager exists. Leaderboard toggles go through
 * OpenTargetLeaderboard, which remembers the board and points the Play and Leaderboard buttons'
 * right navigation at it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelDetail : MonoBehaviour
    {
        public Button ButtonPlay = default;
        public Button ButtonLeaderboard = default;
        public Animator StageSelectAnimator = default;
        public StringParser LevelTitle = default;
        public Image LevelImage = default;
        public TextMeshProUGUI LevelTime = default;
        public TextMeshProUGUI TargetTime = default;
        [Header("Stars")]
        public GameObject StarsNormalContainer = default;
        public GameObject StarsGoldContainer = default;
        /// <summary>
        /// One icon per star slot; UpdateDetail activates the first N entries, where N is the
        /// level's star count.
        /// </summary>
        public GameObject[] StarsNormal = default;
        [Header("Short Leaderboard")]
        public Image CountryFlag;
        public TextMeshProUGUI GlobalRank = default;
        public TextMeshProUGUI GlobalRankMax = default;
        public TextMeshProUGUI CountryRank = default;
        public TextMeshProUGUI CountryRankMax = default;
        [Header("Long Leaderboard")]
        public Leaderboard GlobalLeaderboard;
        public Leaderboard CountryLeaderboard;

        public SO_Level TargetLevel => _targetLevel;
        /// <summary>
        /// Board reopened by OpenLeaderboard; set to GlobalLeaderboard in Awake and replaced on
        /// every OpenTargetLeaderboard call.
        /// </summary>
        Leaderboard _lastLeaderboardOpened;

        SO_Level _targetLevel;
        /// <summary>
        /// Level div passed to ChangeTargetLevel; it gets focus back on Cancel and has its own
        /// DisplayRank refreshed with this panel's.
        /// </summary>
        UILevelDiv _levelDivSender;

        private void Awake()
        {
            _lastLeaderboardOpened = GlobalLeaderboard;
            // When the cloud manager is ready the flag is set at once; otherwise the handler waits
            // on the static country event.
            if (GenericSingleton<BrainCloudManager>.IsInstantiated && BrainCloudManager.IsReady)
            {
                SetMinimizedFlag(BrainCloudManager.PlayerCountry);
            }
            else
            {
                BrainCloudManager.OnPlayerCountryUpdated += SetMinimizedFlag;
            }
        }

        private void OnDestroy()
        {
            // The event is static, so without this it would keep calling into this destroyed
            // component.
            BrainCloudManager.OnPlayerCountryUpdated -= SetMinimizedFlag;
        }

        private void Update()
        {
            // Cancel acts only while the detail is open: it closes the leaderboard and returns
            // focus to the sending level div, or to the active menu panel's FirstSelected when no
            // div was set.
            if (StageSelectAnimator.GetBool("Detail IsOpen")
                && GameManager.ActiveRewiredPlayer.GetButtonDown("Cancel"))
            {
                CloseLeaderboard();
                if (_levelDivSender != null)
                {
                    _levelDivSender.TargetButton.Select();
                }
                else
                {
                    MenuPanel.ActiveMenuPanel.FirstSelected.Select();
                }
            }
        }

        public void SetMinimizedFlag(string countryKey)
        {
            CountryFlag.sprite = CountriesFlags.LoadFlag(countryKey);
        }

        public void UpdateDetail(SO_Level levelToDisplay)
        {
            // A null level leaves the previous display and _targetLevel untouched.
            if (levelToDisplay == null)
            {
                return;
            }

            _targetLevel = levelToDisplay;

            // Custom levels show their name key as raw text; built-in levels treat it as a
            // localisation key.
            if (levelToDisplay.IsCustomLevel)
            {
                LevelTitle.ForceText(_targetLevel.LevelNameKey);
            }
            else
            {
                LevelTitle.SetLocalisationKey(_targetLevel.LevelNameKey, true);
            }

            // With no description sprite the previous level's image stays on screen.
            if (_targetLevel.LevelDescSprite != null)
            {
                LevelImage.sprite = _targetLevel.LevelDescSprite;
            }

            int stars = _targetLevel.GetStarsUnlocked(-1);

            // Three or more stars swap the normal container for the gold one; e.g. stars = 2 shows
            // the normal container with icons 0 and 1 active.
            StarsNormalContainer.SetActive(stars < 3);
            // Reads the state just set above, so the two containers are always opposite.
            StarsGoldContainer.SetActive(!StarsNormalContainer.activeSelf);

            for (int i = 0; i < StarsNormal.Length; i++)
            {
                StarsNormal[i].SetActive(i < stars);
            }

            // A best time of zero or less counts as no time recorded and shows "-".
            LevelTime.text = _targetLevel.SerializedData.BestTime <= 0 ? "-" : _targetLevel.SerializedData.BestTime.ToTimerString();
            // The star count is clamped to 0..2 to index Stars: 0 stars shows Stars[0], 1 shows
            // Stars[1], 2 or 3 show Stars[2].
            TargetTime.text = _targetLevel.Stars[Mathf.Clamp(stars, 0, 2)].ToTimerString();
            DisplayRank();
        }

        /// <summary>
        /// Needs _targetLevel set. Maximum ranks are always shown, the player's own ranks only once
        /// the level is complete, else "-".
        /// </summary>
        public void DisplayRank()
        {
            CountryRankMax.text = _targetLevel.SerializedData.LB_maxRank_country.ToString();
            GlobalRankMax.text = _targetLevel.SerializedData.LB_maxRank_global.ToString();

            CountryRank.text = _targetLevel.SerializedData.IsComplete
                ? _targetLevel.SerializedData.LB_Rank_country.ToString()
                : "-";

            GlobalRank.text = _targetLevel.SerializedData.IsComplete
                ? _targetLevel.SerializedData.LB_rank_global.ToString()
                : "-";

            _levelDivSender?.DisplayRank();
        }

        public void LoadLevel()
        {
            if (_targetLevel == null)
            {
                Debug.LogError("Error Level is null");
                return;
            }

            // Blocks further UI clicks during the load; they come back only if Launch returns
            // false.
            SetControlsActive(false);

            Debug.Log("Request level load => " + _targetLevel.SceneLevel?.SceneName + " + Pause scene");

            // Clears replay state so the level starts as normal play.
            GameManager.IsInReplay = false;
            GameManager.ReplayDataActive = null;

            if (GenericSingleton<MainManager>.IsInstantiated)
            {
                if (!_targetLevel.Launch())
                {
                    SetControlsActive(true);
                }
            }
            else
            {
                StartCoroutine(WaitForMainManager());
            }
        }

        /// <summary>
        /// Loads "Scene Root" additively, waits for it to finish, adds this panel's scene to the
        /// MainManager's active group, and only then launches.
        /// </summary>
        private IEnumerator WaitForMainManager()
        {
            yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Scene Root", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            MainManager.Instance.AddSceneToActiveGroup(gameObject.scene);
            if (!_targetLevel.Launch())
            {
                SetControlsActive(true);
            }
        }

        /// <summary>
        /// Passes DisplayRank as the callback for the rank update; the rest of the panel still
        /// shows the old level until DisplayLevelData runs.
        /// </summary>
        public void ChangeTargetLevel(SO_Level newTargetLevel, UILevelDiv newSender)
        {
            _levelDivSender = newSender;
            _targetLevel = newTargetLevel;
            _targetLevel.SerializedData.UpdateLeaderboardRank(DisplayRank);
        }

        public void DisplayLevelData()
        {
            UpdateDetail(_targetLevel);
        }

        /// <summary>
        /// When the detail is already open the "Detail Reload" trigger is fired instead of
        /// refreshing directly; when closed, the data is filled and the panel opened at once.
        /// </summary>
        public void Reload()
        {
            if (StageSelectAnimator.GetBool("Detail IsOpen"))
            {
                StageSelectAnimator.SetTrigger("Detail Reload");
            }
            else
            {
                DisplayLevelData();
                Open();
            }
        }

        public void Open()
        {
            // Clears any pending reload trigger so it does not fire after this open.
            StageSelectAnimator.ResetTrigger("Detail Reload");
            StageSelectAnimator.SetBool("Detail IsOpen", true);
        }

        public void Close()
        {
            StageSelectAnimator.SetBool("Detail IsOpen", false);
            // Closing the detail also closes the secondary leaderboard view.
            StageSelectAnimator.SetBool("Secondary IsOpen", false);
        }

        public void OnClosed()
        {
            DisplayLevelData();
        }

        public void OpenLeaderboard()
        {
            StageSelectAnimator.SetBool("Secondary IsOpen", true);
            OpenTargetLeaderboard(_lastLeaderboardOpened);
        }

        public void CloseLeaderboard()
        {
            StageSelectAnimator.SetBool("Secondary IsOpen", false);
            // The boards are cleared after 0.3 s of unscaled time, so the delay also runs while
            // Time.timeScale is 0.
            StartCoroutine(DelayLeaderboardClear());

            // Keeps up, down and left links but removes the right link that pointed into the
            // board.
            ButtonPlay.MakeNav(ButtonPlay.navigation.selectOnUp, ButtonPlay.navigation.selectOnDown, ButtonPlay.navigation.selectOnLeft, null, false);
            ButtonLeaderboard.MakeNav(ButtonLeaderboard.navigation.selectOnUp, ButtonLeaderboard.navigation.selectOnDown, ButtonLeaderboard.navigation.selectOnLeft, null, false);
        }

        private IEnumerator DelayLeaderboardClear()
        {
            yield return new WaitForSecondsRealtime(0.3f);
            GlobalLeaderboard.ClearLeaderboardContainer();
            CountryLeaderboard.ClearLeaderboardContainer();
            GlobalLeaderboard.Close();
            CountryLeaderboard.Close();
        }
        public void UpdateNavigationWithLast()
        {
            if (UILevelDiv.LastSelected != null)
            {
                UpdateNavigation(UILevelDiv.LastSelected);
            }
        }

        /// <summary>
        /// Play and Leaderboard point up and down at each other, and left to the given selectable,
        /// usually the last selected level div.
        /// </summary>
        public void UpdateNavigation(Selectable leftSelectable)
        {
            ButtonPlay.MakeNav(ButtonLeaderboard, ButtonLeaderboard, leftSelectable);
            ButtonLeaderboard.MakeNav(ButtonPlay, ButtonPlay, leftSelectable);
        }

        /// <summary>
        /// The toggle calls this on both on and off; only switching on opens a board, and the
        /// country toggle below works the same way.
        /// </summary>
        public void OnToggleGlobalChange(bool value)
        {
            if (value)
            {
                OpenTargetLeaderboard(GlobalLeaderboard);
            }
        }

        public void OnToggleCountryChange(bool value)
        {
            if (value)
            {
                OpenTargetLeaderboard(CountryLeaderboard);
            }
        }

        /// <summary>
        /// Both boards are closed first so only one is open. With no level set, nothing opens, but
        /// the navigation and _lastLeaderboardOpened still switch to targetLB.
        /// </summary>
        public void OpenTargetLeaderboard(Leaderboard targetLB)
        {
            GlobalLeaderboard.Close();
            CountryLeaderboard.Close();

            if (_targetLevel != null)
            {
                targetLB.Open();
                targetLB.LoadLeaderboardFromLevel(_targetLevel.LevelUniqueID);
            }

            ButtonPlay.MakeNav(ButtonPlay.navigation.selectOnUp, ButtonPlay.navigation.selectOnDown, ButtonPlay.navigation.selectOnLeft, targetLB.ParentSelectable);
            ButtonLeaderboard.MakeNav(ButtonLeaderboard.navigation.selectOnUp, ButtonLeaderboard.navigation.selectOnDown, ButtonLeaderboard.navigation.selectOnLeft, targetLB.ParentSelectable);

            _lastLeaderboardOpened = targetLB;
        }

        private void SetControlsActive(bool active)
        {
            // Acts on the first GraphicRaycaster found on this object or its parents.
            GetComponentInParent<GraphicRaycaster>().enabled = active;
        }

    }
