/*
 * Adds a typed Unity UI control to an option row: clicking the row selects that control and marks
 * the row as editing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
//Extension of the OptionField to Unity UI Specific fields (Selectables)
public abstract class OptionFieldUI<T> : OptionFieldBase where T : Selectable
{
    public T TargetSelectable;

    protected override void SelectTargetSelectable()
    {
        TargetSelectable.Select();
        _isEditing = true;

        base.SelectTargetSelectable();
    }

    public override bool IsCurrentSelectedIsTarget()
    {
        // Returns false until _hasSelectedTargetSelectable is set, whatever is selected.
        if (!_hasSelectedTargetSelectable || EventSystem.current == null)
        {
            return false;
        }
        else if (EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }
        else if(EventSystem.current.currentSelectedGameObject == TargetSelectable.gameObject)
        {
            return true;
        }
        else
        {
            // Also true when the selection is a child of the control, so focus inside it still
            // counts as being on the target.
            return EventSystem.current.currentSelectedGameObject.transform.IsChildOf(TargetSelectable.transform);
        }
    }
}
