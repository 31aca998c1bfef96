/*
 * Stands for one replay row, local or online, and shows its level, player, time and date. It shows
 * just one action control at a time: download, loading, retry or play. TryLoadData and
 * LaunchReplay go through OnStartLoading and then a local or online load in SaveLoadManager, and
 * LoadCallBack chooses the failure or completion path. Pointer and selection events open a detail
 * animation unless a delete has started. While selected, a local row handles the special button in
 * two steps, a prompt and then the delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplayField : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    // Main Container
    [SerializeField] private Image LevelImage;
    [SerializeField] private StringParser LevelTitle;
    [SerializeField] private TextMeshProUGUI PlayerName;
    [SerializeField] private TextMeshProUGUI Time;
    [SerializeField] private TextMeshProUGUI Date;
    [SerializeField] private GameObject DeleteContainer;

    // Main Container's Buttons
    [Space]
    public Button NavigationButton;
    [Space]
    [SerializeField] private Button DLButton;
    [SerializeField] private Selectable LoadingSelectable;
    [SerializeField] private Button PlayButton;
    [SerializeField] private Button RetryButton;
    /// <summary>
    /// The list is built on the first ActivateTargetObject call and holds the four action controls,
    /// only one of which is shown at a time.
    /// </summary>
    private List<Selectable> _selectableList;

    // Animators
    [Space]
    [SerializeField] private Animator DetailAnimator;

    /// <summary>
    /// TryLoadData stops when this is blank, even for local replays or replays that are already
    /// loaded.
    /// </summary>
    [HideInInspector] public string ReplayURL = "";
    private SO_Level TargetSO_Level;
    [HideInInspector] public bool ReplayIsLocal;
    [NonSerialized] public ReplayData LoadedReplay;

    private ReplayDivNew _parentPanel;
    private bool _isLoading;
    /// <summary>
    /// Set once a delete starts. It then blocks the detail animation and the special-button
    /// handling for good.
    /// </summary>
    private bool _preventDetail;
    private bool _isSelected;
    private bool _isEditing;


    private void Awake()
    {
        // Init can switch to the play button again when the row is local.
        ActivateTargetObject(ReplayIsLocal ? PlayButton : DLButton);
        DetailAnimator.SetBool("ForceOpen", false);
    }

    public void OnMainClick()
    {
        // Acts as a click on every action control that is both active and a Button. After
        // ActivateTargetObject that is at most the one shown control.
        for (var i = 0; i < _selectableList.Count; i++)
        {
            if (_selectableList[i].gameObject.activeSelf)
            {
                if (_selectableList[i] is Button)
                {
                    ((Button)_selectableList[i]).onClick?.Invoke();
                }
            }
        }
    }

    private void ActivateTargetObject(Selectable targetObject)
    {
        if (_selectableList == null)
        {
            _selectableList = new List<Selectable> { DLButton, PlayButton, RetryButton, LoadingSelectable };
        }

        for (var i = 0; i < _selectableList.Count; i++)
        {
            _selectableList[i].gameObject.SetActive(false);
        }

        // Only the target is turned back on. A target that is not in the list leaves all four
        // hidden.
        _selectableList.Find(a => a == targetObject)?.gameObject.SetActive(true);
    }

    // EventSystem pointer
    public void OnPointerEnter(PointerEventData eventData)
    {
        SetDetailActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        SetDetailActive(false);
    }


    // EventSystem selectable
    public void OnSelect(BaseEventData eventData)
    {
        SetDetailActive(true, false);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        SetDetailActive(false, false);
    }

    // Both
    public void SetDetailActive(bool activeState, bool isPointer = true)
    {
        // Only selection events ask the parent panel to scroll this row into view; pointer hover
        // does not.
        if (isPointer == false)
        {
            _parentPanel.UpdateScrollBarPosition(GetComponent<RectTransform>());
        }

        DetailAnimator.SetBool("DetailOpen", activeState && !_preventDetail);
        // Selection is tracked for Update even when the detail animation is blocked.
        _isSelected = activeState;
    }


    private void Update()
    {
        if (_isSelected && _preventDetail == false && ReplayIsLocal)
        {
            if (GameManager.ActiveRewiredPlayer?.GetButtonDown("special") == true)
            {
                if (_isEditing)
                {
                    GetComponent<Animator>().SetTrigger("DoDelete");
                    DeleteReplay();
                    _isEditing = false;
                }
                else
                {
                    GetComponent<Animator>().SetBool("DeleteOpen", true);
                    _isEditing = true;
                }
            }
            else if (GameManager.ActiveRewiredPlayer?.GetAnyButtonDown() == true)
            {
                _isEditing = false;
                GetComponent<Animator>().SetBool("DeleteOpen", false);
            }
        }
    }

    public void Init(SO_Level sourceLevel, ReplayData targetData, ReplayDivNew parentDiv) //To use when member data is filled. (base, local only)
    {
        // The time shown is the timestamp of the last RecordHistory entry, and Last throws when
        // the history is empty.
        Init(sourceLevel, targetData.PlayerName, targetData.RecordHistory.Last().TimeStamp.ToTimerString(), targetData.DateBestTime.ToShortDateString(), true, parentDiv);
        LoadedReplay = targetData;
    }
    public void Init(SO_Level sourceLevel, string playerName, string time, string date, bool isLocal, ReplayDivNew parentDiv) //To use when gathering online data. (previewSo)
    {
        _parentPanel = parentDiv;
        LevelImage.sprite = sourceLevel.LevelDescSprite;
        LevelTitle.SetLocalisationKey(sourceLevel.LevelNameKey);
        PlayerName.text = playerName;
        Time.text = time;
        Date.text = date;
        ReplayIsLocal = isLocal;

        if (isLocal)
        {
            ActivateTargetObject(PlayButton);
        }

        TargetSO_Level = sourceLevel;
        // The delete UI appears only on local rows.
        DeleteContainer.SetActive(isLocal);
    }


    public void TryLoadData()
    {
        if (_isLoading)
        {
            Debug.LogWarning("ReplayField is still loading, can't call TryLoadData()", gameObject);
            return;
        }

        if (string.IsNullOrWhiteSpace(ReplayURL))
        {
            Debug.LogError("ReplayUrl is null, can't load replayData", gameObject);
            return;
        }

        OnStartLoading();

        // A replay that was loaded earlier skips fetching and goes straight to the callback.
        if (LoadedReplay != null)
        {
            LoadCallBack(LoadedReplay);
        }
        else if (ReplayIsLocal)
        {
            LoadLocalReplay();
        }
        else
        {
            LoadOnlineReplay();
        }
    }

    private void LoadLocalReplay()
    {
        if (TargetSO_Level == null)
        {
            Debug.LogError("No TargetSO_Level set to load Local replay in ReplayField", gameObject);
            LoadCallBack(null);
            return;
        }

        // The result arrives in LoadCallBack, which treats null as a failure.
        GenericSingleton<SaveLoadManager>.Instance.LoadReplayAsync_Local(TargetSO_Level.SerializedData, LoadCallBack);
    }
    private void LoadOnlineReplay()
    {
        Debug.Log("load online");

        GenericSingleton<SaveLoadManager>.Instance.DownloadFileFromBC<ReplayData>(ReplayURL, LoadCallBack);
    }
    private void LoadCallBack(ReplayData retrievedData)
    {
        // Loading is cleared first, so a retry is possible whatever the result. ForceOpen is reset
        // here and set again only on success.
        _isLoading = false;
        DetailAnimator.SetBool("ForceOpen", false);

        if (retrievedData == null)
        {
            OnLoadFailed();
            return;
        }
        LoadedReplay = retrievedData;
        OnLoadComplete();
    }



    private void OnStartLoading()
    {
        _isLoading = true;
        ActivateTargetObject(LoadingSelectable);
        // The detail panel stays forced open while loading unless a delete has begun.
        DetailAnimator.SetBool("ForceOpen", !_preventDetail);
    }
    private void OnLoadFailed()
    {
        ActivateTargetObject(RetryButton);
    }
    private void OnLoadComplete()
    {
        ActivateTargetObject(PlayButton);
        DetailAnimator.SetBool("ForceOpen", !_preventDetail);
    }



    public void LaunchReplay()
    {
        if (GameManager.IsInReplay)
        {
            Debug.LogWarning("GameManager is already in replay, can't launch another replay", gameObject);
            return;
        }

        // For a local replay not yet in memory, a load starts here. If it does not finish at once,
        // this call returns, and the launch happens only on a later call after LoadCallBack has
        // stored the data.
        if (ReplayIsLocal && LoadedReplay == null)
        {
            if (_isLoading == false)
            {
                OnStartLoading();
                LoadLocalReplay();
            }
            if (LoadedReplay == null) return;
        }
        
        if (LoadedReplay == null)
        {
            Debug.LogError("No replay found when launching !");
            OnLoadFailed();
            return;
        }

        if (ReplayIsLocal)
        {
            AchievementData.Instance.UpdateValue("watch_own_replay", 1, true);
        }

        LoadedReplay.LaunchReplay();
    }

    public void DeleteReplay()
    {
        // This is set even when the delete is refused, so the detail panel stays closed for this
        // row.
        _preventDetail = true;

        if (LoadedReplay == null)
        {
            Debug.Log("Can't delete online replay yet.");
            return;
        }

        GenericSingleton<SaveLoadManager>.Instance.DeleteReplayData(LoadedReplay);

        // All action buttons are disabled until OnDeleteAnimDone removes the row.
        DLButton.interactable = false;
        PlayButton.interactable = false;
        RetryButton.interactable = false;
    }

    public void OnDeleteAnimDone()
    {
        // Focus moves to the next row, or to the panel's activator button when there is none,
        // before this row goes.
        if (_parentPanel.TrySelectNextField(this) == false)
        {
            _parentPanel.ActivatorButton.Select();
        }

        Destroy(gameObject);
        // Destroy takes effect at the end of the frame, so the row is still in the hierarchy when
        // navigation is rebuilt here.
        _parentPanel.ApplyChildNavigation();
    }
}
