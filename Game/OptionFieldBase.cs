/*
 * Base for one settings-menu row that edits a single GameData field by reflection. Init binds the
 * row to its panel, field and attribute, sets the title, registers the row with the panel, looks
 * up an optional GameData callback and shows the current value. Selecting or hovering the row
 * shows its title and description keys in the parent panel. Clicking it moves focus into the
 * subclass's own control, and Cancel or Submit on the active Rewired player returns focus to the
 * row's button and ends editing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class OptionFieldBase : MonoBehaviour, ISelectHandler, IPointerEnterHandler
{
    /// <summary>
    /// These key templates are used only when there is no OptionDynamicAttribute; for example,
    /// FieldName "Volume" gives "option_title_volume" and "option_desc_volume".
    /// </summary>
    public const string OPTIONFIELD_TITLE = "option_title_{0}";
    public const string OPTIONFIELD_DESC = "option_desc_{0}";
    public StringParser TitleStringParser;
    public Button OwnSelectable;

    public virtual string TypeName => "Base";

    protected bool _isEditing;

    [NonSerialized]
    public string FieldName;

    [NonSerialized]
    public OptionSubPanel ParentSubPanel;

    [NonSerialized]
    public FieldInfo TargetFieldInfo;
    [NonSerialized]
    public OptionDynamicAttribute AttributeInfo;
    protected MethodInfo OnOptionFieldUpdated;
    public virtual bool IsEditing { get => _isEditing; set => _isEditing = value; }

    protected bool _hasSelectedTargetSelectable;
    Coroutine _reselectCoroutine;

    public virtual void Init(OptionSubPanel parentPanel, FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        TargetFieldInfo = fieldToUpdate;
        AttributeInfo = attribute;
        ParentSubPanel = parentPanel;
        // FieldName must be set before the title calls below, because GetTitleString reads it when
        // there is no attribute.
        FieldName = GetFieldName();
        TitleStringParser.ForceText(GetTitleString());
        TitleStringParser.SetLocalisationKey(GetTitleString());
        // The Contains check keeps a repeated Init from registering the row twice.
        if (!parentPanel.ChildOptionFields.Contains(this))
        {
            parentPanel.ChildOptionFields.Add(this);
        }
        if(TargetFieldInfo != null)
        {
            OptionCallbackAttribute callbackAttribute = TargetFieldInfo.GetCustomAttribute<OptionCallbackAttribute>();
            if(callbackAttribute != null)
            {
                // The callback must be a public GameData method taking one FieldInfo; otherwise it
                // stays null, an error is logged, and value changes run without a callback.
                OnOptionFieldUpdated = typeof(GameData).GetMethod(callbackAttribute.TargetCallback, new Type[] { typeof(FieldInfo) });
                if(OnOptionFieldUpdated == null)
                {
                    Debug.LogErrorFormat(this, "Found {0} for field {1} but couldn't manage to find target method \"{2}\"", nameof(OptionCallbackAttribute), TargetFieldInfo.Name, callbackAttribute.TargetCallback);
                }
            }
        }
        OwnSelectable.onClick.RemoveListener(SelectTargetSelectable);
        OwnSelectable.onClick.AddListener(SelectTargetSelectable);

        // Runs last; listeners that subclasses add after base.Init are not attached yet, so this
        // first display writes nothing back.
        UpdateDisplayedValue();
    }

    protected virtual string GetFieldName()
    {
        return AttributeInfo?.OptionFieldName ?? TargetFieldInfo?.Name;
    }

    public abstract void UpdateDisplayedValue();

    public void OnSelect(BaseEventData eventData)
    {
        // Controller selection here and mouse hover in OnPointerEnter share OnSelectCustom, so
        // both update the description the same way.
        OnSelectCustom(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelectCustom(eventData);
    }

    public virtual void OnSelectCustom(BaseEventData eventData)
    {
        ParentSubPanel.ParentPanel.UpdateDesc(GetTitleString(), GetDescString());
    }

    public virtual string GetTitleString()
    {
        if (AttributeInfo == null)
        {
            return string.Format(OPTIONFIELD_TITLE, FieldName.ToLower());
        }
        else
        {
            return AttributeInfo.OptionFieldName;
        }
    }

    public virtual string GetDescString()
    {
        if (AttributeInfo == null)
        {
            return string.Format(OPTIONFIELD_DESC, FieldName.ToLower());
        }
        else
        {
            return AttributeInfo.OptionFieldName + "_desc";
        }
    }

    protected virtual void SelectTargetSelectable()
    {
    }

    public virtual void CancelUpdate()
    {
        // Needs both an active Rewired player and an EventSystem; without either, the press is
        // ignored.
        if (GameManager.ActiveRewiredPlayer != null && EventSystem.current != null && CancelCheck())
        {
            ReselectOwnSelectable();
        }
    }

    public virtual void SubmitUpdate()
    {
        if (GameManager.ActiveRewiredPlayer != null && EventSystem.current != null && SubmitCheck())
        {
            // Reselection waits one frame, and the stored coroutine handle stops repeated Submit
            // presses from starting a second one before it ends.
            if (_reselectCoroutine == null)
            {
                _reselectCoroutine = StartCoroutine(ReselectOwnSelectableDelay());
            }
        }
    }

    IEnumerator ReselectOwnSelectableDelay()
    {
        yield return null; 
        ReselectOwnSelectable();
        _reselectCoroutine = null; 
    }

    public virtual bool IsCurrentSelectedIsTarget()
    {
        return false;
    }

    protected virtual bool CancelCheck()
    {
        return GameManager.ActiveRewiredPlayer.GetButtonDown("Cancel");
    }

    protected virtual bool SubmitCheck()
    {
        return GameManager.ActiveRewiredPlayer.GetButtonDown("Submit");
    }

    protected virtual void ReselectOwnSelectable()
    {
        _isEditing = false;
        OwnSelectable.Select();
    }
}
