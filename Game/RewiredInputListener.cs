/*
 * Invokes OnTrigger when the active Rewired player's buttons are pressed, held or released,
 * whichever InputType selects, for the action named in ActionName, or for any action when it is
 * "Any". Subscription waits for the GameManager singleton, retried from Update each frame until it
 * exists, and is undone in OnDestroy. ButtonSelfClick clicks a UI button unless a parent
 * CanvasGroup blocks interaction.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RewiredInputListener : MonoBehaviour
{
    public UnityEvent OnTrigger;
    public string ActionName = "Any";
    public InputState InputType;
    private bool _isInit = false;

    private void Start() => Init();

    private void Init()
    {
        if (!GenericSingleton<GameManager>.IsInstantiated)
        {
            // We don't need this class to initialize without the GameManager
            return;
        }
        
        // Set first so Update stops retrying and OnDestroy knows the delegates were added.
        _isInit = true;
        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputHeld, UpdateLoopType.Update, InputActionEventType.ButtonPressed);
        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);
    }

    private void Update()
    {
        if (!_isInit)
        {
            Init();
        }
    }

    protected virtual void CheckInput(InputActionEventData data)
    {
        // Input is ignored while the component is disabled or the console is open.
        if (!isActiveAndEnabled || GenericSingleton<ConsoleV>.Instance.IsOpen)
            return;        

        // Events whose axis mode is relative never trigger.
        if(data.GetAxisCoordinateMode() == AxisCoordinateMode.Relative)
            return;

        if (data.actionName == ActionName || ActionName == "Any")
        {
            OnTrigger.Invoke();
        }
    }

    protected virtual void OnInputDown(InputActionEventData data)
    {
        if(InputType == InputState.Down)
        {
            CheckInput(data);
        }
    }
    protected virtual void OnInputHeld(InputActionEventData data)
    {
        if (InputType == InputState.Held)
        {
            CheckInput(data);
        }
    }
    protected virtual void OnInputUp(InputActionEventData data)
    {
        if (InputType == InputState.Up)
        {
            CheckInput(data);
        }
    }

    public void ButtonSelfClick(Button targetButton)
    {
        CanvasGroup group = GetComponentInParent<CanvasGroup>();

        // Without a parent CanvasGroup nothing blocks the click; with one, it must be interactable
        // and block raycasts.
        if(group != null)
        {
            if (!group.interactable || !group.blocksRaycasts) {
                return;
            }
        }

        if (targetButton.IsInteractable())
        {
            targetButton.SelfClick();
        }
    }

    /// <summary>
    /// Lets other code or UI events fire OnTrigger without any input.
    /// </summary>
    public void InvokeOnTrigger()
    {
        OnTrigger.Invoke();
    }

    private void OnDestroy()
    {
        // Nothing was subscribed if Init never completed.
        if (!_isInit || GameManager.ActiveRewiredPlayer == null)
        {
            return;
        }

        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputHeld, UpdateLoopType.Update, InputActionEventType.ButtonPressed);
        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);
    }
}
