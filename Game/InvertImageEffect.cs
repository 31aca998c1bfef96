/*
 * Inverts the screen colours by a strength that changes over time. FlashNFade plays
 * InvertAnimationCurve from time 0 up to its last key and writes each sampled value into
 * _intensity. OnRenderImage sends that value to the negative shader, or copies the frame untouched
 * while it is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InvertImageEffect : MonoBehaviour
{
    public AnimationCurve InvertAnimationCurve = AnimationCurve.EaseInOut(0,0,1,1);

    private float _intensity;
    //Private Variables
    Material matScreen;

    private Coroutine _activeAnimationCoroutine;
	void Awake()
	{
		matScreen = new Material(Shader.Find("Hidden/ScreenNegative"));
		matScreen.hideFlags = HideFlags.HideAndDontSave;
	}

	void OnDestroy()
	{
		if (matScreen != null)
			Destroy(matScreen);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        if (_intensity == 0)
        {
            Graphics.Blit(source, destination);
            return;
        }

        matScreen.SetFloat("_invertAmount", _intensity);

        Graphics.Blit(source, destination, matScreen);
    }
    public void FlashNFade(bool isTimeScaled = false)
    {
        // Stopping the running animation first means two animations never write _intensity at
        // once.
        if (_activeAnimationCoroutine != null)
            StopCoroutine(_activeAnimationCoroutine);

        _activeAnimationCoroutine = StartCoroutine(FlashNFadeCoroutine(isTimeScaled));
    }

    IEnumerator FlashNFadeCoroutine(bool isTimeScaled)
    {
        float eT = 0;

        while (eT < InvertAnimationCurve.keys.Last().time) // a bit stinky this way of getting last Keyframe de time
        {
            _intensity = InvertAnimationCurve.Evaluate(eT);
            yield return null;
            // Time advances after the yield, so the first frame samples the curve at 0. Unscaled
            // time is the default, which lets the flash play even when Time.timeScale is 0.
            eT += isTimeScaled ? Time.deltaTime : Time.unscaledDeltaTime;
        }

        // The curve's end value is ignored. The default curve ends at 1, so without this line the
        // screen would stay fully inverted.
        _intensity = 0;
    }
}
