/*
 * Controls a larger scripted character: its mesh, EyeFollow look-at, animator flags and triggers,
 * a glitch camera effect and its own music emitter. Awake rebinds the animator and starts with the
 * mesh hidden and look-at off. EnterAnim shows the mesh, opens the animator and starts the glitch,
 * while ExitAnim closes it and stops the glitch. Animator events call ProgressSequence, the
 * look-at toggles and OnNumeroExitAnimEvent, which raises OnNumeroExit. StartMusic replaces the
 * level music, and EndMusic hands it back after a delay.
 */
using FMODUnity;
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class NumeroBehavior : MonoBehaviour
{
    public Action OnNumeroExit;

    public Animator Animator
    {
        get { return _animator; }
    }

    public GameObject MeshObj;
    public SequenceCamGlitchEffect GlitchEffect;

    [NonSerialized] public EyeFollow LookAtScript;

    public StudioEventEmitter NumeroMusic;

    private Animator _animator;
    private LookAtLerp _lookAtScript;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        // Rebind reinitialises the animator's bindings and state, so it starts from its default
        // state on each wake.
        _animator.Rebind();
        LookAtScript = GetComponentInChildren<EyeFollow>(true);
        LookAtScript.enabled = false;
        MeshObj.SetActive(false);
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

    public void SetFastMode(bool fast)
    {
        _animator.SetBool("Fast", fast);
    }

    public void SetGlitchMode(bool glitchActive)
    {
        _animator.SetBool("Glitch", glitchActive);
    }

    public void Twitch()
    {
        _animator.SetTrigger("Twitch");
    }

    /// <summary>
    /// Method dedicated to Animator events
    /// </summary>
    public void ProgressSequence()
    {
        var _sequence = GetComponentInParent<ScriptedSequence>();
        if (_sequence != null)
        {
            _sequence.ProgressPhase();
        }
        else
        {
            Debug.LogError("No sequence found to progress in NumeroBehavior");
        }
    }

    /// <summary>
    /// Method dedicated to Animator events
    /// </summary>
    public void OnNumeroExitAnimEvent()
    {
        // With no listener attached the event is skipped.
        OnNumeroExit?.Invoke();
    }

    public void StartMusic()
    {
        LevelManager.Instance.StopMusic();

        // numero stays 0 while this music plays; EndMusic sets it to 1 before the delayed stop.
        NumeroMusic.SetParameter("numero", 0);
        NumeroMusic.Play();
    }

    public void EndMusic()
    {
        NumeroMusic.SetParameter("numero", 1);
        // If this GameObject is deactivated or destroyed during the wait, the coroutine ends and
        // the level music is not restarted.
        StartCoroutine(DelayMusicStop());
    }

    IEnumerator DelayMusicStop()
    {
        // WaitForSeconds uses scaled time, so slow motion lengthens the 8 second wait and a time
        // scale of 0 holds it.
        yield return new WaitForSeconds(8f);

        NumeroMusic.Stop();
        LevelManager.Instance.StartMusic();
    }

    public void EnterAnim()
    {
        ShowMesh();
        _animator.SetBool("IsOpen", true);
        GlitchEffect.StartEffect();
    }

    public void ExitAnim()
    {
        _animator.SetBool("IsOpen", false);
        GlitchEffect.StopEffect();
    }
}
