/*
 * A row whose control is a plain button: clicking the row clicks the button, nothing is shown or
 * written, the title is whatever text the title parser already holds, and the description is
 * empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionField_Button : OptionField<bool, Button>
{
    public override void Init(OptionSubPanel parentPanel, System.Reflection.FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        base.Init(parentPanel, fieldToUpdate, attribute);
    }

    public override void UpdateDisplayedValue()
    {
    }

    protected override void SelectTargetSelectable()
    {
        TargetSelectable?.SelfClick();
    }

    public override string GetTitleString()
    {
        return TitleStringParser.TargetTextField.text;
    }

    public override string GetDescString()
    {
        return "";
    }

    protected override string GetFieldName()
    {
        return "";
    }
}
