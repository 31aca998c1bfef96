/*
 * Runs the debug console panel: it shows or hides the panel's canvas, canvas group and scroll rect
 * and tells ConsoleV about each change. Each frame, Update asks GameManager whether the open or
 * close input fired, and the canvas group's interactable flag serves as the open state. Init also
 * waits for SaveLoadManager to exist, then loads the local player data into the session instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DebugManager : GenericSingleton<DebugManager>
{
    #region Members
    [HideInInspector]
    public bool NoclipState;

    private ScrollRect _ownScrollRect;
    private CanvasGroup _ownCanvasGroup;

    public Canvas _ownCanvas;
    #endregion Members

    protected override void Init()
    {
        StartCoroutine(WaitForSaveLoadManager());
    }

    IEnumerator WaitForSaveLoadManager()
    {
        // The wait is needed because SaveLoadManager may not be initialised yet when this
        // singleton starts.
        yield return new WaitForManager<SaveLoadManager>();
        PlayerDataPack._SessionInstance = GenericSingleton<SaveLoadManager>.Instance.LoadLocalPDP();
    }

    void Start()
    {
        if (_ownCanvas == null)
        {
            _ownCanvas = GetComponentInChildren<Canvas>(true);
        }

        _ownCanvasGroup = GetComponentInChildren<CanvasGroup>(true);
        _ownScrollRect = GetComponentInChildren<ScrollRect>(true);
        // Starts closed, which also sets interactable to false so that Update treats the panel as
        // closed.
        Close();
    }

    void Update()
    {
        // interactable is the only open/closed state, so Open and Close must both keep it in step
        // with visibility.
        if (_ownCanvasGroup.interactable)
        {
            // Escape closes the panel here, in addition to GameManager's close input.
            if (Input.GetKeyDown(KeyCode.Escape) || GenericSingleton<GameManager>.Instance.CanCloseConsole())
            {
                Close();
            }
        }
        else
        {
            if (GenericSingleton<GameManager>.Instance.CanOpenConsole())
            {
                Open();
            }
        }
    }

    public void ToggleDebugPanel()
    {
        if (_ownCanvasGroup.interactable)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        _ownCanvasGroup.alpha = 1;
        _ownCanvasGroup.blocksRaycasts = _ownCanvasGroup.interactable = true;
        _ownCanvas.enabled = true;
        _ownScrollRect.enabled = true;

        GenericSingleton<ConsoleV>.Instance.OnOpen();
    }

    public void Close()
    {
        _ownCanvasGroup.alpha = 0;
        _ownCanvasGroup.blocksRaycasts = _ownCanvasGroup.interactable = false;
        _ownCanvas.enabled = false;
        _ownScrollRect.enabled = false;

        GenericSingleton<ConsoleV>.Instance.OnClose();
    }

    public void ToggleNoClip()
    {
        NoclipState = !NoclipState;
    }
}
