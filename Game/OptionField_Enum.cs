/*
 * Shows an int option as a dropdown whose entries are built from an enum's names, then writes the
 * matching enum value back to the field. The enum type comes from an OptionEnumAttribute on the
 * field or from the field's own type. Picking an entry stores the value and then closes the
 * dropdown, handing focus back to the field's own selectable after a short real-time delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionField_Enum : OptionField<int, TMP_Dropdown>
{
    /// <summary>
    /// Null when the field has no OptionEnumAttribute; the field's own type is used then.
    /// </summary>
    private OptionEnumAttribute _dynamicEnumAttribute;

    public override void Init(OptionSubPanel parentPanel, FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        _dynamicEnumAttribute = fieldToUpdate?.GetCustomAttribute<OptionEnumAttribute>();

        if (_dynamicEnumAttribute != null)
        {
            // Options are filled before base.Init so the dropdown already has entries when the
            // field's value is applied.
            ChangeDisplayedEnum(_dynamicEnumAttribute.TargetEnum);
        }
        else
        {
            ChangeDisplayedEnum(fieldToUpdate?.FieldType);
        }

        base.Init(parentPanel, fieldToUpdate, attribute);
        
        // The store listener is added before the close listener, so the value is saved before
        // focus moves back.
        TargetSelectable.onValueChanged.AddListener(OnUserChangeValue);
        TargetSelectable.onValueChanged.AddListener(OnEnumValidatedCallback);
    }

    public override void UpdateDisplayedValue()
    {
        // Sets the index without raising onValueChanged, so showing a value does not write it
        // back.
        TargetSelectable.SetValueWithoutNotify(GetValueFromField());
        // The entries hold keys, not visible text; the child parser translates the shown caption.
        TargetSelectable.GetComponentInChildren<StringParser>(true)?.TranslateWithOwnText();
    }

    #region Input 

    public override void OnUserChangeValue(int param)
    {
        // Turns the dropdown index into the real enum value before it is stored.
        GetValueFromEnum(ref param);
        base.OnUserChangeValue(param);
    }

    #endregion
    
    #region Setup

    public void ChangeDisplayedEnum(System.Type enumType)
    {
        TargetSelectable.ClearOptions();
        TargetSelectable.AddOptions(GenerateFromEnum(enumType));
        GenerateOptionsNavigation(TargetSelectable);
    }
    
    private List<TMP_Dropdown.OptionData> GenerateFromEnum(System.Type enumType)
    {
        List<TMP_Dropdown.OptionData> dataList = new List<TMP_Dropdown.OptionData>();
        // Each entry is "option_" plus the lowercased enum name, in declaration order; a name High
        // gives "option_high".
        string[] enumNames = System.Enum.GetNames(enumType);

        for (int i = 0; i < enumNames.Length; i++)
        {
            dataList.Add(new TMP_Dropdown.OptionData("option_" + enumNames[i].ToLower()));
        }
        
        return dataList;
    }
    
    private void GenerateOptionsNavigation(TMP_Dropdown targetDropDown)
    {
        // The dropdown's four directions all point to the field's own selectable.
        targetDropDown.MakeNav(OwnSelectable, OwnSelectable, OwnSelectable, OwnSelectable, true);
        Selectable[] childSelectables = targetDropDown.template.GetComponent<ScrollRect>().content.GetComponentsInChildren<Selectable>();

        for (int i = 0; i < childSelectables.Length; i++)
        {
            // Each item links to the previous and next items, with indices passed through Modulo
            // on the item count.
            childSelectables[i].MakeNav(childSelectables[(i - 1).Modulo(childSelectables.Length)], childSelectables[(i + 1).Modulo(childSelectables.Length)]);
        }
    }
    
    private void GetValueFromEnum(ref int input)
    {
        // Maps by position: for an enum with values 0 and 10, index 1 becomes 10. An index past
        // the end is kept as it is.
        int[] values = (int[]) System.Enum.GetValues(_dynamicEnumAttribute?.TargetEnum ?? TargetFieldInfo.FieldType);
        if(input < values.Length)
            input = values[input];
    }

    #endregion
    
    #region MandatoryCallbacks

    protected override void SelectTargetSelectable()
    {
        base.SelectTargetSelectable();
        TargetSelectable.Show();
    }
    
    protected override void ReselectOwnSelectable()
    {
        // The dropdown is hidden at once, but focus returns only after the coroutine's 0.1-second
        // wait, counted in real time so a zero timeScale does not hold it.
        TargetSelectable.Hide();
        StartCoroutine(Baiz());
    }
    
    protected IEnumerator Baiz()
    {

        yield return new WaitForSecondsRealtime(0.1f);
        
        base.ReselectOwnSelectable();
    }
    
    protected override bool CancelCheck()
    {
        // The Submit button also ends editing for this field.
        return base.CancelCheck() || GameManager.ActiveRewiredPlayer.GetButtonDown("Submit");
    }

    private void OnEnumValidatedCallback(int unused)
    {
        ReselectOwnSelectable();
    }

    #endregion
}
