/*
 * Vignette pass that sends DistanceMultiplier to a hidden material from the vignette shader on
 * every frame. A multiplier of zero skips the shader and copies the frame.
 */
using UnityEngine;

[ExecuteInEditMode, ImageEffectAllowedInSceneView]
public class VignetteScreenEffect : MonoBehaviour
{
    public float DistanceMultiplier = 1;

    //Private Variables
    Material matScreen;

    void Awake()
    {
        // HideAndDontSave keeps this runtime material out of the hierarchy and out of saved
        // scenes.
        matScreen = new Material(Shader.Find("Hidden/CustomVignetteShader"));
        matScreen.hideFlags = HideFlags.HideAndDontSave;
    }

    void OnDestroy()
    {
        if (matScreen == null) return;
        if (Application.isPlaying) Destroy(matScreen);
        else DestroyImmediate(matScreen);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        if (DistanceMultiplier == 0)
        {
            Graphics.Blit(source, destination);
            return;
        }

        matScreen.SetFloat("_DistanceMultiplier", DistanceMultiplier);

        Graphics.Blit(source, destination, matScreen);
    }
}
