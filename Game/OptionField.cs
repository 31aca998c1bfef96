/*
 * Binds a row to a GameData field of type T1. A user edit marks the panel dirty, is written into
 * the panel's TempGameData copy and is then passed to the optional callback. TypeName gives T1's
 * full name, for example "System.Boolean".
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class OptionField<T1, T2> : OptionFieldUI<T2> where T2 : Selectable
{
    public override string TypeName => _typeStoredOverride.ToString();

    private Type _typeStoredOverride = typeof(T1);

    public virtual void OnUserChangeValue(T1 param)
    {
        ParentSubPanel.ParentPanel.IsDirty = true;
        TargetFieldInfo.SetValue(ParentSubPanel.ParentPanel.TempGameData, param);
        OnOptionFieldUpdated?.Invoke(ParentSubPanel.ParentPanel.TempGameData, new object[] { param});
    }

    public T1 GetValueFromField()
    {
        return (T1)TargetFieldInfo.GetValue(ParentSubPanel.ParentPanel.TempGameData);
    }
}
