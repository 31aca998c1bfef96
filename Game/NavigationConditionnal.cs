/*
 * A selectable that forwards focus: when selected it waits one frame, then selects
 * PossibleSelectables[ActiveSelectable], which ChangeActiveSelectable sets.
 */
using System.Collections;
using UnityEngine.UI;

public class NavigationConditionnal : Selectable
{
    public int ActiveSelectable;
    public Selectable[] PossibleSelectables;

    public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        StartCoroutine(DelaySelection());
    }

    private IEnumerator DelaySelection()
    {
        yield return null;
        PossibleSelectables[ActiveSelectable].Select();
    }

    public void ChangeActiveSelectable(int newValue)
    {
        // No range check here; the index must be valid for PossibleSelectables when this object is
        // next selected.
        ActiveSelectable = newValue;
    }
}
