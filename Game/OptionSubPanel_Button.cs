/*
 * A button that opens one options sub-panel. It goes through the owner's apply check first, so
 * unapplied edits bring up the prompt before the panel switches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionSubPanel_Button : MonoBehaviour
{
    public Button TargetButton;
    public SelectableOverride SelectableOverride;
    public StringParser TitleStringParser;

    [System.NonSerialized]
    public OptionSubPanel TargetSubPanel;
    [System.NonSerialized]
    public OptionPanel_Dynamic ParentPanel;

    public void OnClickAction()
    {
        ParentPanel.CheckIfNeedApply(OpenParentPanel);
    }

    void OpenParentPanel()
    {
        ParentPanel.SwitchToSubPanel(TargetSubPanel);
    }

    void OnValidate()
    {
        // When this is left empty in the editor, it is filled from TargetButton.
        if (this.SelectableOverride == null)
            this.SelectableOverride = this.TargetButton.GetComponent<SelectableOverride>();
    }
}
