/*
 * Edits an int GameData field through a dropdown whose entries come from a GameData array named by
 * OptionArrayAttribute. Init fills the options before base.Init so the stored index can be shown,
 * then attaches listeners that store the new index and close the list. Opening the row shows the
 * list, and choosing, Submit or Cancel hides it and returns focus to the row after a short
 * real-time wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionField_Array : OptionField<int, TMP_Dropdown>
{
    OptionArrayAttribute _dynamicEnumAttribute;

    public override void Init(OptionSubPanel parentPanel, FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        // The attribute is read first because ChangeDisplayedEnum builds the options from its
        // ArrayName.
        _dynamicEnumAttribute = fieldToUpdate?.GetCustomAttribute<OptionArrayAttribute>();
        ChangeDisplayedEnum(_dynamicEnumAttribute.ArrayName);
        base.Init(parentPanel, fieldToUpdate, attribute);
        // These listeners are added after base.Init so the initial display does not write back;
        // the write listener comes first, so the value is stored before the list closes.
        TargetSelectable.onValueChanged.AddListener(OnUserChangeValue);
        TargetSelectable.onValueChanged.AddListener(OnEnumValidatedCallback);
    }

    public override void UpdateDisplayedValue()
    {
        TargetSelectable.SetValueWithoutNotify(GetValueFromField());
        var parser = TargetSelectable.GetComponentInChildren<StringParser>(true);
        if(parser != null)
        {
            parser.TranslateWithOwnText();
        }
    }

    public override void OnUserChangeValue(int param)
    {
        GetValueFromEnum(ref param);
        base.OnUserChangeValue(param);
    }

    public void ChangeDisplayedEnum(string arrayName)
    {
        TargetSelectable.ClearOptions();
        TargetSelectable.AddOptions(GenerateFromArrayName(arrayName));

        GenerateOptionsNavigation(TargetSelectable);
    }

    List<TMP_Dropdown.OptionData> GenerateFromArrayName(string arrayName)
    {
        List<TMP_Dropdown.OptionData> result = new List<TMP_Dropdown.OptionData>();
        // Reads the named field, static or instance, public or not, from a new GameData, so the
        // entries come from its initial value and not from the player's save.
        FieldInfo info = typeof(GameData).GetField(_dynamicEnumAttribute.ArrayName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField);

        // The cast needs an array of reference-type elements.
        object[] values = (object[])info.GetValue(new GameData());

        for (int i = 0; i < values.Length; i++)
        {
            // For example, the value "High" becomes the key "option_high".
            result.Add(new TMP_Dropdown.OptionData("option_" + values[i].ToString().ToLower()));
        }
        return result;
    }

    void GenerateOptionsNavigation(TMP_Dropdown targetDropDown)
    {
        targetDropDown.MakeNav(OwnSelectable, OwnSelectable, OwnSelectable, OwnSelectable);
        // Options wrap around: with 3 entries, entry 0 links to entries 2 and 1.
        Selectable[] options = targetDropDown.template.GetComponent<ScrollRect>().content.GetComponentsInChildren<Selectable>();
        for (int i = 0; i < options.Length; i++)
        {
            options[i].MakeNav(options[(i - 1).Modulo(options.Length)], options[(i + 1).Modulo(options.Length)]);
        }
    }

    void GetValueFromEnum(ref int input)
    {

    }

    protected override void SelectTargetSelectable()
    {
        base.SelectTargetSelectable();
        TargetSelectable.Show();
    }

    protected override void ReselectOwnSelectable()
    {
        // this is needed because it causes this object to not get selected otherwise (the coroutine of ReselectOwnSelectable needs to start while this gameobject is still active)
        TargetSelectable.Hide();
        StartCoroutine(Baiz());
    }

    protected IEnumerator Baiz()
    {
        // Uses a real-time wait so it still runs when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.1f);
        base.ReselectOwnSelectable();
    }

    protected override bool CancelCheck()
    {
        // Submit also counts as cancel, so confirming in the open list closes it and returns focus
        // to the row.
        return base.CancelCheck() || GameManager.ActiveRewiredPlayer.GetButtonDown("Submit");
    }

    private void OnEnumValidatedCallback(int unused)
    {
        ReselectOwnSelectable();
    }
}
