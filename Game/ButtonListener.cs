/*
 * Watches every IActivable found under its target objects. Once all of them report TargetState, it
 * fires OnValidated with a one-shot FMOD sound at its position, and when that stops being true it
 * fires OnDeactivate. Start collects the targets once, Update re-checks them every frame, and
 * Restart clears the validated state and raises the soft or hard restart event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

[LevelSerialized(typeof(ButtonListenerSerializer))]
public class ButtonListener : MonoBehaviour, ILevelDynamic
{
    [FMODUnity.EventRef]
    public string ActivateEvent="event:/SFX/Environment/sfx_env_button_listener_activate";

    public GameObject[] TargetObjects;
    public bool TargetState=true;
    [Space]
    public UnityEvent OnValidated;
    [Space]
    public UnityEvent OnDeactivate;
    [Space]
    public UnityEvent OnRestartEvent;
    public UnityEvent On_HARD_RestartEvent;


    IActivable[] TargetInterfaces;
    bool _isValidated=false;
    bool _isWaitingForFalseStatus = false;

    void Start()
    {
        // Targets are gathered once, including inactive children; a null entry is skipped, and one
        // object can add several IActivable components.
        List<IActivable> tmpInterf = new List<IActivable>();
        for (int i = 0; i<TargetObjects.Length; i++)
        {
            if(TargetObjects[i]==null)
            {
                continue;
            }
            MonoBehaviour[] tempBeh = TargetObjects[i].GetComponentsInChildren<MonoBehaviour>(true);
            for (int b=0; b<tempBeh.Length; b++)
                {
                    if(tempBeh[b] is IActivable)
                    {
                        tmpInterf.Add((IActivable)tempBeh[b]);
                    }
                }
        }
        TargetInterfaces = tmpInterf.ToArray();
    }

    void Update()
    {
        // With nothing to watch, the listener disables itself so Update stops running.
        if(TargetInterfaces.Length==0)
        {
            this.enabled=false;
            Debug.LogWarning("No Button to listen found for ButtonListener => "+gameObject.name+"\nDeactivating ButtonListener.");
            return;
        }

        // Result from the previous frame, used to fire OnDeactivate only on the change from
        // validated to not validated.
        bool tmpIsValidated =_isValidated;
        for (int i=0;i<TargetInterfaces.Length;i++)
        {
            // Every target must match; the first mismatch stops the loop and re-arms the one-time
            // OnValidated.
            if(TargetInterfaces[i].GetStatus()==TargetState)
            {
                _isValidated=true;
            }
            else
            {
                _isValidated=false;
                _isWaitingForFalseStatus=false;
                break;
            }
        }
        if(_isValidated==true)
        {
            // The flag latches after firing, so the sound and OnValidated play once per validation
            // rather than every frame.
            if(_isWaitingForFalseStatus!=true)
            {
                _isWaitingForFalseStatus=true;
                RuntimeManager.PlayOneShot(ActivateEvent, transform.position);
                this.OnValidated.Invoke();
            }
        }
        else
        {
            if (tmpIsValidated==true)
            {
                this.OnDeactivate.Invoke();
            }
        }
    }

    public void Restart(bool isHardReset) {
        // The next Update then starts from not validated, so OnDeactivate does not fire even if a
        // target no longer matches.
        _isValidated = false;
        if(isHardReset)
        {
            On_HARD_RestartEvent.Invoke();
        }
        else
        {
            OnRestartEvent.Invoke();
        }
    }
}
