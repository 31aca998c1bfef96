/*
 * Adds hover and click sounds and Animator triggers to a UI Selectable, treating pointer enter and
 * exit like select and deselect. IsSelected stops the highlight from repeating, and the static
 * fields record the most recently highlighted and activated Selectables across every instance.
 * Each Animator parameter is set only after HasParameter confirms it exists. Every path tolerates
 * a missing Animator, in which case only the sounds and the state are updated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

[RequireComponent(typeof(Selectable))]
public class SelectableOverride : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerClickHandler, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler

{
    public static Selectable LastSelectableHighLighted;
    public static Selectable LastSelectableHighActivated;

    private Animator _animator;
    private Selectable _selectable;

    [SerializeField, FMODUnity.EventRef] private string OnHoverSound;
    [SerializeField, FMODUnity.EventRef] private string OnActivateSound;

    /// <summary>
    /// When true, a non-interactable Selectable ignores clicks, presses, hovers and deselection.
    /// </summary>
    [SerializeField] private bool _interactableDependent = true;

    [HideInInspector] public bool IsSelected;

    /// <summary>
    /// Starts as true, so the Normal trigger is replayed only when the control becomes
    /// non-interactable and then interactable again.
    /// </summary>
    private bool _lastInteractableState = true;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _selectable = GetComponent<Selectable>();
    }

    private void Update()
    {
        if (_selectable == null)
        {
            enabled = false;
            return;
        }

        // Disables itself once the current EventSystem's object is inactive, and nothing here
        // re-enables it.
        if (EventSystem.current != null && !EventSystem.current.gameObject.activeInHierarchy)
            enabled = false;

        if (_animator == null)
            return;
        
        if(_selectable.interactable != _lastInteractableState)
        {
            if(_selectable.interactable)
            {
                SetTriggerOverride("Normal");
            }

            _lastInteractableState = _selectable.interactable;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        if (_interactableDependent && !_selectable.interactable)
            return;

        // The sound plays even without an Animator, but the activated record below is kept only
        // when an Animator exists.
        FMODUnity.RuntimeManager.PlayOneShot(OnActivateSound);
        
        if (_animator == null)
            return;

        LastSelectableHighActivated = _selectable;
        ResetTriggerOverride("Highlighted");
        SetTriggerOverride("Activated");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_interactableDependent && !_selectable.interactable)
            return;

        if (_animator == null)
            return;

        ResetTriggerOverride("Highlighted");
        SetTriggerOverride("Pressed");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Null event data is acceptable because OnSelect and OnDeselect never read it.
        OnSelect(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeselect(null);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (IsSelected)
            return;
        
        if (_interactableDependent && !_selectable.interactable)
            return;

        if(LastSelectableHighActivated != _selectable)
            FMODUnity.RuntimeManager.PlayOneShot(OnHoverSound);

        LastSelectableHighLighted = _selectable;
        IsSelected = true;

        if (_animator == null)
            return;

        SetTriggerOverride("Highlighted");
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // This guard mirrors the one in OnSelect, so an exit without a prior enter does nothing.
        if (!IsSelected)
            return;

        if (_interactableDependent && !_selectable.interactable)
            return;

        IsSelected = false;

        if (_animator == null)
            return;

        // Clears a pending Highlighted trigger so that it cannot fire after the return to Normal.
        ResetTriggerOverride("Highlighted");
        SetTriggerOverride("Normal");
    }

    public void SetButtonActive(float active)
    {
        // Forwards the value to the Animator's Active float, if that parameter exists.
        SetFloatOverride("Active", active);
    }

    private void SetTriggerOverride(string triggerName)
    {
        if (_animator == null)
            return;

        // Checking HasParameter avoids Animator warnings for parameters a controller lacks, so one
        // component works with differently built controllers.
        if(_animator.HasParameter(triggerName))
            _animator.SetTrigger(triggerName);
    }

    private void ResetTriggerOverride(string triggerName)
    {
        if (_animator == null)
            return;

        if (_animator.HasParameter(triggerName))
            _animator.ResetTrigger(triggerName);
    }

    private void SetBoolOverride(string boolName, bool value)
    {
        if (_animator == null)
            return;

        if(_animator.HasParameter(boolName))
            _animator.SetBool(boolName, value);
    }

    private void SetFloatOverride(string floatName, float value)
    {
        if (_animator == null)
            return;

        if(_animator.HasParameter(floatName))
            _animator.SetFloat(floatName, value);
    }
}
