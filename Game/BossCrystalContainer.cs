/*
 * Spawns, shrinks and resets a boss's shield and crystal pair. Awake records the authored scales
 * and can hide the crystal. Enable runs a fade, then grows both objects along their curves, and
 * only after the grow ends subscribes Disable to the crystal's OnDestroyed. Destroying the crystal
 * unsubscribes and plays the shield curve backwards, while ResetCrystal unsubscribes and hides
 * everything. EndCinematic is a separate path: a white fade, then it hides the crystal animator
 * and raises OnEndSpawnCinematic.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossCrystalContainer : MonoBehaviour
{
    [SerializeField] private ForceField _shield;
    [SerializeField] private Animator _crystalAnimator;

    [Space]
    [SerializeField] private bool _autoHideCrystal = true;
    
    [Header("Refs")]
    public BossCrystal Crystal;

    [Header("Animations")]
    [SerializeField] private AnimationCurve _shieldCurve;
    [SerializeField] private AnimationCurve _crystalCurve;

    /// <summary>
    /// Scales are captured in Awake before any hiding, so they hold the full-size targets of the
    /// spawn lerp.
    /// </summary>
    private Vector3 _shieldMaxScale;
    private Vector3 _crystalMaxScale;
    public event Action OnEndSpawnCinematic;

    private void Awake()
    {
        _shieldMaxScale = _shield.transform.localScale;
        _crystalMaxScale = Crystal.transform.localScale;

        if (_autoHideCrystal)
        {
            Crystal.transform.localScale = Vector3.zero;
            _crystalAnimator.gameObject.SetActive(false);
        }
    }

    public void Enable()
    {
        StartCoroutine(SpawnCoroutine());
    }

    private IEnumerator SpawnCoroutine()
    {
        AutoFade.StartFade(0.20f, 0.1f, 0.4f);
        
        yield return new WaitForSeconds(0.25f);
        _crystalAnimator.gameObject.SetActive(true);
        // The trigger name uses the last character of this object's name, e.g. an object named
        // "Container2" fires "Crystal2".
        _crystalAnimator.SetTrigger("Crystal" + this.name[this.name.Length - 1]);
        _shield.gameObject.SetActive(true);
        Crystal.gameObject.SetActive(true);

        var startScale = Vector3.zero;

        // The loop runs until the later of the two curves' last keys, so the shorter curve keeps
        // being evaluated past its end.
        var duration = Mathf.Max(_shieldCurve.keys[_shieldCurve.length - 1].time, _crystalCurve.keys[_crystalCurve.length - 1].time);
        float eT = 0f;
        while (true)
        {
            _shield.transform.localScale = Vector3.Lerp(startScale, _shieldMaxScale, _shieldCurve.Evaluate(eT));
            Crystal.transform.localScale = Vector3.Lerp(startScale, _crystalMaxScale, _crystalCurve.Evaluate(eT));
            // The check comes after the scales are applied, so the frame that reaches the duration
            // still writes its final scale.
            if (eT >= duration)
                break;
            
            eT += NumeroBossController.CustomDeltaTime; //use custom delta time to have better slow motion effect synchro
                
            yield return null;
        }

        
        // Subscribing only after the grow ends means a crystal destroyed mid-spawn does not start
        // the shrink.
        Crystal.OnDestroyed += Disable;
    }

    private IEnumerator DisableCoroutine()
    {
        // This starts from the current shield scale, not the stored maximum, so a shrink that
        // begins mid-grow continues from where the grow stopped.
        var shieldMaxScale = _shield.transform.localScale;

        // The shield curve plays backwards, from its last key time down to 0.
        var inverseET = _shieldCurve.keys[_shieldCurve.length - 1].time;
        while (true)
        {
            _shield.transform.localScale = Vector3.Lerp(Vector3.zero, shieldMaxScale, _shieldCurve.Evaluate(inverseET));
            if (inverseET <= 0)
                break;
            
            inverseET -= NumeroBossController.CustomDeltaTime; //use custom delta time to have better slow motion effect synchro
            
            yield return null;
        }
    }
    
    private IEnumerator EndCinematicCoroutine()
    {
        AutoFade.StartFade(0.20f, 0.1f, 0.2f, Color.white);
        
        yield return new WaitForSeconds(0.25f);
        _crystalAnimator.gameObject.SetActive(false);
        
        OnEndSpawnCinematic?.Invoke();
    }

    public void Disable()
    {
        // Unsubscribing here means a later OnDestroyed starts no further shrink until
        // SpawnCoroutine subscribes again.
        Crystal.OnDestroyed -= Disable;
        StartCoroutine(DisableCoroutine());
    }

    public void ResetCrystal()
    {
        // Removing a handler that was never added leaves a C# delegate unchanged, so this is
        // harmless before the first spawn.
        Crystal.OnDestroyed -= Disable;
        Crystal.ResetActivation();
        Crystal.gameObject.SetActive(false);

        _shield.gameObject.SetActive(false);
        _crystalAnimator.gameObject.SetActive(false);
    }

    public void EndCinematic()
    {
        StartCoroutine(EndCinematicCoroutine());
    }
}
