/*
 * Fades a group of child objects in or out together: CubeMaterial Cutout, sprite and TextMeshPro
 * alpha, a CanvasGroup's alpha and whether colliders are enabled. LevelInit collects them,
 * including inactive ones, and applies the start state. Every Show and Hide overload ends in the
 * (delay, time) version, which skips when already in the requested state, stops any running fade
 * and starts ChangeCutout. Restart returns to the start state in 0.2 seconds, after a death or a
 * hard reset, when the matching flag allows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

[LevelSerialized(typeof(MaterialFaderSerializer))]
public class MaterialFader : BaseLevelObject, ILevelDynamic
{
    /// <summary>
    /// Values stored under the name AutoDisplay still load into this field.
    /// </summary>
    [FormerlySerializedAs("AutoDisplay")]
    public bool            IsDisplayedOnStart;
    public bool            ShouldResetOnDeath = true;
    public bool            ShouldResetOnHardReset = true;

    [FMODUnity.EventRef] 
    public string FadeInEvent = "event:/SFX/Environment/sfx_env_block_fade_in";
    [FMODUnity.EventRef] 
    public string FadeOutEvent = "event:/SFX/Environment/sfx_env_block_fade_out";
    
    private CubeMaterial[]            _targetCubes;
    private SpriteRenderer[]          _targetSprites;
    private TextMeshPro[]             _targetTexts;
    private Collider[]                _targetColliders;
    private CanvasGroup               _targetCanvasGroup;

    /// <summary>
    /// Tracks the state last requested, not the state on screen; ChangeCutout sets it before its
    /// delay.
    /// </summary>
    private bool                _isDisplayed;
    
    protected override void LevelInit()
    {
        _targetCanvasGroup = GetComponentInChildren<CanvasGroup>(true);
        _targetCubes = GetComponentsInChildren<CubeMaterial>(true);
        _targetSprites = GetComponentsInChildren<SpriteRenderer>(true);
        _targetColliders = GetComponentsInChildren<Collider>(true);
        _targetTexts = GetComponentsInChildren<TextMeshPro>(true);

        _isDisplayed = IsDisplayedOnStart;

        if (_targetCanvasGroup != null) 
        {
            _targetCanvasGroup.alpha = IsDisplayedOnStart ? 1 : 0;
        }
        for(int i=0; i<_targetCubes.Length; i++)
        {
            _targetCubes[i].Cutout = IsDisplayedOnStart ? 0 : 1;
        }
        for(int i=0; i<_targetSprites.Length; i++)
        {
            _targetSprites[i].color = _targetSprites[i].color.SetAlpha(IsDisplayedOnStart ? 1 : 0);
        }
        for(int i=0; i<_targetTexts.Length; i++)
        {
            _targetTexts[i].color = _targetTexts[i].color.SetAlpha(IsDisplayedOnStart ? 1 : 0);
        }
        for(int i=0; i<_targetColliders.Length; i++)
        {
            _targetColliders[i].enabled= IsDisplayedOnStart;
        }
    }
    public void Hide()
    {
        Hide(0);
    }

    /// <summary>
    /// Default fades take 0.5 seconds; the Slow variants take 1 second.
    /// </summary>
    public void Hide(float delay)
    {
        Hide(delay,0.5f);
    }

    public void HideSlow()
    {
        Hide(0,1);
    }

    public void HideSlow(float delay)
    {
        Hide(delay,1);
    }
    
    public void Hide(float delay, float time)
    {
        if (!_isDisplayed) return;
        
        StopAllCoroutines();

        // Inactive objects cannot run coroutines, so nothing starts and _isDisplayed keeps its old
        // value, which leaves a later call free to run.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ChangeCutout(0, delay, time, false));
        }
    }

    public void Show()
    {
        Show(0);
    }

    public void Show(float delay)
    {
        Show(delay,0.5f);
    }
    
    public void ShowSlow()
    {
        Show(0,1);
    }

    public void ShowSlow(float delay)
    {
        Show(delay,1);
    }

    public void Show(float delay, float time)
    {
        if (_isDisplayed) return;
        
        StopAllCoroutines();

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ChangeCutout(1, delay, time));
        }
    }

    /// <summary>
    /// targetAlpha is 1 for a show and 0 for a hide; cubes get the inverse as Cutout, since Cutout
    /// 0 means shown.
    /// </summary>
    private IEnumerator ChangeCutout(float targetAlpha, float delay ,float time, bool active = true)
    {
        // Set before the delay, so a second request in the same direction during the wait is
        // ignored, while an opposite one stops this coroutine.
        _isDisplayed = active;
        
        // WaitForSeconds follows scaled time, so the delay stalls while timeScale is 0, though the
        // fade itself runs on unscaled time.
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (active)
        {
            if (!String.IsNullOrWhiteSpace(FadeInEvent))
                FMODUnity.RuntimeManager.PlayOneShotAttached(FadeInEvent, this.gameObject);
        }
        else
        {
            if (!String.IsNullOrWhiteSpace(FadeOutEvent))
                FMODUnity.RuntimeManager.PlayOneShotAttached(FadeOutEvent, this.gameObject);
        }
        
        // A time of -1 means 1 second.
        float targetTime = time == -1 ? 1 : time;
        float startAlpha = active ? 0 : 1;
        
        // Colliders switch at the start of the fade: shown blocks collide while still faint, and
        // hidden ones stop colliding at once.
        for(int i=0; i<_targetColliders.Length; i++)
        {
            _targetColliders[i].enabled = active;
        }  
        
        if (_targetCanvasGroup != null)
        {
            // Only with a CanvasGroup does an interrupted fade resume from the current alpha;
            // otherwise it restarts from fully shown or fully hidden. For example, alpha 0.4
            // fading to 1 drives cube Cutout from 0.6 to 0.
            startAlpha = _targetCanvasGroup.alpha;
        }
        
        for (float t = 0f; t < targetTime; t += Time.unscaledDeltaTime)
        {
            if (_targetCanvasGroup != null)
            {
                _targetCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, Curves.LogCurve.Evaluate(t / targetTime));
            }
            for(int i=0; i<_targetTexts.Length; i++)
            {
                _targetTexts[i].color = _targetTexts[i].color.SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, Curves.LogCurve.Evaluate(t / targetTime)));
            }
            for(int i=0; i<_targetSprites.Length; i++)
            {
                _targetSprites[i].color = _targetSprites[i].color.SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, Curves.LogCurve.Evaluate(t / targetTime)));
            }
            for(int i=0; i<_targetCubes.Length; i++)
            {
                _targetCubes[i].Cutout = Mathf.Lerp(1 - startAlpha, 1 - targetAlpha, Curves.ExponetialCurve.Evaluate(t / targetTime));
            }

            yield return null;
        } 
        // The loop ends before t reaches targetTime (0, 0.2 and 0.4 for a 0.5-second fade), so the
        // final values are written here.
        if(_targetCanvasGroup != null){
            _targetCanvasGroup.alpha = targetAlpha;
        }
        for(int i=0; i<_targetTexts.Length; i++)
        {
            _targetTexts[i].color = _targetTexts[i].color.SetAlpha(targetAlpha);
        }
        for(int i=0; i<_targetSprites.Length; i++)
        {
            _targetSprites[i].color = _targetSprites[i].color.SetAlpha(targetAlpha);
        }
        for(int i=0; i<_targetCubes.Length; i++)
        {
            _targetCubes[i].Cutout = 1 - targetAlpha;
        }
    }
    
    public void Restart(bool isHardReset)
    {
        if(isHardReset)
        {
            if (ShouldResetOnHardReset) SetToBaseState();
        }
        else
        {
            if (ShouldResetOnDeath) SetToBaseState();
        }
    }

    private void SetToBaseState()
    {
        // Goes through the same guards, so nothing happens when the object is already in its start
        // state.
        if (IsDisplayedOnStart)
            Show(0, 0.2f);
        else
            Hide(0, 0.2f);
    }
}
