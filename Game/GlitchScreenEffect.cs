/*
 * Full-screen glitch effect that uses the OnRenderImage path and also runs in edit mode and the
 * scene view. Awake builds a hidden material from the glitch shader and sets Intensity to zero. On
 * each rendered frame the image is either copied through unchanged or, once Intensity is nonzero,
 * the public settings are pushed into the material and the frame is blitted through it.
 */
using UnityEngine;

[ExecuteInEditMode, ImageEffectAllowedInSceneView]
public class GlitchScreenEffect : MonoBehaviour
{
    [Range(0.0f, 1.0f)]
    public float Intensity;

    public Texture2D GlitchDisplacementTexture;
    public Texture2D NoiseTexture;

    public float DistanceMultiplier = 1;
    public float ZoomAmount = 1;

    public Vector4 DispSpeed = new Vector4(1, 2);

    public float GlitchIntensity = 1;

    //Private Variables
    Material matScreen;

    void Awake()
    {
        matScreen = new Material(Shader.Find("Hidden/GlitchScreenEffectShader"));
        // HideAndDontSave keeps the runtime material out of the hierarchy and out of saved scenes.
        matScreen.hideFlags = HideFlags.HideAndDontSave;

        // The effect starts switched off until other code raises Intensity.
        this.Intensity = 0;
    }

    void OnDestroy()
    {
        if (matScreen == null)
            return;
        if (Application.isPlaying)
            Destroy(matScreen);
        else
            DestroyImmediate(matScreen);
        matScreen = null;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (Intensity == 0)
        {
            Graphics.Blit(source, destination);
            return;
        }

        // These values are set every frame, so changes from the inspector or from scripts take
        // effect on the next frame.
        matScreen.SetFloat("_Intensity", Intensity);
        matScreen.SetFloat("_GlitchIntensity", GlitchIntensity);
        matScreen.SetFloat("_DistanceMultiplier", DistanceMultiplier);
        matScreen.SetFloat("_ZoomAmount", ZoomAmount);
        matScreen.SetVector("_DispSpeed", DispSpeed);
        matScreen.SetTexture("_GlitchDispTexture", GlitchDisplacementTexture);
        matScreen.SetTexture("_Noise", NoiseTexture);

        Graphics.Blit(source, destination, matScreen);
    }
}
