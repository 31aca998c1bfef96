/*
 * Base for collapsible replay lists laid out as a grid three columns wide. Populate runs
 * LoadPopulate, which shows a loading object and awaits the subclass's AskForObjectLoad. It then
 * destroys the placeholders and calls OnPopulateReady to fill BodyDiv. ApplyChildNavigation wires
 * navigation between fields and to ActivatorButton, and UpdateScrollBarPosition together with
 * Update eases the scroll view toward a selected field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ReplayDivNew : MonoBehaviour {
    public Button ActivatorButton;
    [Space] public Transform BodyDiv;
    public Transform LoadingParent;

    [Space] public GameObject LoadMoreObj;
    public GameObject NoReplayFoundObj, LoadingReplaysObj;

    [Space] public ReplayField ReplayFieldPrefab;

    [Space]
    public AnimationCurve ScrollBarSelectAnimation;

    protected Animator _animator, _buttonAnimator;
    /// <summary>
    /// Filled by subclasses from TryGetMaxIndex.
    /// </summary>
    protected int _maxIndexLoaded;

    /// <summary>
    /// Holds the loading, no-replay and load-more objects, which are destroyed together at the end
    /// of a load.
    /// </summary>
    List<GameObject> ClearOnLoad = new List<GameObject>();

    ScrollRect _scrollRectRef;

    float _startScrollBarValue, _targetScrollbarValue, _timeStampUpdateScrollRect;
    protected List<ReplayField> _allReplayField;

    #region MONOBEHAVIOR METHODS
    void Awake() {
        _animator = GetComponent<Animator>();
        _buttonAnimator = ActivatorButton.GetComponent<Animator>();
        _scrollRectRef = GetComponentInChildren<ScrollRect>();
    }

    void Update() {
        // Animates for the length of the curve, up to its last key, counted from the last
        // UpdateScrollBarPosition call.
        if (Time.time - _timeStampUpdateScrollRect < ScrollBarSelectAnimation.keys.Last().time) {
            _scrollRectRef.verticalNormalizedPosition = Mathf.Lerp(_startScrollBarValue, _targetScrollbarValue, ScrollBarSelectAnimation.Evaluate(Time.time - _timeStampUpdateScrollRect));
        }
    }
    #endregion MONOBEHAVIOR METHODS

    #region ACTIVATION
    public virtual void Open() {
        SetActive(true);
        BodyDiv.gameObject.SetActive(true);
    }

    public virtual void Close() => SetActive(false);

    public virtual void SetActive(bool state) {
        _buttonAnimator?.SetBool("ForceActive", state);
        _animator?.SetBool("Open", state);
        
        // Keeps the activator's right navigation in step with the open state.
        ApplyActivatorButtonNavigation();
    }

    public virtual void OnOpenComplete() {
        BodyDiv.GetComponentInChildren<ReplayField>()?.NavigationButton.Select();
    }

    public virtual void OnCloseComplete() {
        // Hides the body only if the div was not reopened while the close animation ran.
        if (!_animator.GetBool("Open")) BodyDiv.gameObject.SetActive(false);
    }
    #endregion ACTIVATION

    public virtual bool TrySelectNextField(ReplayField startingField) {
        // Built on the first call and reused afterwards.
        if (_allReplayField == null) _allReplayField = new List<ReplayField>(BodyDiv.GetComponentsInChildren<ReplayField>(true));
        if (_allReplayField.Count <= 1) return false;

        int fieldIndex = _allReplayField.IndexOf(startingField);

        if (fieldIndex != -1) {
            // Moves one forward, or one back from the last field. With three fields, 0 goes to 1
            // and 2 goes to 1.
            fieldIndex += fieldIndex + 1 >= _allReplayField.Count ? -1 : 1;

            _allReplayField[fieldIndex % _allReplayField.Count].NavigationButton.Select();
            return true;
        } else Debug.LogFormat("Field {0} not found in {1}", startingField.name, name);

        return false;
    }

    #region Population
    protected virtual bool TryGetMaxIndex(out int maxIndex) {
        maxIndex = -1;
        return false;
    }

    public virtual void CheckNeedPopulate() { }
    public virtual void RequestPopulate() => Populate();

    protected virtual void Populate() => StartCoroutine(LoadPopulate());

    /// <summary>
    /// Drops null entries and keeps the order of the rest.
    /// </summary>
    protected virtual List<T> ProcessPopulationArray<T>(T[] loadedArray) => new List<T>(loadedArray.Where(a => a != null));

    protected virtual IEnumerator LoadPopulate() {
        AddLoading();
        var loadRequest = AskForObjectLoad();
        yield return new WaitUntil(() => loadRequest.IsCompleted);

        // This runs after the load, so the loading object stays up until data is ready. It also
        // runs before OnPopulateReady, so the placeholders that method adds survive until the next
        // load.
        for (int i = 0; i < ClearOnLoad.Count; i++)
            Destroy(ClearOnLoad[i]);

        OnPopulateReady();
    }

    protected virtual async Task AskForObjectLoad() => await Task.Delay(0);

    protected virtual void OnPopulateReady() { }

    public virtual void UnPopulate() {
        if (SaveLoadManager.IsInstantiated)
            SaveLoadManager.Instance.ClearDirectoryLastTimeAccess();
    }

    #endregion

    #region Manage Div Content
    public void AddNoDivFound() => ClearOnLoad.Add(Instantiate(NoReplayFoundObj, LoadingParent, false));
    public void AddLoadMore() {
        ClearOnLoad.Add(Instantiate(LoadMoreObj, BodyDiv, false));
        ApplyChildNavigation();
    }
    public void AddLoading() => ClearOnLoad.Add(Instantiate(LoadingReplaysObj, LoadingParent, false));
    #endregion

    #region Selectable
    public void ApplyChildNavigation() {
        List<ReplayField> AllChilds = new List<ReplayField>();
        // Children without a ReplayField stay as null entries, so each index still matches its
        // grid cell.
        for (int i = 0; i < BodyDiv.childCount; i++) AllChilds.Add(BodyDiv.GetChild(i).GetComponent<ReplayField>());
        for (int i = 0; i < AllChilds.Count; i++) {
            if (AllChilds[i] == null) continue;

            // MakeNav takes up, down, left and right; in the first column, left goes to
            // ActivatorButton.
            AllChilds[i].NavigationButton.MakeNav(FindSelectableVertical(AllChilds, i, -1), FindSelectableVertical(AllChilds, i, 1), 
                i % 3 == 0 ? ActivatorButton : FindSelectableHorizontal(AllChilds, i, -1), FindSelectableHorizontal(AllChilds, i, 1));
        }

        ApplyActivatorButtonNavigation();
    }

    void ApplyActivatorButtonNavigation() {
        // With no children, the activator's navigation is left unchanged.
        if (BodyDiv.childCount == 0)
            return;

        // When the div is open, right from the activator goes to the first field; when it is
        // closed, that link is cleared.
        ActivatorButton.MakeNav(ActivatorButton.navigation.selectOnUp, ActivatorButton.navigation.selectOnDown, null, _animator.GetBool("Open") ? BodyDiv.GetChild(0).GetComponent<ReplayField>().NavigationButton : null);
    }

    Selectable FindSelectableHorizontal(List<ReplayField> list, int index, int direction) {
        for (int i = 1; i < 3; i++) {
            // Tries one step and then two along the row, with LoopAround given that row's bounds;
            // for index 4 these are 3 and 5.
            int newIndex = (index + i * direction).LoopAround(((index / 3) * 3), ((index / 3) * 3) + 2);
            if (newIndex <= list.Count - 1) {
                var target = list[newIndex]?.NavigationButton;
                if (target != null) return target;
            }
        }
        return null;
    }

    Selectable FindSelectableVertical(List<ReplayField> list, int index, int direction) {
        // Rounds the count up to whole rows plus one. For example, 7 fields give 9, so steps of 3
        // and 6 are tried with bounds 0 and 8.
        int checkCeiling = ((list.Count / 3) + 1) * 3;

        for (int i = 1; i < checkCeiling / 3; i++) {
            int newIndex = (index + i * 3 * direction).LoopAround(0, checkCeiling - 1);
            if (newIndex <= list.Count - 1) {
                var target = list[newIndex]?.NavigationButton;
                if (target != null) return target;
            }
        }
        return null;
    }
    #endregion

    #region Manage Scroll Position
    public void UpdateScrollBarPosition(RectTransform childSelected) {
        // Maps the field's depth to a scroll value: 150 units down gives 1 (top), and 150 short of
        // the body height gives 0. With a height of 1000, a field at -575 gives about 0.39.
        float scrollValue = Mathf.InverseLerp(BodyDiv.GetComponent<RectTransform>().sizeDelta.y - 150, 150, Mathf.Abs(childSelected.localPosition.y));

        // If the target is unchanged, no new animation starts.
        if (scrollValue == _targetScrollbarValue) return; ;

        _timeStampUpdateScrollRect = Time.time;
        _targetScrollbarValue = scrollValue;
        _startScrollBarValue = _scrollRectRef.verticalNormalizedPosition;
    }
    #endregion
}
