/*
 * Runs in edit mode too. Every frame it writes the object's world scale, and its display color
 * unless that is black, into the first child renderer through a property block. Awake is re-run
 * whenever the renderer or the block is missing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GlitchMatPropertyBlock : MonoBehaviour
{
    private Renderer _targetRenderer;
    private Vector3 _materialScale;
    private MaterialPropertyBlock _matPropertyBlock;
    public Color DisplayColor = Color.black;

    private void Awake()
    {
        _targetRenderer = GetComponentInChildren<Renderer>(true);
        // The Vector4 is converted to the Vector3 field, so its w is dropped.
        _materialScale = new Vector4(0, 0, 0, 0);
        _matPropertyBlock = new MaterialPropertyBlock();
    }

    private void Update()
    {
        if (_targetRenderer == null)
        {
            Awake();
            return;
        }

        SetPropertyBlock();
    }

    private void SetPropertyBlock()
    {
        if(_matPropertyBlock == null)
        {
            Awake();
        }

        _materialScale.Set(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z);
        // The existing block is read first so that values set elsewhere on the renderer are kept.
        _targetRenderer.GetPropertyBlock(_matPropertyBlock);

        // Black means the color is left alone, though a color written earlier stays in the block
        // that was read back.
        if(DisplayColor != Color.black)
            _matPropertyBlock.SetColor("_Color", DisplayColor);
        
        _matPropertyBlock.SetVector("_Scale", _materialScale);
        _targetRenderer.SetPropertyBlock(_matPropertyBlock);
    }

    [ContextMenu("Force Material Update")]
    private void ForceUpdate()
    {
        Awake();
        Update();
    }
}
