/*
 * Drives a cube's look through a per-renderer MaterialPropertyBlock, so a shared material can show
 * per-object UV tiling, scale-aware borders and corners, and a cutout fade. It also swaps the
 * cube's material, collider trigger flag, layer and KillPlane component to match a requested cube
 * type and shader type. Awake caches the renderer, its mesh filter, its shadow mode and whether
 * its material has cutout properties; in play mode it may also fold a right-angle rotation into
 * scale. Changing Cutout or editing the inspector raises IsDirty, and in play mode that enables
 * the component so Update pushes the block once and then turns itself off again.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
[LevelSerialized(typeof(CubeSerializer))]
public class CubeMaterial : MonoBehaviour, IEnvDynamic
{
    /// <summary>
    /// Forces StaticState to false. Awake sets it whenever the cube sits under an LD_Animation.
    /// </summary>
    public bool DisableStaticMode;

    /// <summary>
    /// Read and written through Cutout, so that a change marks the property block dirty.
    /// </summary>
    [RangeAttribute(0, 1)] [SerializeField]
    private float _cutoutValue;

    [InspectorButton("ChangeRotToScale", 200f)]
    public bool ChangeRotationToScale;


    /// <summary>
    /// Captured in Awake so that the shadow mode can be restored once Cutout returns to 0 after a
    /// full cutout turned shadows off.
    /// </summary>
    private ShadowCastingMode OriginalShowCastingMode;

    /// <summary>
    /// True only when static mode isn't disabled and the material seen in Awake had neither _Cutout
    /// nor _Alpha.
    /// </summary>
    public bool StaticState => !DisableStaticMode && !_isCutout;

    /// <summary>
    /// Serialized record of the material the cube should show. When HasCustomMat is set,
    /// OnEnvUpdate leaves the renderer's material alone.
    /// </summary>
    [Serializable]
    public struct CubeTypeState
    {
        public bool             HasCustomMat;
        public CubeType         CubeTypeDesired;
        public CubeShaderType   ShaderTypeDesired;

        public CubeTypeState(bool custom, CubeType type, CubeShaderType shader)
        {
            HasCustomMat = custom;
            CubeTypeDesired = type;
            ShaderTypeDesired = shader;
        }
    }
    
    public CubeMaterial.CubeTypeState CubeDisplayState = new CubeMaterial.CubeTypeState( false, CubeMaterial.CubeType.None, CubeMaterial.CubeShaderType.Normal);
        
    public enum CubeType
    {
        None,
        Normal,
        NoHook,
        Kill,
        Kill_NoHook,
        Breakable
    }

    public enum CubeShaderType
    {
        Normal,
        Transparent,
        Cutout,
        Transparent_Cutout
    }

    /// <summary>
    /// BorderRange, _CornerRange and _CornerPadding reach the shader as _Range, _CornerRange and
    /// _CornerPadding. SetPropertyBlock sends them only when the material has _CornerRange.
    /// </summary>
    [Space]
    public Vector3 BorderRange = new Vector3(0.1f, 0.1f, 0.1f);
    [Space]
    public Vector3 _CornerRange = new Vector3(0.3f, 0.3f, 0.3f);
    public Vector3 _CornerPadding = new Vector3(0.2f, 0.2f, 0.2f);
    public float Cutout
    {
        get => _cutoutValue;
        set
        {
            // Only a real change marks the block dirty, so repeated writes of the same value, such
            // as a fade holding at 1, don't re-enable the component every frame.
            if (_cutoutValue != value) IsDirty = true;

            _cutoutValue = value;
        }
    }

    public Vector2 _CustomUVTiling = new Vector2(1, 1);
    private Renderer     _targetRenderer;
    private MeshFilter   _targetMeshFilter;
    private Vector4      _materialScale;

    public Renderer TargetRenderer
    {
        get
        {
            // Looked up on first access, so the static AssignCorrectData can reach the renderer
            // even before Awake has run.
            _targetRenderer = _targetRenderer ?? GetComponentInChildren<Renderer>(true);
            return _targetRenderer;
        }
    }

    private MaterialPropertyBlock _matPropertyBlock;

    private bool _isCutout, _isInit;

    /// <summary>
    /// Starts true so that the first Update pushes the property block.
    /// </summary>
    private bool __internal_isDirty = true;

    private bool IsDirty
    {
        get => __internal_isDirty;
        set
        {
            __internal_isDirty = value;
            // In play mode the component's enabled flag follows the dirty flag, so Update runs
            // only while there is something to push. In the editor it stays enabled so that
            // edit-mode updates keep running.
            enabled            = Application.isPlaying ? __internal_isDirty : true;
        }
    }

    /// <summary>
    /// Also called from Update, SetPropertyBlock and ForceUpdate, so it has to tolerate running
    /// more than once.
    /// </summary>
    private void Awake()
    {
        if (GetComponentInParent<LD_Animation>())
            DisableStaticMode = true;

        IsDirty       = true;
        _isInit       = true;
        // RequireComponent guarantees a Renderer on this object, and GetComponentInChildren checks
        // the object itself, so at least that renderer is found.
        _targetRenderer = GetComponentInChildren<Renderer>(true);
        _targetMeshFilter     = _targetRenderer.GetComponent<MeshFilter>();
        OriginalShowCastingMode = _targetRenderer.shadowCastingMode;

        _materialScale    = new Vector4(0, 0, 0, 0);
        _matPropertyBlock = new MaterialPropertyBlock();

        // _isCutout decides StaticState: a material that has either _Cutout or _Alpha makes the
        // cube non-static.
        if (_targetRenderer.sharedMaterial != null)
            _isCutout = _targetRenderer.sharedMaterial.HasProperty("_Cutout") || _targetRenderer.sharedMaterial.HasProperty("_Alpha");

        SetStaticState(-1);

        CheckIfCubeIsRotated();
    }

    /// <summary>
    /// Runs only in play mode and outside a PropulsionZone. If any Euler angle is off a multiple of
    /// 90 by more than 0.01 degrees, the object is made non-static and keeps its rotation;
    /// otherwise the rotation is folded into scale. For example, (0, 90, 0) is folded, while (0,
    /// 45, 0) gives 45 % 90 = 45 and stops.
    /// </summary>
    private void CheckIfCubeIsRotated()
    {
        if (!Application.isPlaying) return;
        if (GetComponentInParent<PropulsionZone>() != null) return;

        Vector3 rot = transform.rotation.eulerAngles;

        for (int i = 0; i < 3; i++)
        {
            if (Mathf.Abs(rot[i] % 90) > 0.01f)
            {
                gameObject.isStatic = false;
                return;
            }
        }

        ChangeObjsRotToScale(gameObject);
    }

    private void Update()
    {
        // Covers edit-mode instances whose Awake hasn't run yet; such an Update only initialises.
        if (!_isInit)
        {
            Awake();
            return;
        }

        if (IsDirty) SetPropertyBlock();
    }

    /// <summary>
    /// Reads the renderer's current block first so values set elsewhere survive, then layers this
    /// component's values on top. Both exit paths clear IsDirty.
    /// </summary>
    private void SetPropertyBlock()
    {
        if (_matPropertyBlock == null) Awake();
        _targetRenderer.GetPropertyBlock(_matPropertyBlock);

        _matPropertyBlock.SetVector("_UVTiling", _CustomUVTiling);

        // Materials with _Cutout get the fade here, before the early return below, so the cutout
        // works even without border properties. _Alpha is the inverse: Cutout 0.25 gives alpha
        // 0.75.
        if (_targetRenderer.sharedMaterial.HasProperty("_Cutout"))
        {
            _matPropertyBlock.SetFloat("_Cutout", Cutout);
            _matPropertyBlock.SetFloat("_Alpha", 1 - Cutout);
            
            _targetRenderer.SetPropertyBlock(_matPropertyBlock);
        }

        if (!_targetRenderer.sharedMaterial.HasProperty("_CornerRange"))
        {
            IsDirty = false;
            _targetRenderer.SetPropertyBlock(_matPropertyBlock);
            return;
        }

        // An identity rotation matrix is written, then the block is applied and read back before
        // the scale and range values are added.
        _matPropertyBlock.SetMatrix("_RotationMatrix", Matrix4x4.Rotate(Quaternion.identity));
        _targetRenderer.SetPropertyBlock(_matPropertyBlock);
        _targetRenderer.GetPropertyBlock(_matPropertyBlock);


        // World scale feeds the border maths; the w component is fixed at 1.
        _materialScale.Set(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z, 1);

        Quaternion inverseRotation = Quaternion.identity;
        // Only for a static-batched static object are the vectors turned back by the inverse of
        // its rotation; every other cube uses them unrotated.
        if (_targetRenderer.isPartOfStaticBatch && gameObject.isStatic) inverseRotation = Quaternion.Inverse(transform.rotation);

        _matPropertyBlock.SetVector("_Scale", (inverseRotation * (Vector3) _materialScale).Abs().Round(3));
        _matPropertyBlock.SetVector("_Range", (inverseRotation * BorderRange).Abs().Round(3));

        _matPropertyBlock.SetVector("_CornerRange", (inverseRotation * _CornerRange).Abs().Round(3));
        _matPropertyBlock.SetVector("_CornerPadding", (inverseRotation * _CornerPadding).Abs().Round(3));

        _matPropertyBlock.SetFloat("_Cutout", Cutout);
        _matPropertyBlock.SetFloat("_Alpha",  1 - Cutout);

        // Shadows change only at the two ends: a full cutout turns them off and zero restores the
        // captured mode, while values in between keep the current mode.
        if (Application.isPlaying)
        {
            if (Cutout == 1) _targetRenderer.shadowCastingMode       = ShadowCastingMode.Off;
            else if (Cutout == 0) _targetRenderer.shadowCastingMode = OriginalShowCastingMode;
        }

        _targetRenderer.SetPropertyBlock(_matPropertyBlock);

        IsDirty = false;
    }

    /// <summary>
    /// Assigning .material gives this renderer its own material instance, unlike the sharedMaterial
    /// assignment in AssignCorrectData.
    /// </summary>
    public void OnEnvUpdate(EnvPack newPack)
    {
        if (!CubeDisplayState.HasCustomMat && _targetRenderer)
            _targetRenderer.material = newPack.GetCubeMaterial(CubeDisplayState.ShaderTypeDesired, CubeDisplayState.CubeTypeDesired);
    }

    public void UpdateDisplayState(CubeType type, CubeShaderType shaderType)
    {
        UpdateDisplayState(type, shaderType, LevelManager.Instance.EnvironmentPack);
    }

    /// <summary>
    /// Records the wanted type and shader and keeps a KillPlane only for Kill and Kill_NoHook. It
    /// then swaps the material through the given pack and pushes the property block at once rather
    /// than waiting for Update.
    /// </summary>
    public void UpdateDisplayState(CubeType type, CubeShaderType shaderType, EnvPack newPack)
    {
        CubeDisplayState.CubeTypeDesired   = type;
        CubeDisplayState.ShaderTypeDesired = shaderType;

        KillPlane killPlane = GetComponent<KillPlane>();
        if (type == CubeType.Kill || type == CubeType.Kill_NoHook)
        {
            if (killPlane == null) gameObject.AddComponent<KillPlane>();
        }
        else
        {
            if (killPlane != null) Destroy(killPlane);
        }

        OnEnvUpdate(newPack);

        SetPropertyBlock();
    }

    [ContextMenu("Force Material Update")]
    public void ForceUpdate()
    {
        // Re-runs Awake so the renderer, shadow mode and cutout flag are read again before the
        // push.
        Awake();
        SetPropertyBlock();
    }

    public void AssignCorrectData()
    {
        AssignCorrectData(this);
    }

    public static void AssignCorrectData(CubeMaterial target)
    {
        // Casts the enums to int to reach the int overload, which casts them back.
        AssignCorrectData((int) target?.CubeDisplayState.CubeTypeDesired, (int) target?.CubeDisplayState.ShaderTypeDesired, target);
    }

    public static void AssignCorrectData(int cubeType, int shaderType, CubeMaterial targetCube)
    {
        AssignCorrectData((CubeType) cubeType, (CubeShaderType) shaderType, targetCube);
    }

    public static void AssignCorrectData(CubeType cubeType, CubeShaderType shaderType, CubeMaterial targetCube)
    {
        // The collider is first made solid; only the Transparent and Transparent_Cutout shader
        // types turn it into a trigger. Afterwards NoHook, Kill_NoHook and Breakable go to the
        // PreventHook layer and every other type to Default. The shared material is then taken
        // from the environment pack when one exists, and a KillPlane is kept only for the Kill
        // types.
        Collider col = targetCube?.GetComponent<Collider>();

        if (col != null) col.isTrigger = false;

        switch (shaderType)
        {
        case CubeShaderType.Normal:
            targetCube.SetStaticState(-1);
            break;
        case CubeShaderType.Transparent:
            targetCube.SetStaticState(-1);
            if (col != null) col.isTrigger = true;
            break;
        case CubeShaderType.Cutout:
            targetCube.SetStaticState(0);
            break;
        case CubeShaderType.Transparent_Cutout:
            targetCube.SetStaticState(0);
            if (col != null) col.isTrigger = true;
            break;
        default:
            break;
        }

        //* Layer Management

        if (cubeType == CubeType.NoHook || cubeType == CubeType.Kill_NoHook || cubeType == CubeType.Breakable)
            targetCube.gameObject.layer = LayerMask.NameToLayer("PreventHook");
        else
            targetCube.gameObject.layer = LayerMask.NameToLayer("Default");

        //* Material assignment
        if (LevelManager.Instance.EnvironmentPack != null)
            targetCube.TargetRenderer.sharedMaterial = LevelManager.Instance.EnvironmentPack.GetCubeMaterial(shaderType, cubeType);

        //* Add or remove KillPlane Script
        if (cubeType == CubeType.Kill_NoHook || cubeType == CubeType.Kill)
        {
            // Prevents adding a second KillPlane when the cube already has one.
            if (targetCube.gameObject.GetComponent<KillPlane>() == null)
                targetCube.gameObject.AddComponent<KillPlane>();
        }
        else
            Destroy(targetCube.GetComponent<KillPlane>());
    }

    private static Material LoadMat(string matName)
    {
        // Loads from the Resources path "CubeMaterials/" plus the given name.
        return Resources.Load<Material>("CubeMaterials/" + matName);
    }

    public void SetStaticState(int flags)
    {
    }

    /// <summary>
    /// Rotating the scale vector and taking absolute values moves each axis's extent onto the world
    /// axis it now faces, and the rotation is then cleared. For example, scale (2, 1, 1) rotated 90
    /// degrees about Y gives about (0, 1, -2), and the absolute values give (0, 1, 2).
    /// CheckIfCubeIsRotated calls this only for right-angle rotations.
    /// </summary>
    private void ChangeObjsRotToScale(params GameObject[] objArray)
    {
        if (objArray.Length == 0) return;

        foreach (var item in objArray)
        {
            Transform thisTransform = item.transform;

            thisTransform.localScale = thisTransform.rotation * thisTransform.localScale;
            thisTransform.localScale = new Vector3(Mathf.Abs(thisTransform.localScale.x),
                                                   Mathf.Abs(thisTransform.localScale.y),
                                                   Mathf.Abs(thisTransform.localScale.z));
            thisTransform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Inspector edits mark the block dirty so that the next Update pushes the new values.
    /// </summary>
    private void OnValidate()
    {
        IsDirty = true;
    }

}
