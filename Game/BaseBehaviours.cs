/*
 * Connects animation clips and Animator states to gameplay code. The two trigger components run
 * their UnityEvent only when the index or name passed to TriggerEvent matches their own, so
 * several of them can share one event function. The state machine behaviours send a named message
 * to the scripts on the animator's GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationTrigger : MonoBehaviour
{
    public int EventIndex;
    public UnityEvent EventToTrigger;

    public void TriggerEvent(int targetIndex = -1)
    {
        // The default argument -1 never fires, even when EventIndex is -1; e.g. with EventIndex 2,
        // only TriggerEvent(2) invokes the event.
        if(targetIndex != EventIndex || targetIndex == -1)
        {
            return;
        }
        EventToTrigger.Invoke();
    }
}
public class AnimationTriggerName : MonoBehaviour
{
    public string EventName = "### Event Name Required ###";
    public UnityEvent EventToTrigger;

    public void TriggerEvent(string targetIndex)
    {
        // Exact, case-sensitive comparison, so a null or differently cased name returns without
        // firing.
        if (targetIndex != EventName)
        {
            return;
        }
        EventToTrigger.Invoke();
    }
}



public class OnStateCallback : StateMachineBehaviour
{
    public string EnterEvent;
    public string UpdateEvent;
    public string ExitEvent;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Blank or whitespace names skip the send, and DontRequireReceiver means a missing
        // receiver method causes no error; the receiver gets the AnimatorStateInfo as its
        // argument.
        if (!string.IsNullOrWhiteSpace(EnterEvent))
        {
            animator.gameObject.SendMessage(EnterEvent, stateInfo, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!string.IsNullOrWhiteSpace(UpdateEvent))
        {
            animator.gameObject.SendMessage(UpdateEvent, stateInfo, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!string.IsNullOrWhiteSpace(ExitEvent))
        {
            animator.gameObject.SendMessage(ExitEvent, stateInfo, SendMessageOptions.DontRequireReceiver);
        }
    }

}
public class OnStateEndCallback : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Sent on entering the state this behaviour sits on, with no argument, so a receiving
        // OnAnimationEnd takes no parameters.
        animator.gameObject.SendMessage("OnAnimationEnd", SendMessageOptions.DontRequireReceiver);
    }
}
