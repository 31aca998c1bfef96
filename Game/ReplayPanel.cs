/*
 * A menu panel that owns every ReplayDivNew under it and opens them one at a time. Opening the
 * panel makes each div check whether it needs filling, and once the panel is fully open it opens
 * FirstOpenDiv. Closing the panel closes every div. The same fill check runs when the application
 * gets focus back. While the panel is open, Escape from Rewired or the keyboard triggers the
 * return button.
 */
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Input;


public class ReplayPanel : MenuPanel
{
    public Button ReturnButton;

    public ReplayDivNew FirstOpenDiv;

    private ReplayDivNew[] _childrenReplayDiv;


    protected override void Awake()
    {
        base.Awake();
        // Inactive children are included, so hidden divs are managed too.
        _childrenReplayDiv = GetComponentsInChildren<ReplayDivNew>(true);
    }

    #region Open + Close Panel and div

    public override void Open()
    {
        base.Open();
        CheckChildrenPopulate();
    }

    public override void Close()
    {
        base.Close();
        ForceCloseChildrenDiv();
    }

    public override void OnIsOpen()
    {
        base.OnIsOpen();
        ForceOpenReplayDiv(FirstOpenDiv);
    }

    public void SwitchReplayDiv(ReplayDivNew target)
    {
        ForceOpenReplayDiv(target);
    }

    private void ForceOpenReplayDiv(ReplayDivNew targetDiv)
    {
        // Every div closes, the target included, before the target opens.
        ForceCloseChildrenDiv();
        targetDiv.Open();
    }

    private void ForceCloseChildrenDiv()
    {
        for (var i = 0; i < _childrenReplayDiv.Length; i++)
        {
            _childrenReplayDiv[i].Close();
        }
    }
    #endregion

    private void OnApplicationFocus(bool state)
    {
        // The non-short-circuit & evaluates both sides. The check runs only when focus comes back
        // and SaveLoadManager exists.
        if (GenericSingleton<SaveLoadManager>.IsInstantiated & state)
        {
            CheckChildrenPopulate();
        }
    }

    private void CheckChildrenPopulate()
    {
        for (var i = 0; i < _childrenReplayDiv.Length; i++)
        {
            _childrenReplayDiv[i].CheckNeedPopulate();
        }
    }

    private void Update()
    {
        if (IsOpen == false) return;

        if (GameManager.ActiveRewiredPlayer != null)
        {
            // Even the keyboard Escape key needs an active Rewired player.
            if (GameManager.ActiveRewiredPlayer.GetButtonDown("Escape") || GetKeyDown(KeyCode.Escape))
            {
                ReturnButton.onClick?.Invoke();
            }
        }
    }

    public override void Clear()
    {
        base.Clear();
        for (var i = 0; i < _childrenReplayDiv.Length; i++)
        {
            _childrenReplayDiv[i].UnPopulate();
            // Each cleared div then shows its empty-state entry.
            _childrenReplayDiv[i].AddNoDivFound();
        }

        if (GenericSingleton<SaveLoadManager>.IsInstantiated)
        {
            GenericSingleton<SaveLoadManager>.Instance.ClearDirectoryLastTimeAccess(); // not necessary, called on destroy
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GenericSingleton<SaveLoadManager>.IsInstantiated)
        {
            GenericSingleton<SaveLoadManager>.Instance.ClearDirectoryLastTimeAccess();
        }
    }

}
