/*
 * Runs scripted story phases as Unity coroutines on a MonoBehaviour that subclasses extend. Awake
 * resolves the player, level manager and drone, either from the hub's scene references or by
 * looking them up in the scene. It then uses reflection to turn each method tagged with
 * ScriptedPhaseAttribute into an enumerator keyed by its phase index. StartPhase runs one of those
 * enumerators, and phases wait on outside callers through ProgressPhase and the one-shot
 * HasMadeProgress flag.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;

public class ScriptedSequence : MonoBehaviour
{
    [SerializeField] protected InputPrompt InputPromptPrefab = null;

    [SerializeField] protected DialogInstance[] Dialogs = default;

    
    // Key = Reference ID
    // Value = Reference Instance
    [SerializeField] protected SerializableDictionaryStringGameObject DynamicReferences = new SerializableDictionaryStringGameObject
        {
          { "LevelInstanceManagerRef", null},
          { "PlayerRef", null},
          { "DronRef", null}
        };

    // Get object from dicto
    protected PlayerController TargetPlayer = default;
    protected LevelManager TargetManager = default;
    protected DronBehavior DronRef = default;
    protected Animator DronMovementAnimator = default;
    protected Animator _animator = null;

    // Coroutine Utils
    protected Coroutine PlayerLookAtCoroutine = default;

    /// <summary>
    /// Sequence Coroutines 
    /// </summary>
    protected Dictionary<int, IEnumerator> _phaseDictionnary = new Dictionary<int, IEnumerator>();

    #region Processing

    protected virtual void Awake()
    {
        if (GenericSingleton<HubManager>.IsInstantiated)
        {
            PopulateDynamicReferences(HubManager.Instance.SceneReferences);
        }
        else
        {
            // Outside the hub, TargetManager and TargetPlayer stay unset when no LevelManager
            // instance exists, and DronMovementAnimator stays null when no DronBehavior is found.
            if (LevelManager.Instance)
            {
                TargetManager = LevelManager.Instance;
                TargetPlayer = TargetManager.Player;
            }
  
            DronRef = FindObjectOfType<DronBehavior>();
            DronMovementAnimator = DronRef?.GetComponent<Animator>();
        }

        _animator = GetComponent<Animator>();


        // Init phase dictionnary
        ProcessPhaseDictionnary();
    }

    void ProcessPhaseDictionnary()
    {
        // Get methods
        MethodInfo[] methods = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy);
        _phaseDictionnary = _phaseDictionnary ?? new Dictionary<int, IEnumerator>();

        _phaseDictionnary.Clear();

        foreach (var method in methods)
        {
            var scriptedCoroutine = method.GetCustomAttribute<ScriptedPhaseAttribute>();
            if (scriptedCoroutine != null)
            {
                // Methods with a wrong return type are only logged; when two methods share an
                // index, the first one GetMethods returns is kept and the rest are skipped.
                if (method.ReturnType != typeof(IEnumerator))
                {
                    Debug.LogFormat("Method \"{0}\" should return a IEnumerator, returned type => \"{1}\"", method.Name, method.ReturnType);
                }
                else if (!_phaseDictionnary.ContainsKey(scriptedCoroutine.PhaseIndex))
                {
                    // Invoking an iterator method only builds its enumerator, so none of the phase
                    // body runs until StartPhase hands it to StartCoroutine.
                    _phaseDictionnary.Add(scriptedCoroutine.PhaseIndex, (IEnumerator)method.Invoke(this, null));
                }
            }
        }
    }

    /// <summary>
    /// The counter set by ProgressPhase must be brought down by this Reduce call before
    /// HasMadeProgress can report progress.
    /// </summary>
    protected virtual void Update()
    {
        // manage progress frameskip 1
        _dd_ProgressIter = _dd_ProgressIter.Reduce(1);
    } 

    #endregion

    #region Action Sequence 
    // internal members for the HasMadeProgress property
    int _dd_ProgressIter = 0;
    bool _dd_HasMadeProg = false;
    /// <summary>
    /// Reading this consumes the flag. It returns true once, and only after Update has brought the
    /// counter to 0 or below, so one ProgressPhase call releases one WaitUntil(() =&gt;
    /// HasMadeProgress) and the next wait needs another call.
    /// </summary>
    public bool HasMadeProgress {
        get
        {
            if (_dd_HasMadeProg && _dd_ProgressIter <= 0)
            {
                _dd_HasMadeProg = false;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A second call before the flag is read still leaves only one pending progress.
    /// </summary>
    public void ProgressPhase()
    {
        _dd_HasMadeProg = true;
        _dd_ProgressIter = 1;
    }

    public virtual void StartPhase(int coroutineIndex)
    {
        if (!_phaseDictionnary.ContainsKey(coroutineIndex))
        {
            Debug.LogErrorFormat("No coroutine found with index \"{0}\", did you forget to add the <b>\"ScriptedPhaseAttribute\"</b> attribute?", coroutineIndex);
            return;
        }

        // Each index holds the single enumerator built in Awake, and this starts that same
        // instance.
        StartCoroutine(_phaseDictionnary[coroutineIndex]);
    }

    public void LookAtSpeaker(DialogInstance targetDialog, float force = 0.5f)
    {

        if (targetDialog.ActiveSpeaker.SpeakerRef != null)
            PlayerLookTarget(targetDialog.ActiveSpeaker.SpeakerRef.transform, force, true);
    }

    /// <summary>
    /// Only one look-at coroutine is tracked, so the previous one is stopped before the new target
    /// starts.
    /// </summary>
    public void PlayerLookTarget(Transform target, float force = 0.5f, bool timescaled = true)
    {
        StopPlayerLookTarget();
        PlayerLookAtCoroutine = StartCoroutine(PlayerLookAtLoop(target, force, timescaled));
    }

    public void StopPlayerLookTarget()
    {
        if (PlayerLookAtCoroutine != null)

            StopCoroutine(PlayerLookAtCoroutine);
    }

    /// <summary>
    /// Each frame the camera turns from its current forward toward the direction from the player
    /// body to the target, by an eased fraction whose input grows by force times delta time; with
    /// force 0.5 that input reaches 1 after 2 seconds. The loop ends only when the target is null
    /// or destroyed, so callers end it with StopPlayerLookTarget.
    /// </summary>
    IEnumerator PlayerLookAtLoop(Transform target, float force = 0.5f, bool timescaled = true)
    {
        float eT = 0f;

        while (target != null)
        {
            // look at target
            TargetPlayer.ApplyCameraRotation(Quaternion.LookRotation(Vector3.Slerp(
                TargetPlayer.PlayerCam.transform.forward,
                (target.position - TargetPlayer.transform.position).normalized, 
                Curves.EaseInOutCurve.Evaluate(eT))));

            eT += force * (timescaled ? Time.deltaTime : Time.unscaledDeltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Ramps the HUD glitch group from 0 up to alpha in unscaled time, unaffected by
    /// Time.timeScale; for example, alpha 1 over 2 seconds gives 0.5 at 1 second. A time of 0 or
    /// less skips the loop and sets alpha at once.
    /// </summary>
    protected IEnumerator SetPlayerUIAlphaOverTime(float alpha, float time)
    {
        for (float eT = 0f; eT < time; eT += Time.unscaledDeltaTime)
        {
            TargetPlayer.HudGlitchCanvasGroup.alpha = (alpha) * (eT / time);
            yield return null;
        }

        TargetPlayer.HudGlitchCanvasGroup.alpha = alpha;
    }

    #endregion

    #region Public calls

    public void BeginLoop()
    {
        TargetManager.ForceBeginLoop();
    }

    public void ShakePlayerCam(ShakeData targetShake)
    {
        TargetPlayer.PlayerCamShakerCustom.Shake(targetShake);
    }

    /// <summary>
    /// Only keys already present in DynamicReferences are copied, and extra source keys are
    /// ignored. All three entries must then hold objects, since the lines below call GetComponent
    /// on each of them.
    /// </summary>
    public void PopulateDynamicReferences(SerializableDictionaryStringGameObject sourceDico)
    {
        foreach (var pair in sourceDico)
        {
            if (DynamicReferences.ContainsKey(pair.Key))
            {
                DynamicReferences[pair.Key] = pair.Value;
            }
        }

        TargetManager = DynamicReferences["LevelInstanceManagerRef"].GetComponent<LevelManager>();
        TargetPlayer = DynamicReferences["PlayerRef"].GetComponent<PlayerController>();
        DronRef = DynamicReferences["DronRef"].GetComponent<DronBehavior>();
        DronMovementAnimator = DronRef.GetComponent<Animator>();
    }
    #endregion
}

/// <summary>
/// PhaseIndex is the key that StartPhase looks up.
/// </summary>
public class ScriptedPhaseAttribute : Attribute
{
    public int PhaseIndex;

    public ScriptedPhaseAttribute(int phaseIndex) {
        PhaseIndex = phaseIndex;
    }
}
