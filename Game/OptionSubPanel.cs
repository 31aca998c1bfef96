/*
 * One page of the options menu: a canvas and a container of option fields, linked to the button
 * that opens it and to the OptionPanel_Dynamic that owns it. Opening and closing change the
 * container, the canvas and the button state together. Navigation links each visible field to its
 * neighbours, with Left leading back to the panel button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OptionSubPanel : MonoBehaviour
{
    [Header("Static Refs")]
    public Transform Container;
    public Canvas CanvasRef;
    public OptionDynamicAttribute.ConsoleDependencyEnum ConsoleDependency;

    [Header("Dynamic Refs")]
    public string PanelName;
    public OptionSubPanel_Button ParentButtonRef;

    public List<OptionFieldBase> ChildOptionFields = new List<OptionFieldBase>();
    [System.NonSerialized]
    public OptionPanel_Dynamic ParentPanel;

    #region Activation Scripts
    /// <summary>
    /// The open state is read from the canvas, and SetActive keeps the canvas and container in
    /// step.
    /// </summary>
    public bool IsOpen { get { return CanvasRef.enabled; }  }


    public void SetActive(bool active)
    {
        Container.gameObject.SetActive(active);
        CanvasRef.enabled = active;

        // update button
        ParentButtonRef.SelectableOverride.SetButtonActive(active? 1 : 0);
    }

    public virtual void OnOpen()
    {
        // It then selects the first field; First() throws when the panel has no fields.
        this.SetActive(true);
        // For Controller support
        ChildOptionFields.First().OwnSelectable.Select();
    }

    public virtual void OnClose()
    {
        this.SetActive(false);

        // Closing clears the editing flag on every field without calling CancelUpdate.
        for (int i = 0; i < ChildOptionFields.Count; i++)
        {
            ChildOptionFields[i].IsEditing = false;
        }
    }
    #endregion

    #region Options Scripts
    public void UpdateFields()
    {
        for (int i = 0; i < ChildOptionFields.Count; i++)
        {
            ChildOptionFields[i].UpdateDisplayedValue();
        }
    }

    public void ProcessNavigation()
    {
        // Only fields whose own GameObject is active are linked. For example, with 3 active
        // fields, field 1 gets field 0 as up and field 2 as down, and every field gets the panel
        // button as left.
        List<OptionFieldBase> activeSelectables = ChildOptionFields
            .Where(a => a.gameObject.activeSelf)
            .ToList();

        // Prepare options navigation
        for (int i = 0; i < activeSelectables.Count; i++)
        {
            activeSelectables[i].OwnSelectable.MakeNav(
                activeSelectables[(i - 1).Modulo(activeSelectables.Count)].OwnSelectable,
                activeSelectables[(i + 1).Modulo(activeSelectables.Count)].OwnSelectable,
                ParentButtonRef.TargetButton
                );
        }
    }

    /// <summary>
    /// These forward apply and cancel from this panel's UI to the owning menu.
    /// </summary>
    public void SendApply()
    {
        ParentPanel.ApplyModification();
    }

    public void SendCancelApply()
    {
        ParentPanel.CancelModifications();
    }
    #endregion
}
