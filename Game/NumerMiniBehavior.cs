/*
 * Drives a small animated character through its Animator and an EyeFollow look-at found among its
 * children, inactive ones included. Most public methods are thin wrappers for animator events or a
 * scripted sequence, and ProgressSequence advances the nearest ScriptedSequence among the parents.
 * With StartOpen set, Awake puts it straight into the open, non-fighting pose with look-at on.
 */
using UnityEngine;

public class NumerMiniBehavior : MonoBehaviour
{
    public GameObject MeshObj;
    public EyeFollow LookAtScript;

    public Animator Animator;

    private LookAtLerp _lookAtScript;

    public bool StartOpen;

    private void Awake()
    {
        // Any EyeFollow set in the inspector is replaced here; with none among the children,
        // setting enabled on the next line throws.
        LookAtScript = GetComponentInChildren<EyeFollow>(true);
        LookAtScript.enabled = false;

        if (StartOpen)
        {
            Animator.SetBool("IsOpen", true);
            SetLookAtActive(true);
            SetIsFighting(false);
        }
    }

    public void SetMeshActive(bool activeState)
    {
        MeshObj.SetActive(activeState);
    }

    public void ShowMesh()
    {
        SetMeshActive(true);
    }

    public void HideMesh()
    {
        SetMeshActive(false);
    }

    public void SetLookAtActive(bool activeState)
    {
        LookAtScript.enabled = activeState;
    }

    /// <summary>
    /// Method dedicated to Animator events
    /// </summary>
    public void ActivateLookAt()
    {
        SetLookAtActive(true);
    }

    /// <summary>
    /// Method dedicated to Animator events
    /// </summary>
    public void DeactivateLookAt()
    {
        SetLookAtActive(false);
    }

    public void Fall()
    {
        Animator.SetTrigger("Fall");
        Animator.SetBool("IsOpen", true);
    }

    public void SetIsFighting(bool state)
    {
        Animator.SetBool("IsFighting", state);
    }

    /// <summary>
    /// Method dedicated to Animator events
    /// </summary>
    public void ProgressSequence()
    {
        // Searched on each call; without a parent sequence only an error is logged.
        var _sequence = GetComponentInParent<ScriptedSequence>();
        if (_sequence != null)
        {
            _sequence.ProgressPhase();
        }
        else
        {
            Debug.LogError("No sequence found to progress in NumeroMiniBehavior");
        }
    }
}
