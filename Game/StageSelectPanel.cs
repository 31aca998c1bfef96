/*
 * Builds and runs the stage select menu. After GameManager is ready, CreateAllStageDivs clones
 * LevelContainer once per shown world, fills it with UILevelDiv buttons laid out as a three-column
 * grid and adds one WorldButton, so LevelDivs[i] and _worldButtons[i] stay in step. Navigation is
 * wired by hand: world buttons form a vertical ring through ReturnButton, and level buttons link
 * across the grid and right to the detail panel's Play button. Switching worlds goes through
 * _nextWorldButtonToActivate and the animator, and OnMaskClose shows the chosen container. While
 * open, Update blocks pausing and player input and eases the scroll rect toward the target set by
 * UpdateScrollBarPosition.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StageSelectPanel : MenuPanel
    {
        /// <summary>
        /// Reads the "Detail IsOpen" bool from _animator, hiding the base member of the same name.
        /// </summary>
        public new bool DetailIsOpen => _animator.GetBool("Detail IsOpen");

        public WorldButton WorldButtonPrefab;
        public UILevelDiv LevelDivPrefab;
        public StarCounter StarCounterPrefab;
        [Space]
        public Transform LevelContainer;
        public Transform WorldButtonContainer;
        public Button ReturnButton;
        [Space]
        public Animator StageSelectAnimator = default;
        public AnimationCurve ScrollBarSelectAnimation;
        [Space]
        public LevelDetail TargetLevelDetail;
        public ScrollRect ScrollrectContainer;

        StarCounter _starCounterInstance;
        WorldButton _nextWorldButtonToActivate;

        List<WorldButton> _worldButtons = new List<WorldButton>();
        /// <summary>
        /// One list per world container created, at the same index as its button in _worldButtons;
        /// 15 is only the starting capacity.
        /// </summary>
        List<List<UILevelDiv>> LevelDivs = new List<List<UILevelDiv>>(15);
        protected Levelpack _levelPackRef;

        protected bool _isInit;
        /// <summary>
        /// Set when Open runs before init so InitPanel opens again later; OnMaskOpen uses it to
        /// select FirstSelected once, then clears it.
        /// </summary>
        protected bool _needAutoOpen;
        bool _pauseStateOnEnter;
        /// <summary>
        /// Largest Index among world buttons left active; starts at 0, so negative indices never
        /// replace it.
        /// </summary>
        int _highestWorldIndexUnlocked;

        /// <summary>
        /// The shown container is found as the parent of the first active UILevelDiv under this
        /// panel.
        /// </summary>
        Transform ActiveLevelContainer => gameObject.GetComponentInChildren<UILevelDiv>(false).transform.parent;

        /// <summary>
        /// Scroll easing state: start value, target value and the Time.time at which the easing
        /// began.
        /// </summary>
        float _startScrollBarValue;
        float _targetScrollbarValue;
        float _timeStampUpdateScrollRect;
        float lastKeyTiming;

        protected override void Start()
        {
            base.Start();
            _levelPackRef = GenericSingleton<GameManager>.Instance.LevelPack;
            StartCoroutine(InitPanel());
        }

        /// <summary>
        /// Open calls made before this finishes are deferred through _needAutoOpen.
        /// </summary>
        protected virtual IEnumerator InitPanel()
        {
            yield return new WaitForManager<GameManager>();

            CreateAllStageDivs();
            _isInit = true;

            if (_needAutoOpen)
            {
                Open();
            }

            // Easing length equals the time of the curve's last key.
            lastKeyTiming = ScrollBarSelectAnimation.keys.Last().time;
        }

        private void Update()
        {
            // Re-applied every frame while open: no pausing, no player input, visible cursor;
            // UnPause closes the panel.
            if (IsOpen)
            {
                PauseManager.CanPause = false;

                if (GenericSingleton<GameManager>.IsInstantiated)
                {
                    if (LevelManager.Instance != null)
                    {
                        LevelManager.Instance.Player.AllowInput = false;
                    }
                    GameManager.Instance.SetCursorVisible(true);

                    if (GameManager.ActiveRewiredPlayer.GetButtonDown("UnPause"))
                    {
                        Close();
                    }
                }
            }

            // Eases only while within the curve's length; e.g. start 1, target 0.4 and a curve
            // value of 0.5 give a position of 0.7.
            float time = Time.time - _timeStampUpdateScrollRect;
            if (time < lastKeyTiming)
            {
                ScrollrectContainer.verticalNormalizedPosition = Mathf.Lerp(_startScrollBarValue, _targetScrollbarValue, ScrollBarSelectAnimation.Evaluate(time));
            }
        }

        public override void Open()
        {
            base.Open();
            // Before init only the request is stored; the rest runs when InitPanel calls Open
            // again.
            if (!_isInit)
            {
                _needAutoOpen = true;
                return;
            }

            _pauseStateOnEnter = PauseManager.CanPause;
            HidSixAxisSensor.StopAllVibrations();
            PauseManager.CanPause = false;

            if (GenericSingleton<GameManager>.IsInstantiated)
            {
                GameManager.ActiveRewiredPlayer.controllers.maps.SwitchToRewiredMap("Menu");
                GameManager.Instance.SetCursorVisible(true);
            }

            EventSystem.current.UpdateModules();

            // Shows the world whose Index equals _highestWorldIndexUnlocked; with no match the
            // lookup gives null and SwitchWorldDiv does nothing.
            SwitchWorldDiv(GetLevelContainerIndexFromWorldIndex(_highestWorldIndexUnlocked));
            TargetLevelDetail.DisplayLevelData();
            // Hides every container and shows the one just chosen by SwitchWorldDiv.
            OnMaskClose();

            for (int i = 0; i < _worldButtons.Count; i++)
            {
                _worldButtons[i].OnStateChange(true);
            }
        }

        public override void Close()
        {
            base.Close();
            PauseManager.CanPause = true;
            GameManager.Instance.SetCursorVisible(false);

            // Cleared so the next Open can switch to the same world again, since SwitchWorldDiv
            // ignores the pending button.
            _nextWorldButtonToActivate = null;

            // The "Default" map is restored only when a level is loaded.
            if (LevelManager.Instance != null)
            {
                GameManager.ActiveRewiredPlayer.controllers.maps.SwitchToRewiredMap("Default");
            }

            StageSelectAnimator.SetBool("WorldIsOpen", false);

            for (int i = 0; i < _worldButtons.Count; i++)
            {
                _worldButtons[i].OnStateChange(false);
            }
        }

        void CreateAllStageDivs()
        {
            Transform worldLevelLayoutInstance;

            WorldDetail worldToDisplay = null;
            WorldDetail firstLockWorld = null;

            List<WorldDetail> worldList = _levelPackRef.GetWorldListWithChildren;

            // Only debug worlds or worlds flagged for stage select are kept, then sorted by Index
            // so containers and buttons follow world order.
            worldList = worldList.Where(a => a.DebugWorld || a.DisplayOnStageSelect).ToList();

            worldList.Sort((a, b) => a.Index.CompareTo(b.Index));

            for (int i = 0; i < worldList.Count; i++)
            {
                worldToDisplay = worldList[i];

                // Worlds without levels are skipped before the lock check, so they can never be
                // the first locked world.
                if (worldToDisplay.GetInstantiatedLevelList.Count == 0)
                {
                    continue;
                }

                // The first locked world in Index order with a non-negative index, shown on stage
                // select and not unlocked by DLC_01, feeds the star counter.
                if (firstLockWorld == null
                    && !worldToDisplay.IsUnlocked()
                    && worldToDisplay.Index >= 0
                    && worldToDisplay.DisplayOnStageSelect
                    && worldToDisplay.StoryTagUnlocking != StoryKeys.DLC_01)
                {
                    firstLockWorld = worldToDisplay;
                }

                // Locked non-debug worlds get neither a container nor a button, so they add no
                // LevelDivs entry.
                if (CheckIfLevelDivCanBeInstantiated(worldToDisplay))
                {
                    // Clones the template under the same parent; the template itself is destroyed
                    // once every clone exists.
                    worldLevelLayoutInstance = Instantiate(LevelContainer.gameObject, LevelContainer.parent).transform;

                    LevelDivs.Add(new List<UILevelDiv>());
                    for (int j = 0; j < worldToDisplay.GetInstantiatedLevelList.Count; j++)
                    {
                        if (worldToDisplay.GetInstantiatedLevelList[j].DisplayOnStageSelect || worldToDisplay.DebugWorld)
                        {
                            LevelDivs[LevelDivs.Count - 1].Add(CreateNewLevelDiv<UILevelDiv>(worldToDisplay.GetInstantiatedLevelList[j], worldLevelLayoutInstance));
                        }
                    }

                    // Containers start hidden; OnMaskClose shows the selected one.
                    worldLevelLayoutInstance.gameObject.SetActive(false);
                    CreateNewWorldButton(worldToDisplay, worldLevelLayoutInstance);
                }
            }

            // With no locked world left, no star counter is created and only a log line is
            // written.
            if (firstLockWorld == null)
            {
                Debug.Log("need to display total stars");
            }
            else
            {
                _starCounterInstance = Instantiate(StarCounterPrefab, WorldButtonContainer);
                _starCounterInstance.UpdateFromWorld(firstLockWorld);
            }

            ProcessWholeNavigation();

            Destroy(LevelContainer.gameObject);
        }

        /// <summary>
        /// Only active world buttons join the ring. With buttons A, B, C: ReturnButton goes up to C
        /// and down to A, A goes up to ReturnButton, C goes down to ReturnButton, and each button
        /// goes right to the first Selectable in its container, inactive ones included.
        /// </summary>
        public void ProcessWholeNavigation()
        {
            WorldButton[] result = _worldButtons.Where(a => a.gameObject.activeSelf).ToArray();

            if (result.Length != 0)
            {
                ReturnButton.MakeNav(result.Last().TargetSelectable, result[0].TargetSelectable);

                for (int j = 0; j < result.Length; j++)
                {
                    result[j].TargetSelectable.MakeNav(
                        j == 0 ? ReturnButton : result[(j - 1).Modulo(result.Length)].TargetSelectable,
                        j == result.Length - 1 ? ReturnButton : result[(j + 1).Modulo(result.Length)].TargetSelectable,
                        null, onRight: result[j].TargetLevelContainer.GetComponentInChildren<Selectable>(true));
                }
            }
            // Uses LevelDivs[i] with _worldButtons[i], which relies on both lists being filled in
            // step.
            DoLevelDivNavigation();
        }

        void DoLevelDivNavigation()
        {
            for (int i = 0; i < LevelDivs.Count; i++)
            {
                MakeDivNavigation(LevelDivs[i], _worldButtons[i].TargetSelectable);

                // The highest unlocked world's button is focused first, unless the world holding
                // the last level played overrides it below.
                if (_worldButtons[i].TargetWorld.Index == _highestWorldIndexUnlocked)
                {
                    FirstSelected = _worldButtons[i].TargetSelectable;
                }
            }

            if (GameManager.LastLevelPlayed != null)
            {
                WorldButton foo = _worldButtons.Find(a => a.TargetWorld == _levelPackRef.GetWorldWithLevel(GameManager.LastLevelPlayed));
                if (foo != null)
                {
                    FirstSelected = foo.TargetSelectable;
                }
            }
        }

        /// <summary>
        /// Divs form rows of three. Locked divs are skipped unless they are workshop divs or belong
        /// to a debug world. The left column goes left to onLeft; the right column and the last div
        /// go right to Play. Other divs go right to the next selectable div in their row, else to
        /// Play; e.g. with 7 divs, div 6 is last and goes straight to Play.
        /// </summary>
        protected void MakeDivNavigation(List<UILevelDiv> target, Selectable onLeft)
        {
            for (int i = 0; i < target.Count; i++)
            {
                if (!(target[i] is WorkshopLevelDiv) && target[i].IsLocked && !_levelPackRef.GetWorldWithLevel(target[i].TargetLevel).DebugWorld)
                {
                    continue;
                }

                Button tt = target[i].TargetButton;
                Selectable onUp = FindSelectableVertical(target, i, -1);
                Selectable onDown = FindSelectableVertical(target, i, 1);
                Selectable onLeftResult = i % 3 == 0 ? onLeft : FindSelectableHorizontal(target, i, -1);
                Selectable onRight;

                if (i % 3 != 2 && i != target.Count - 1)
                {
                    onRight = FindSelectableHorizontal(target, i, 1) ?? TargetLevelDetail.ButtonPlay;
                }
                else
                {
                    onRight = TargetLevelDetail.ButtonPlay;
                }

                tt.MakeNav(onUp, onDown, onLeftResult, onRight);
            }
        }

        /// <summary>
        /// Tries up to two neighbours in the same row, with indices run through LoopAround over the
        /// row range; e.g. index 4 uses the range 3 to 5. Indices past the list end are skipped,
        /// and the first interactable, enabled button wins, else null.
        /// </summary>
        protected Selectable FindSelectableHorizontal(List<UILevelDiv> list, int index, int direction)
        {
            for (int i = 1; i < 3; i++)
            {
                int newIndex = (index + i * direction).LoopAround(index / 3 * 3, index / 3 * 3 + 2);
                if (newIndex > list.Count - 1)
                {
                    continue;
                }

                Selectable foo = list[newIndex]?.TargetButton;
                if (foo != null
                    && foo.IsInteractable()
                    && foo.enabled)
                {
                    return foo;
                }
            }

            return null;
        }

        protected Selectable FindSelectableVertical(List<UILevelDiv> list, int index, int direction)
        {
            // Row count rounded up, plus one extra row when the count is a multiple of three; e.g.
            // 7 divs give 9 and 6 divs give 9. The loop tries up to length/3 - 1 rows away.
            int length = (list.Count / 3 + 1) * 3;
            Selectable foo;
            int newIndex;

            for (int i = 1; i < (length / 3); i++)
            {
                newIndex = (index + i * 3 * direction).LoopAround(0, length - 1);

                if (newIndex > list.Count - 1)
                {
                    continue;
                }

                foo = list[newIndex]?.TargetButton;

                if (foo != null
                   && foo.IsInteractable()
                   && foo.enabled)
                {
                    return foo;
                }
            }

            return null;
        }

        /// <summary>
        /// Debug worlds always get a container, hidden or empty worlds never (empty ones also log a
        /// warning), and the rest only when unlocked.
        /// </summary>
        bool CheckIfLevelDivCanBeInstantiated(WorldDetail worldDetail)
        {
            if (worldDetail.DebugWorld)
            {
                return true;
            }
            else if (!worldDetail.DisplayOnStageSelect)
            {
                return false;
            }
            else if (worldDetail.GetInstantiatedLevelList.Count == 0)
            {
                Debug.LogWarning("World doesn't contain any level to display on stage select.");
                return false;
            }

            return worldDetail.IsUnlocked();
        }

        void CreateNewWorldButton(WorldDetail world, Transform levelContainerToActivate)
        {
            if (world == null)
            {
                Debug.LogError("World is null, can't create worldButton");
                return;
            }

            WorldButton newButton = Instantiate(WorldButtonPrefab, WorldButtonContainer);
            newButton.gameObject.SetActive(true);

            // The name key is set as raw text, then handed to the StringParser for localisation.
            newButton.GetComponentInChildren<TextMeshProUGUI>(true).text = world.WorldNameKey;
            newButton.GetComponentInChildren<StringParser>(true).SetLocalisationKey(world.WorldNameKey);
            newButton.GetComponent<Button>().onClick.AddListener(() => { SwitchWorldDiv(newButton); });
            newButton.TargetLevelContainer = levelContainerToActivate.gameObject;
            newButton.TargetWorld = world;
            _worldButtons.Add(newButton);

            // The button shows only for debug or unlocked worlds, and only shown buttons can raise
            // _highestWorldIndexUnlocked.
            if (world.DebugWorld)
            {
                newButton.gameObject.SetActive(true);
            }
            else
            {
                newButton.gameObject.SetActive(world.IsUnlocked());
            }

            if (world.Index > _highestWorldIndexUnlocked && newButton.gameObject.activeInHierarchy)
            {
                _highestWorldIndexUnlocked = world.Index;
            }
        }

        protected T CreateNewLevelDiv<T>(SO_Level levelDiv, Transform newParent) where T : UILevelDiv
        {
            // The prefab is cast to T, so T must match the prefab's actual type; a null level
            // leaves the div as the prefab built it.
            T newDiv = Instantiate((T)LevelDivPrefab, newParent);
            newDiv.gameObject.SetActive(true);

            if (levelDiv != null)
            {
                newDiv.UpdateDiv(levelDiv);
            }

            SetLevelButtonCallBacks(newDiv);
            return newDiv;
        }

        protected void SetLevelButtonCallBacks(UILevelDiv levelDiv)
        {
            // A click pushes this div's level into the detail panel; select and deselect come from
            // a child SentSenderLevelDiv when one exists.
            levelDiv.TargetButton.onClick.AddListener(levelDiv.UpdateLevelDetail);

            SentSenderLevelDiv selectSender = levelDiv.GetComponentInChildren<SentSenderLevelDiv>(true);
            if (selectSender != null)
            {
                selectSender.OnSelectEvent.AddListener(levelDiv.OnSelect);
                selectSender.OnDeSelectEvent.AddListener(() => levelDiv.OnDeSelectCustom());
            }
        }

        void SwitchWorldDiv(WorldButton levelContainerToActivate)
        {
            // A null button or the one already pending is ignored, so repeated clicks do not
            // restart the animation.
            if (levelContainerToActivate == null || levelContainerToActivate == _nextWorldButtonToActivate)
            {
                return;
            }

            WorldButton.ActiveWorldButton = levelContainerToActivate;
            _nextWorldButtonToActivate = levelContainerToActivate;
            // The detail panel gets the first level div of the new world, inactive ones included.
            WorldButton.ActiveWorldButton.TargetLevelContainer.GetComponentInChildren<UILevelDiv>(true).UpdateLevelDetail();

            // An open world reloads through the "ReloadWorld" trigger; otherwise "WorldIsOpen" is
            // set after 0.75 s of unscaled time.
            if (StageSelectAnimator.GetBool("WorldIsOpen"))
            {
                StageSelectAnimator.SetTrigger("ReloadWorld");
            }
            else
            {
                StartCoroutine(DelayOpenWorld());
            }

            TargetLevelDetail.Close();
        }

        IEnumerator DelayOpenWorld()
        {
            yield return new WaitForSecondsRealtime(0.75f);
            StageSelectAnimator.SetBool("WorldIsOpen", true);
        }

        public override void OnDetailClose()
        {
            TargetLevelDetail.OnClosed();
        }

        /// <summary>
        /// Opens the detail panel, and selects FirstSelected only when this open was deferred by
        /// InitPanel.
        /// </summary>
        public override void OnMaskOpen()
        {
            TargetLevelDetail.Open();

            if (_needAutoOpen)
            {
                FirstSelected?.Select();
            }

            _needAutoOpen = false;
        }

        public override void OnMaskClose()
        {
            // handle world level container geter state
            for (int i = 0; i < _worldButtons.Count; i++)
            {
                _worldButtons[i].TargetLevelContainer.SetActive(false);
            }

            if (_nextWorldButtonToActivate != null)
            {
                _nextWorldButtonToActivate.TargetLevelContainer.gameObject.SetActive(true);
                UpdateActiveNavigation();
            }
        }

        /// <summary>
        /// Selects the last world button in the list whether or not it is active.
        /// </summary>
        public void SelectValidWorldButton()
        {
            if (_worldButtons.Count != 0)
            {
                _worldButtons[_worldButtons.Count - 1].TargetSelectable.Select();
            }
        }

        /// <summary>
        /// Debug worlds unlock all their divs; elsewhere a div is unlocked when its save data says
        /// so or its level is always unlocked. World buttons and the star counter are then
        /// refreshed; the counter uses the last world tagged Main.
        /// </summary>
        public void CheckAllDivLockedState()
        {
            UILevelDiv tt;
            for (int i = 0; i < LevelDivs.Count; i++)
            {
                for (int j = 0; j < LevelDivs[i].Count; j++)
                {
                    tt = LevelDivs[i][j];
                    if (_levelPackRef.GetWorld(_worldButtons[i].TargetWorld.Index).DebugWorld)
                    {
                        tt.SetLockState(false);
                    }
                    else
                    {
                        tt.SetLockState(!(tt.TargetLevel.SerializedData.IsUnlocked || tt.TargetLevel.IsAlwaysUnlocked));
                    }
                }
            }

            for (int i = 0; i < _worldButtons.Count; i++)
            {
                _worldButtons[i].gameObject.SetActive(_worldButtons[i].TargetWorld.IsUnlocked());
            }

            _starCounterInstance?.UpdateFromWorld(_worldButtons.Last(a => a.TargetWorld.StoryTagUnlocking == StoryKeys.Main).TargetWorld);
        }

        /// <summary>
        /// Returns the WorldButton whose world has the given Index, or null when none matches.
        /// </summary>
        WorldButton GetLevelContainerIndexFromWorldIndex(int worldIndex)
        {
            for (int i = 0; i < _worldButtons.Count; i++)
            {
                if (_worldButtons[i].TargetWorld.Index == worldIndex)
                {
                    return _worldButtons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Every world button now goes right to the first Selectable under the first child of the
        /// chosen container; needs _nextWorldButtonToActivate to be set.
        /// </summary>
        public void UpdateActiveNavigation()
        {
            Navigation tmp;
            for (int i = 0; i < _worldButtons.Count; i++)
            {
                tmp = _worldButtons[i].TargetSelectable.navigation;
                tmp.selectOnRight = _nextWorldButtonToActivate.TargetLevelContainer.transform.GetChild(0).GetComponentInChildren<Selectable>(true);
                _worldButtons[i].TargetSelectable.navigation = tmp;
            }
        }

        public void UpdateScrollBarPosition(RectTransform childSelected)
        {
            if (ActiveLevelContainer == null)
            {
                return;
            }

            // Maps |y| of the selected child so that 150 gives 1 and height - 150 gives 0; e.g.
            // height 1050 and |y| = 600 give (600 - 900) / (150 - 900) = 0.4.
            float newVal = Mathf.InverseLerp(ActiveLevelContainer.GetComponent<RectTransform>().sizeDelta.y - 150, 150, Mathf.Abs(childSelected.localPosition.y));
            // An unchanged target does not restart the easing.
            if (_targetScrollbarValue == newVal)
            {
                return;
            }

            _timeStampUpdateScrollRect = Time.time;
            _targetScrollbarValue = newVal;
            _startScrollBarValue = ScrollrectContainer.verticalNormalizedPosition;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // update save data
            OptionManager.GameDataLoaded.LevelSelectIndexShown = OptionManager.GameDataLoaded.LevelSelectIndexRequested;
            // The requested index is stored as shown, then the game data is saved.
            OptionManager.SaveGameData();
        }
    }
