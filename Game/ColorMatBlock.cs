/*
 * Just before each render, also in edit mode, writes TargetColor into the named shader property
 * through a property block, so the shared material stays untouched.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorMatBlock : MonoBehaviour
{
	public string ShaderVariableName = "_EmissionColor";

	[ColorUsage(true, true)]
	public Color TargetColor;

	private Renderer _ownRenderer;

	private MaterialPropertyBlock _matPropertyBlock;

	private void OnWillRenderObject()
	{
		// The block and renderer are fetched on demand because edit-mode rendering may come before
		// any setup call.
		if (_matPropertyBlock == null)
		{
			_matPropertyBlock = new MaterialPropertyBlock();
		}
		if (_ownRenderer == null)
		{
			_ownRenderer = GetComponent<Renderer>();
		}
		_matPropertyBlock.SetColor(ShaderVariableName, TargetColor);
		_ownRenderer.SetPropertyBlock(_matPropertyBlock);
	}
}
