/*
 * Runs one scrolling list of replay buttons built from LevelData entries. Scrolling works by
 * easing the VerticalLayoutGroup's top padding toward a target offset that lies between a negative
 * lowest value and zero. The mouse wheel, child selection and SetOffsetPercentage all move the
 * target, and Update eases the padding toward it and keeps the scrollbar in step. PopulateOverTime
 * creates one entry for each completed level that has a saved replay, one every 0.05 seconds. It
 * then works out the lowest offset again and hides the scrollbar when the content fits.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplayDiv : MonoBehaviour, IScrollHandler
{
    public Button ButtonActivate;
    public Transform BodyDiv;
    public VerticalLayoutGroup _layoutGroup;
    public ReplayDetail DetailDiv;
    public ReplaySelectable ReplayObject; //Buttons
    public GameObject LoadMoreSelectable;
    public GameObject NoReplayFound;

    public float ScrollSpeed = 5f;

    [Space]
    public bool UsePersistentFolder = true;

    private Animator _animator;
    private Scrollbar _childBar;

    private float _targetOffsetValue;
    /// <summary>
    /// This is the most negative top padding allowed, and it is zero or below. Zero means the
    /// content fits and no scrolling is possible.
    /// </summary>
    private float _LowestOffsetValue;
    private RectOffset _tempOffset;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _childBar = GetComponentInChildren<Scrollbar>(true);
        SetActive(false);
    }
    private void Update()
    {
        var childBarNavigation = _childBar.navigation;
        childBarNavigation.selectOnLeft = _childBar.FindSelectableOnLeft();
        _childBar.navigation = childBarNavigation;

        var roundedTarget = Mathf.RoundToInt(_targetOffsetValue);
        if (roundedTarget != _layoutGroup.padding.top)
        {
            UpdateTempRectOffset();
            var nextTop = Mathf.Lerp(_tempOffset.top, roundedTarget, 10f * Time.deltaTime);
            // The rounding goes toward the target, so each frame moves at least one pixel and
            // small gaps still close. Example: from 0 toward -3 with a step of 0.16, Lerp gives
            // -0.48 and FloorToInt gives -1.
            _tempOffset.top = roundedTarget > _tempOffset.top ? Mathf.CeilToInt(nextTop) : Mathf.FloorToInt(nextTop);
            _layoutGroup.padding = _tempOffset;
            // The scrollbar follows the target, not the eased padding. A target of half the lowest
            // offset gives a value of 0.5.
            _childBar.value = Mathf.InverseLerp(0, _LowestOffsetValue, _targetOffsetValue);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        float val = eventData.scrollDelta.y;
        // A positive wheel delta raises the target toward zero, and the result is clamped between
        // the lowest offset and zero.
        _targetOffsetValue = Mathf.Clamp(_targetOffsetValue + val * ScrollSpeed, _LowestOffsetValue, 0);
    }

    public void OnChildSelected(RectTransform element)
    {
        // Child y positions are zero or negative going down. A child below 80% of the body height
        // moves the target so the child sits on that line. Example: with height 400 and y at -500,
        // the target changes by 320 - 500 = -180. A child above the top moves the target down by
        // its y.
        if (-element.anchoredPosition.y > BodyDiv.GetComponent<RectTransform>().sizeDelta.y * 0.8f)
        {
            _targetOffsetValue += (BodyDiv.GetComponent<RectTransform>().sizeDelta.y * 0.8f) + element.anchoredPosition.y;
        }
        else if (-element.anchoredPosition.y < 0)
        {
            _targetOffsetValue += element.anchoredPosition.y;
        }
    }
    private void UpdateTempRectOffset()
    {
        _tempOffset = new RectOffset(_layoutGroup.padding.left, _layoutGroup.padding.right, _layoutGroup.padding.top, _layoutGroup.padding.bottom);
    }

    public void SetOffsetPercentage(float percent)
    {
        // A percent of 0 gives the top and 1 gives the lowest offset. Mathf.Lerp clamps values
        // outside 0 to 1.
        _targetOffsetValue = Mathf.Lerp(0, _LowestOffsetValue, percent);
    }

    public void SetActive(bool state)
    {
        _animator.SetBool("Open", state);
    }

    public bool CanUnpopulate(LevelData[] replaysToAdd, int startingIndex)
    {
        // Only entries before the first null count. When the array has no null, every entry
        // counts.
        var maxIndex = Array.IndexOf(replaysToAdd, null);
        if (maxIndex < 0) maxIndex = replaysToAdd.Length;

        if (maxIndex <= startingIndex)
        {
            return false;
        }

        for (int i = startingIndex; i < maxIndex; i++)
        {
            if (replaysToAdd[i].IsComplete && GenericSingleton<SaveLoadManager>.Instance.FindReplayDataForLevel(replaysToAdd[i]))
            {
                return true;
            }
        }

        return false;
    }
    public void Populate(LevelData[] replaysToAdd, int startingIndex)
    {
        StartCoroutine(PopulateOverTime(replaysToAdd, startingIndex));
    }
    private IEnumerator PopulateOverTime(LevelData[] replaysToAdd, int startingIndex)
    {
        if (replaysToAdd == null)
        {
            yield break;
        }

        var maxIndex = Array.IndexOf(replaysToAdd, null);
        if (maxIndex < 0) maxIndex = replaysToAdd.Length;

        if (maxIndex <= startingIndex)
        {
            yield break;
        }

        // Each slot matches an array position, so skipped entries leave null gaps, and Array.Find
        // later takes the first entry that is not null.
        var createdSelectables = new Selectable[maxIndex - startingIndex];
        for (int i = startingIndex; i < maxIndex; i++)
        {
            if (replaysToAdd[i].IsComplete && GenericSingleton< SaveLoadManager>.Instance.FindReplayDataForLevel(replaysToAdd[i]))
            {
                var prefabInstantiate = Instantiate(ReplayObject.gameObject, BodyDiv, false);

                var newReplayDiv = prefabInstantiate.GetComponent<ReplaySelectable>();
                newReplayDiv.Init(replaysToAdd[i]);

                if (newReplayDiv != null) 
                    createdSelectables[i - startingIndex] = newReplayDiv.GetComponentInChildren<ReplaySelectable>(true);

                yield return new WaitForSeconds(0.05f);
            }
        }

        var firstCreated = Array.Find(createdSelectables, s => s != null);
        if (createdSelectables.Length > 0  && firstCreated != null)
        {
            // This assumes every child is as tall as the first created item. Example: height 90,
            // spacing 10, six children and a 400 body give -(100*6)+400 = -200.
            _LowestOffsetValue = -(((RectTransform)firstCreated.transform).sizeDelta.y + _layoutGroup.spacing) * BodyDiv.childCount + BodyDiv.GetComponent<RectTransform>().sizeDelta.y;
        }

        // When the content is shorter than the body, the result would be positive, so it is
        // clamped to zero and the scrollbar is hidden.
        if (_LowestOffsetValue >= 0)
        {
            _LowestOffsetValue = 0;
            _childBar.gameObject.SetActive(false);
        }
        else
        {
            _childBar.gameObject.SetActive(true);
        }

        if (BodyDiv.childCount != 0)
        {
            var btnNavigation = ButtonActivate.navigation;
            // Moving down from the activator button goes to the first child.
            btnNavigation.selectOnDown = BodyDiv.GetChild(0).GetComponent<Selectable>();
            ButtonActivate.navigation = btnNavigation;
        }
    }
    public void UnPopulate() // To use with removing level
    {
        int count = BodyDiv.childCount;

        for (int i = count - 1; i >= 0; i--)
        {
            Destroy(BodyDiv.GetChild(i).gameObject);
        }

        _LowestOffsetValue = 0;
        Debug.Log("Div " + name + " UnPopulated");
    }

    public void AddNoDivFound()
    {
        Instantiate(NoReplayFound.gameObject, BodyDiv, false);
    }

    public void AddLoadMore()
    {
        Instantiate(LoadMoreSelectable.gameObject, BodyDiv, false);

        ApplyChildNavigation();
    }

    public void ApplyChildNavigation()
    {
        for (var i = 0; i < BodyDiv.childCount; i++)
        {
            var childSelectable = BodyDiv.GetChild(i)?.GetComponentInChildren<Selectable>(true);
            if (childSelectable == null) continue;

            var selectableNav = childSelectable.navigation;

            // The first child goes up to the activator button and the last child has no down link.
            // The scrollbar is the left target only while scrolling is possible.
            selectableNav.selectOnUp = i == 0 ? ButtonActivate : BodyDiv.GetChild(i - 1).GetComponentInChildren<Selectable>(true);
            selectableNav.selectOnDown = i == BodyDiv.childCount - 1 ? null : BodyDiv.GetChild(i + 1).GetComponentInChildren<Selectable>(true);
            selectableNav.selectOnLeft = _LowestOffsetValue < 0 ? (Selectable)_childBar : null;

            childSelectable.navigation = selectableNav;
        }
    }
}
