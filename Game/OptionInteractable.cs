/*
 * Shows its description in the parent OptionDiv when the pointer moves over it, using the
 * serialized key lowercased.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionInteractable : MonoBehaviour, IPointerEnterHandler {
    /// <summary>
    /// OptionDiv uses this as the down target of its open button.
    /// </summary>
    public Selectable TargetSelectable;

    [SerializeField] string _descriptionString = default;
    OptionDiv _parentOptionDiv;

    void Awake() {
        _parentOptionDiv = GetComponentInParent<OptionDiv>();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _parentOptionDiv.SetDescriptiveTextKey(_descriptionString.ToLower());
    }
}
