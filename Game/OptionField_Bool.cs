/*
 * Shows a bool GameData field as a toggle. Clicking the row flips the toggle instead of moving
 * focus into it, and the toggle's change listener stores the new value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionField_Bool : OptionField<bool, Toggle>
{
    public override void Init(OptionSubPanel parentPanel, System.Reflection.FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        base.Init(parentPanel, fieldToUpdate, attribute);
        TargetSelectable.onValueChanged.AddListener(OnUserChangeValue);
    }

    public override void UpdateDisplayedValue()
    {
        TargetSelectable.isOn = GetValueFromField();
    }

    protected override void SelectTargetSelectable()
    {
        TargetSelectable.isOn = !TargetSelectable.isOn;
    }
}
