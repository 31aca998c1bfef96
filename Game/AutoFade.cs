/*
 * Full-screen colour overlay that survives scene loads. A fade covers the screen with the colour,
 * holds it (or runs a routine, or waits for a condition), then uncovers it. It runs on unscaled
 * time, as fades also play while the game is paused or slowed down. The overlay is made on first
 * use; a new overlay has no fade running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class AutoFade
{
    private static Image _overlay;
    private static int _activeFades;

    public static bool IsFading => _activeFades > 0;

    private static Image Overlay
    {
        get
        {
            if (_overlay == null)
            {
                GameObject overlayObject = new GameObject("AutoFade");
                Object.DontDestroyOnLoad(overlayObject);
                Canvas canvas = overlayObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = short.MaxValue;
                _overlay = overlayObject.AddComponent<Image>();
                _overlay.color = Color.clear;
                _activeFades = 0;
            }
            return _overlay;
        }
    }

    public static void StartFade(float fadeOutTime, float holdTime, float fadeInTime)
    {
        StartFade(fadeOutTime, holdTime, fadeInTime, Color.black);
    }

    public static void StartFade(float fadeOutTime, float holdTime, float fadeInTime, Color color)
    {
        Overlay.StartCoroutine(StartFadeCo(fadeOutTime, new WaitForSecondsRealtime(holdTime), fadeInTime, color));
    }

    /// <summary>
    /// Fades while the wait runs on the overlay's own coroutine: the screen stays covered until it is over.
    /// </summary>
    public static Coroutine YieldFade(float fadeOutTime, CustomYieldInstruction wait, float fadeInTime, Color color)
    {
        return Overlay.StartCoroutine(StartFadeCo(fadeOutTime, wait, fadeInTime, color));
    }

    public static IEnumerator StartFadeCo(float fadeOutTime, IEnumerator routine, float fadeInTime, Color color)
    {
        float startAlpha = Overlay.color.a;
        _activeFades++;
        yield return Fade(color, startAlpha, 1f, fadeOutTime);
        yield return routine;
        yield return Fade(color, 1f, 0f, fadeInTime);
        _activeFades--;
    }

    private static IEnumerator Fade(Color color, float fromAlpha, float toAlpha, float duration)
    {
        for (float eT = 0f; eT < duration; eT += Time.unscaledDeltaTime)
        {
            color.a = Mathf.Lerp(fromAlpha, toAlpha, eT / duration);
            Overlay.color = color;
            yield return null;
        }
        color.a = toAlpha;
        Overlay.color = color;
    }
}
