/*
 * Invokes OnTrigger when any of several action names in ActionName matches a Rewired button event,
 * or when the first entry is "Any". Start waits for the GameManager through WaitForManager and
 * then subscribes once to the active Rewired player's pressed, held and released button events;
 * each handler passes on only the kind InputType selects. ButtonSelfClick and InvokeOnTrigger
 * offer manual triggers for UI.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RewiredMultipleInputListener : MonoBehaviour
{
    public UnityEvent OnTrigger;
    public string[] ActionName = { "Any" };
    public InputState InputType;
    private bool _isInit;


    private IEnumerator Start()
    {
        yield return new WaitForManager<GameManager>();
        Init();
    }

    private void Init()
    {
        // Guards against adding the same delegates twice.
        if (_isInit)
        {
            return;
        }
        
        
        if (!GenericSingleton<GameManager>.IsInstantiated)
        {
            // We don't need this class to initialize without the GameManager
            return;
        }
        
        // Init runs only from Start, so if GameManager or its player is missing at that point, the
        // listener never subscribes.
        if(GameManager.ActiveRewiredPlayer == null)
        {
            return;
        }

        _isInit = true;

        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputHeld, UpdateLoopType.Update, InputActionEventType.ButtonPressed);
        GameManager.ActiveRewiredPlayer.AddInputEventDelegate(OnInputUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);
    }


    protected virtual void CheckInput(InputActionEventData data)
    {
        if (!isActiveAndEnabled || GenericSingleton<ConsoleV>.Instance.IsOpen)
            return;        

        if(data.GetAxisCoordinateMode() == AxisCoordinateMode.Relative)
            return;

        // A direct match wins; otherwise "Any" in the first slot accepts every action, while "Any"
        // elsewhere in the array only matches an action of that name. An empty array never fires.
        if (System.Array.IndexOf(ActionName, data.actionName) > -1)
        {
            OnTrigger.Invoke();
        }
        else if(ActionName.Length > 0 && ActionName[0] == "Any")
        {
            OnTrigger.Invoke();
        }
    }

    protected virtual void OnInputDown(InputActionEventData data)
    {
        // The event type is checked again here, so a Down listener reacts only to just-pressed
        // events.
        if(InputType == InputState.Down && data.eventType == InputActionEventType.ButtonJustPressed)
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

        if(group != null)
        {
            // A parent CanvasGroup that is not interactable or blocks no raycasts suppresses the
            // click.
            if (!group.interactable || !group.blocksRaycasts) {
                return;
            }
        }

        if (targetButton.IsInteractable())
        {
            targetButton.SelfClick();
        }
    }

    public void InvokeOnTrigger()
    {
        OnTrigger.Invoke();
    }

    private void OnDestroy()
    {
        if(GameManager.ActiveRewiredPlayer == null)
            return;

        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputHeld, UpdateLoopType.Update, InputActionEventType.ButtonPressed);
        GameManager.ActiveRewiredPlayer.RemoveInputEventDelegate(OnInputUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);
    }
}
