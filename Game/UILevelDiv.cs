/*
 * One level tile in stage select. UpdateDiv fills it from an SO_Level: lock state, title, image,
 * stars, best time, and either the next target time or the global rank. Pointer and selection
 * events open its detail animation and record its button in LastSelected. UpdateLevelDetail shows
 * the level in the parent StageSelectPanel's detail view and loads it on a second call within 0.3
 * s. The lock state drives whether the button can be clicked, the content alpha and the locked
 * overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UILevelDiv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    /// <summary>
    /// Static, so one value is shared by all tiles: the button of the most recently selected tile.
    /// </summary>
    public static Selectable LastSelected;
    public bool IsLocked
    {
        get { return _isLocked; }
    }
    private float _doubleClickDelay = 0.3f;
    public TextMeshProUGUI TimerText;
    public StringParser LevelTitle;
    public GameObject LockedDiv;
    public Image DescImage;

    public Button TargetButton;
    public TextMeshProUGUI TargetTime;
    public TextMeshProUGUI GlobalMaxRank;
    public TextMeshProUGUI GlobalRank;
    public Animator DetailAnimator;

    //Stars
    [Header("Stars")]
    public GameObject[] StarOne;
    public GameObject[] StarTwo;
    public GameObject[] StarThree;

    //Grp
    [Header("Canvas Groups")]
    public CanvasGroup ContentCanvasGrp;
    public CanvasGroup LockedCanvasGrp;

    private bool _isLocked;

    private StageSelectPanel _parentPanel;
    protected SO_Level _targetLevel;
    public SO_Level TargetLevel
    {
        get { return _targetLevel; }
    }

    private float _updateTimeStamp;
    void Awake()
    {
        _parentPanel = GetComponentInParent<StageSelectPanel>();
    }

    public void UpdateDiv(SO_Level levelToDisplay)
    {
        if (levelToDisplay == null)
        {
            return;
        }

        _targetLevel = levelToDisplay;

        // Debug-world levels are always unlocked. Other non-custom levels lock when save data is
        // not unlocked and the level is not always-unlocked. Custom levels keep their current lock
        // state and show their name as literal text.
        if (!levelToDisplay.IsCustomLevel)
        {
            if (GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(levelToDisplay).DebugWorld)
            {
                SetLockState(false);
            }
            else
            {
                SetLockState(_targetLevel.SerializedData.IsUnlocked == false && levelToDisplay.IsAlwaysUnlocked == false);
            }

            LevelTitle.SetLocalisationKey(_targetLevel.LevelNameKey);
        }
        else
        {
            LevelTitle.ForceText(_targetLevel.LevelNameKey);
        }

        if (_targetLevel.LevelDescSprite != null)
            DescImage.sprite = _targetLevel.LevelDescSprite;

        //UpdateStars
        int _localStarAmountUnlock = _targetLevel.GetStarsUnlocked();
        // A count of n turns on every star group up to n, so 2 shows StarOne and StarTwo.
        for (int i = 0; i < StarOne.Length; i++)
        {
            StarOne[i].SetActive(_localStarAmountUnlock >= 1);
        }
        for (int i = 0; i < StarTwo.Length; i++)
        {
            StarTwo[i].SetActive(_localStarAmountUnlock >= 2);
        }
        for (int i = 0; i < StarThree.Length; i++)
        {
            StarThree[i].SetActive(_localStarAmountUnlock >= 3);
        }

        TimerText.text = _targetLevel.SerializedData.BestTime > 0 ? _targetLevel.SerializedData.BestTime.ToTimerString() : "-";
        // The star index is clamped to 0..2, so 0 stars shows Stars[0], 1 shows Stars[1], and 2 or
        // 3 show Stars[2]. At 3 stars the target row hides and the global rank row shows.
        TargetTime.text = _targetLevel.Stars[Mathf.Clamp(_localStarAmountUnlock, 0, 2)].ToTimerString();
        GlobalMaxRank.text = _targetLevel.SerializedData.LB_maxRank_global.ToString();
        GlobalRank.text = _targetLevel.SerializedData.LB_rank_global.ToString();

        TargetTime.transform.parent.gameObject.SetActive(_localStarAmountUnlock < 3);
        GlobalRank.transform.parent.gameObject.SetActive(_localStarAmountUnlock >= 3);
    }

    public void DisplayRank()
    {
        GlobalMaxRank.text = _targetLevel.SerializedData.LB_maxRank_global.ToString();
        GlobalRank.text = _targetLevel.SerializedData.LB_rank_global.ToString();
    }

    public void UpdateLevelDetail()
    {
        // A second call within _doubleClickDelay loads the level. The stamp is refreshed, so a
        // quick third call counts again; slower calls only reload the detail.
        if (Time.realtimeSinceStartup - _updateTimeStamp < _doubleClickDelay)
        {
            _updateTimeStamp = Time.realtimeSinceStartup;
            _parentPanel.TargetLevelDetail.ChangeTargetLevel(_targetLevel, this);
            _parentPanel.TargetLevelDetail.LoadLevel();
            return;
        }

        _parentPanel.TargetLevelDetail.ChangeTargetLevel(_targetLevel, this);
        _parentPanel.TargetLevelDetail.Reload();
        _updateTimeStamp = Time.realtimeSinceStartup;
    }

    public void UpdateLevelDetailNavigation(Selectable target) { }

    public void SetLockState(bool locked)
    {
        TargetButton.interactable = !locked;

        ContentCanvasGrp.alpha = locked ? 0 : 1;

        LockedDiv.SetActive(locked);

        _isLocked = locked;
    }

    public void SetDetailActive(bool activeState)
    {
        // A tile with its locked overlay active never opens its detail.
        DetailAnimator.SetBool("DetailOpen", activeState && LockedDiv.activeSelf == false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelectCustom(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeSelectCustom(true);
    }

    public void OnSelectCustom(bool isPointer = false)
    {
        LastSelected = TargetButton;
        SetDetailActive(true);

        // Only non-pointer selection scrolls the list to this tile.
        if (!isPointer)
            _parentPanel.UpdateScrollBarPosition(GetComponent<RectTransform>());

        // Selecting a tile closes the detail's leaderboard if the detail is open.
        if (_parentPanel.DetailIsOpen)
        {
            _parentPanel.TargetLevelDetail.CloseLeaderboard();
        }
    }

    public void OnDeSelectCustom(bool isPointer = false)
    {
        SetDetailActive(false);
    }

    public void OnSelect() { OnSelectCustom(false); }

}
