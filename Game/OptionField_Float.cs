/*
 * Binds a float option to a slider whose bounds come from the field's RangeAttribute, or 0 to 10
 * without one. Values from the slider are clamped to the attribute's range before being stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using TMPro;

public class OptionField_Float : OptionField<float, Slider> 
{
    public RangeAttribute _rangeAttribute;

    public override void Init(OptionSubPanel parentPanel, FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        _rangeAttribute = fieldToUpdate?.GetCustomAttribute<RangeAttribute>();

        if (_rangeAttribute == null)
        {
            Debug.LogWarning("Float optionField doesn't have a range attribute, setting to defaultRange 0 - 10");
        }

        var min = _rangeAttribute?.min ?? 0f;
        var max = _rangeAttribute?.max ?? 10f;
        
        base.Init(parentPanel, fieldToUpdate, attribute);

        // Set after base.Init, so any value shown during base.Init is not yet limited by these
        // bounds.
        TargetSelectable.minValue = min;
        TargetSelectable.maxValue = max;
        
        TargetSelectable.onValueChanged.AddListener(OnUserChangeValue);
    }

    public override void OnUserChangeValue(float param)
    {
        if (_rangeAttribute != null)
        {
            // Clamping happens only when the attribute exists; the 0 to 10 fallback relies on the
            // slider's own limits.
            param = Mathf.Clamp(param, _rangeAttribute.min, _rangeAttribute.max);
        }
        
        base.OnUserChangeValue(param);
    }

    protected override void SelectTargetSelectable()
    {
        base.SelectTargetSelectable();
        // Editing begins as soon as the slider is selected.
        _isEditing = true;
    }
    
    public override void UpdateDisplayedValue()
    {
        TargetSelectable.value = GetValueFromField();
    }
}
