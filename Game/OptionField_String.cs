/*
 * Binds a string option to a TextMeshPro input field. Each change strips matches of the
 * attribute's banned pattern, truncates to its maximum length, writes the result back into the box
 * and stores it. Selecting the box starts editing and ending the edit returns focus to the field's
 * own selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;

public class OptionField_String : OptionField<string, TMP_InputField>
{
    private OptionStringAttribute _fieldAttribute;
    
    public override void Init(OptionSubPanel parentPanel, FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        _fieldAttribute = fieldToUpdate?.GetCustomAttribute<OptionStringAttribute>();

        base.Init(parentPanel, fieldToUpdate, attribute);

        TargetSelectable.onSelect.AddListener(OnSelect);
        TargetSelectable.onValueChanged.AddListener(OnUserChangeValue);
        TargetSelectable.onEndEdit.AddListener(OnEndEdit);
    }

    public override void UpdateDisplayedValue()
    {
        TargetSelectable.text = GetValueFromField();
    }

    public override void OnUserChangeValue(string param)
    {
        // Without an attribute the limit equals the text's own length, so nothing is cut.
        var maxLength = _fieldAttribute?.MaxLength ?? param.Length;
        
        if (!string.IsNullOrWhiteSpace(_fieldAttribute?.BannedRegEx))
        {
            // Banned text is removed before truncation, so the limit counts only kept characters.
            param = new Regex(_fieldAttribute?.BannedRegEx).Replace(param,"");
        }
        
        // With MaxLength 5, "hello world" becomes "hello".
        param =  param.Substring(0, Mathf.Min(param.Length, maxLength));

        TargetSelectable.text = param;
        
        base.OnUserChangeValue(param);
    }

    public override void SubmitUpdate()
    {
        // Pressing Space while typing does not trigger the submit handling.
        if(!Input.GetKeyDown(KeyCode.Space))
            base.SubmitUpdate();
    }

    #region Callbacks

    protected override bool CancelCheck()
    {
        // Editing never ends through the cancel check; it ends through onEndEdit.
        return false;
    }

    protected void OnSelect(string txt)
    {
        _isEditing = true;
    }
    
    protected void OnEndEdit(string unused)
    {
        ReselectOwnSelectable();
    }

    #endregion
}
