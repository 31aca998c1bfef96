/*
 * Copies Intensity and GlitchSpeedMultiplier into the renderer's shader properties every frame, in
 * edit mode as well. Animating those fields therefore drives the glitch material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NumeroGlitchAnimation : MonoBehaviour
{
    public float Intensity;
    public float GlitchSpeedMultiplier = 1f;

    private MaterialPropertyBlock _matBlock;    
    private Renderer _targetRenderer;

    // Start is called before the first frame update
    private void Start()
    {
        _targetRenderer = GetComponent<Renderer>();
        _matBlock = new MaterialPropertyBlock();
    }

    private void LateUpdate()
    {
        // Lazy fallback for the case where Start has not run yet.
        _targetRenderer = _targetRenderer ?? GetComponent<Renderer>();
        _matBlock = _matBlock != null ? _matBlock : new MaterialPropertyBlock();

        if(_targetRenderer == null)
            return;

        if(_matBlock == null)
            return;

        _targetRenderer.GetPropertyBlock(_matBlock);
        _matBlock.SetFloat("_Intensity", Intensity);
        _matBlock.SetFloat("_DispSpeedMul", GlitchSpeedMultiplier);
        _targetRenderer.SetPropertyBlock(_matBlock);
    }
}
