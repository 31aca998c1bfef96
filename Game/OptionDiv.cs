/*
 * Collapsible section of the options panel with its own animator, description text and opening
 * button. Opening it closes every sibling section through OptionPanel and links the open button
 * downward to the first OptionInteractable. LateUpdate points the scrollbar's right navigation
 * back at whatever was selected before it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionDiv : MonoBehaviour {

    [SerializeField] Scrollbar MainScrollBar;
    [SerializeField] StringParser _descriptiveText;
    [SerializeField] Button _openDivButton;
    Animator _animator;
    OptionPanel _parentPanel;
    GameObject _previousSelectable;
    Navigation _tempNav;

    void Start() {
        _parentPanel = GetComponentInParent<OptionPanel>();
        _animator = GetComponent<Animator>();
        // Starts with an empty description until an option is hovered.
        SetDescriptiveTextKey("");
    }

    public void Open() {
        // This also closes this section, so the steps below reapply its open state.
        _parentPanel.CloseAllGameDivs();

        ProcessOpenButtonNavigation(true);
        // Rebuilds the layout at once, so sizes are current before the open animation plays.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        if (!_animator.GetBool("Open")) _animator.SetBool("Open", true);
    }

    public void Close() {
        ProcessOpenButtonNavigation(false);
        if (_animator.GetBool("Open")) _animator.SetBool("Open", false);
    }

    void LateUpdate() {
        if(EventSystem.current == null) {
            return;
        }
        // Acts only when the selection changes. The current object is recorded after the scrollbar
        // check, so ProcessScrollBarNavigation still sees the previous selection.
        if (_previousSelectable != EventSystem.current.currentSelectedGameObject) {
            if (EventSystem.current.currentSelectedGameObject == MainScrollBar.gameObject) ProcessScrollBarNavigation();
            _previousSelectable = EventSystem.current.currentSelectedGameObject;
        }
    }

    void ProcessScrollBarNavigation() {
        if (_previousSelectable == null) return;
        // navigation is a struct, so it is copied, edited and assigned back.
        _tempNav = MainScrollBar.navigation;
        _tempNav.selectOnRight = _previousSelectable.GetComponent<Selectable>();
        MainScrollBar.navigation = _tempNav;
    }

    void ProcessOpenButtonNavigation(bool open) {
        _tempNav = _openDivButton.navigation;
        // On close, down navigation from the button is cleared.
        _tempNav.selectOnDown = open ? GetComponentInChildren<OptionInteractable>(true).TargetSelectable : null;
        _openDivButton.navigation = _tempNav;
    }

    public void SetDescriptiveTextKey(string newKey) => _descriptiveText.SetLocalisationKey(newKey);
}
