/*
 * Screen blur pass whose material is created only if its shader is found. Frames are copied
 * unchanged when there is no material or Intensity is zero.
 */
using UnityEngine;

public class StylizedMotionBlur : MonoBehaviour
{
    public float Intensity = 1;
    public Texture NoiseTexture;

    Material matScreen;

    void Awake()
    {
        // A missing shader leaves matScreen null, and OnRenderImage and OnValidate both check for
        // that.
        if (Shader.Find("Hidden/StylizedMotionBlur") == null)
            return;

        matScreen = new Material(Shader.Find("Hidden/StylizedMotionBlur"));
        matScreen.hideFlags = HideFlags.HideAndDontSave;
        matScreen.SetFloat("_Intensity", this.Intensity);
        // The noise texture is set only here, so a later change to NoiseTexture takes effect only
        // when the material is rebuilt.
        matScreen.SetTexture("_NoiseTex", this.NoiseTexture);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (Intensity == 0 || matScreen == null)
        {
            Graphics.Blit(source, destination);
            return;
        }

        matScreen.SetFloat("_Intensity", this.Intensity);

        Graphics.Blit(source, destination, matScreen);
    }

    private void OnValidate()
    {
        // Inspector edits can arrive before Awake has run, so the material is built on demand and
        // then given the new Intensity.
        if(matScreen == null)
        {
            Awake();
        }
        if (matScreen != null)
        {
            matScreen.SetFloat("_Intensity", this.Intensity);
        }
    }

    private void OnDestroy()
    {
        if (matScreen != null)
        {
            if (Application.isPlaying)
                Destroy(matScreen);
            else
                DestroyImmediate(matScreen);
            matScreen = null;
        }
    }
}
