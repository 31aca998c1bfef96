/*
 * Breaks a group of cube blocks apart with physics, fades them out, and can put them back in
 * captured local poses. Blocks and their Rigidbodies are kept in two parallel arrays, built either
 * from the container's CubeMaterial children or from the serialized BlocksInfo capture, and Start
 * sorts both by local y. ExplodeBlocks starts a coroutine that, a batch per frame, reparents each
 * block, frees its Rigidbody and pushes it away from the nearest explosion point. The same
 * coroutine then raises each CubeMaterial's Cutout to 1 over a random delay and duration before
 * deactivating the block. ResetExplosion stops that coroutine and restores the blocks from
 * BlocksInfo, optionally fading them back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class CubesExplosion : MonoBehaviour
{
    /// <summary>
    /// When set, Start rebuilds the block list from the container's current children; when cleared,
    /// it uses BlocksInfo.
    /// </summary>
    [SerializeField]
    private bool ResetListAtStart = true;
    [SerializeField]
    private CubePositionList BlocksInfo = new CubePositionList();

    [InspectorButton("CapturePositions", 150f)]
    public bool SaveState = false;

    [InspectorButton("ExplodeTail", 150f)]
    public bool DebugActivateAnim;

    [Header("Refs")]
    [SerializeField] private Transform _explodedBlocksParent;
    [SerializeField] private Transform _blocksContainer;
    /// <summary>
    /// Parallel to _blocksContainerRigidbody: index i in both arrays must be the same block, which
    /// ResetExplosion and DelayedExplosion rely on.
    /// </summary>
    private Transform[] _blocksList;
    private Rigidbody[] _blocksContainerRigidbody;
    [SerializeField] private Transform ExplosionContainer;
    [SerializeField] private Transform[] _additionalExplosionsPoint;
    private List<Transform> _explosionsPoints;


    public      AnimationCurve AnimPositionCurve;
    public      AnimationCurve AnimRotationCurve;
    public      AnimationCurve AnimScaleCurve;
    /// <summary>
    /// Time of the curve's last key, used to map a normalized t in 0..1 onto the whole curve. A
    /// curve with no keys throws here.
    /// </summary>
    public float MaxTimePosition => AnimPositionCurve.keys.Last().time;
    public float MaxTimeRotation => AnimRotationCurve.keys.Last().time;
    public float MaxTimeScale    => AnimScaleCurve.keys.Last().time;

    [Header("Animation")]
    [SerializeField] private float _softResetDuration = 1.5f;

    [Header("Explosion")]
    public               float           ExplosionForce  = 30f;
    public               float           ExplosionRadius = 100f;
    /// <summary>
    /// Half-width of a uniform random offset added to ExplosionForce for each block: 30 ± 5 gives a
    /// force between 25 and 35.
    /// </summary>
    public               float           ExplosionRandom = 5;
    /// <summary>
    /// Target number of seconds over which all blocks are launched, assuming 60 frames per second.
    /// </summary>
    public               float           _maxExplosionTime = 0.5f;
       
    [Space]
    [SerializeField] private bool _skipDisabledObjects;
    [SerializeField] private bool _disableBlocksColliders = true;
    [SerializeField]         EnvPack _specialEnvPack;
    EnvPack _env;
    Coroutine _explosionCoroutine;
    [SerializeField] [Min(0f)] float            _blocksRotationForce = 0.5f;
    /// <summary>
    /// Per-block random ranges in seconds: the fade delay after launching ends, and the fade
    /// length.
    /// </summary>
    [SerializeField]         Vector2          _minMaxBlockFadeOffset = Vector2.one;
    [SerializeField]         Vector2          _minMaxBlockFadeDuration = Vector2.one;

    public Transform BlocksContainer => _blocksContainer;

    public Transform[] Blocks => _blocksList;

    private void Awake()
    {
        // The special pack takes precedence over the level's pack for the Cutout material swap in
        // DelayedExplosion.
        _env = _specialEnvPack ?? LevelManager.Instance.EnvironmentPack;
    }

    private void Start()
    {
        if (_explosionsPoints == null) InitExplosions();
        // Blocks come from BlocksInfo only when ResetListAtStart is off, and even then only if
        // ForceStart hasn't already built the list.
        if (!ResetListAtStart)         InitBlocks();
        else                           ProcessBlockContainer();
        
        // Sorts the Rigidbody keys and the block transforms together, so the two stay aligned,
        // with the highest local y first. The explosion therefore launches the top blocks first.
        Array.Sort(_blocksContainerRigidbody, _blocksList, Comparer<Rigidbody>.Create((a, b) => {
            return b.transform.localPosition.y.CompareTo(a.transform.localPosition.y);
        }));

    }

    /// <summary>
    /// Lets callers initialise before Start runs. InitBlocks does nothing once the list exists, but
    /// InitExplosions always rebuilds the points.
    /// </summary>
    public void ForceStart()
    {
        InitBlocks();
        InitExplosions();
    }

    private void InitBlocks()
    {
        if (_blocksList == null)
        {
            if (BlocksInfo != null)
                ExtractBlocksInfo();
            else
                ProcessBlockContainer();
        }
    }

    private void InitExplosions()
    {
        _explosionsPoints = new List<Transform>();
        if (ExplosionContainer)
        {
            _explosionsPoints.AddRange(ExplosionContainer.GetComponentsInChildren<Transform>());
            // GetComponentsInChildren returns the container's own Transform first, so removing
            // index 0 leaves only its descendants as points.
            _explosionsPoints.RemoveAt(0);
        }

        if (_additionalExplosionsPoint != null)
        {
            for (var i = 0; i < _additionalExplosionsPoint.Length; i++) _explosionsPoints.Add(_additionalExplosionsPoint[i]);
        }
    }

    #region Reset

    /// <summary>
    /// For each block, the capture at the same index is used if it refers to the same transform;
    /// otherwise the capture is searched from the end, and a block missing from it is skipped. The
    /// index check matters because Start's sort can reorder blocks relative to the capture.
    /// </summary>
    public void ResetExplosion(bool hardReset = true)
    {
        if (_explosionCoroutine                                       != null) StopCoroutine(_explosionCoroutine);

        for (var i = 0; i < _blocksList.Length; i++)
        {
            int blockInfoIndex;
            
            if (i >= BlocksInfo.Transforms.Length || _blocksList[i].transform != BlocksInfo.Transforms[i].Transform)
            {
                blockInfoIndex = -1;
                for (int j = BlocksInfo.Transforms.Length - 1; j >= 0; j--)
                {
                    if (_blocksList[i].transform == BlocksInfo.Transforms[j].Transform)
                    {
                        blockInfoIndex = j;
                        break;
                    }
                }

                if (blockInfoIndex < 0) continue;
            }
            else blockInfoIndex = i;
                
            _blocksList[i].gameObject.SetActive(true);
            _blocksList[i].parent   = BlocksInfo.Transforms[blockInfoIndex].Parent;
            if (_blocksList[i].TryGetComponent<KillPlane>(out KillPlane kp)) kp.enabled = true;

            // A hard reset shows the block fully at once. A soft reset leaves Cutout where the
            // explosion left it, and ResetExplosionCoroutine fades it back in.
            if (hardReset &&
                _blocksList[i].TryGetComponent<CubeMaterial>(out CubeMaterial cubeMaterial))
            {
                cubeMaterial.Cutout = 0.0f;
            }

            _blocksContainerRigidbody[i].isKinematic     = true;
            _blocksContainerRigidbody[i].velocity        = Vector3.zero;
            _blocksContainerRigidbody[i].freezeRotation  = false;
            _blocksContainerRigidbody[i].maxAngularVelocity = Physics.defaultMaxAngularSpeed;
            if (_disableBlocksColliders && _blocksList[i].TryGetComponent<Collider>(out Collider col)) col.isTrigger = false;
            // The local pose is set after reparenting, so it is applied in the captured parent's
            // space.
            _blocksList[i].localPosition = BlocksInfo.Transforms[blockInfoIndex].LocalPos;
            _blocksList[i].localRotation = BlocksInfo.Transforms[blockInfoIndex].LocalRot;
            _blocksList[i].localScale    = BlocksInfo.Transforms[blockInfoIndex].LocalScale;
        }

        if (!hardReset) StartCoroutine(ResetExplosionCoroutine());
    }

    /// <summary>
    /// Lowers Cutout from 1 to 0 over _softResetDuration on every block with a CubeMaterial. For
    /// example, with a duration of 1.5, Cutout is 0.5 at 0.75 s. The exit check comes after the
    /// update, so the last pass has t a little above 1, which Lerp clamps to 0.
    /// </summary>
    private IEnumerator ResetExplosionCoroutine()
    {
        var elapsedTime = 0.0f;

        while (true)
        {
            var t = elapsedTime / _softResetDuration;

            for (var i = 0; i < _blocksList.Length; i++)
                if (_blocksList[i].TryGetComponent<CubeMaterial>(out CubeMaterial cubeMaterial))
                {
                    cubeMaterial.Cutout = Mathf.Lerp(1.0f, 0, t);
                }

            if (elapsedTime > _softResetDuration) break;

            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    #endregion

    public void ExplodeBlocks()
    {
        // Coroutines and the physics launch are limited to play mode.
        if (!Application.isPlaying) return;
                
        _explosionCoroutine = StartCoroutine(DelayedExplosion());
    }

    private IEnumerator DelayedExplosion()
    {
        int         nCubes                         = _blocksContainerRigidbody.Length;
        int         cubesExplodedThisFrame = 0;
        CubeMaterial[] cubes                       = new CubeMaterial[nCubes];
        // Number of blocks to launch per 60 Hz frame so that all of them go out within
        // _maxExplosionTime. For example, 90 blocks over 0.5 s gives 90 / 30 = 3 per frame.
        float cubesPerFrame = nCubes / (60f * _maxExplosionTime);
        for (var i = 0; i < nCubes; i++)
        {
            // Skipped blocks keep a null entry in cubes, so the fade loop ignores them.
            if (_skipDisabledObjects && !_blocksList[i].gameObject.activeInHierarchy) continue;
            
            if (_blocksList[i].TryGetComponent<CubeMaterial>(out CubeMaterial cube))
            {
                cubes[i] = cube;
                // Switching to the Cutout shader type lets the fade show. UpdateDisplayState also
                // pushes the property block immediately and keeps or removes the KillPlane
                // according to the stored type.
                cube.UpdateDisplayState(cube.CubeDisplayState.CubeTypeDesired, CubeMaterial.CubeShaderType.Cutout, _env);
            }

            _blocksList[i].parent = _explodedBlocksParent;

            // ResetExplosion enables the KillPlane again.
            if (_blocksList[i].TryGetComponent<KillPlane>(out KillPlane kp)) kp.enabled = false;
            if (_disableBlocksColliders && _blocksList[i].TryGetComponent<Collider>(out Collider col))
            {
                col.isTrigger = true;
            }
                    
            Rigidbody rb = _blocksContainerRigidbody[i];
            rb.isKinematic = false;

            // Uses the nearest explosion point, so at least one point must exist from
            // ExplosionContainer or _additionalExplosionsPoint.
            Vector3 explosionOrigin = _explosionsPoints[0].position;
            if (_explosionsPoints.Count > 1)
            {
                var minDistance = Vector3.Distance(explosionOrigin, _blocksList[i].position);
                for (int j = 1; j < _explosionsPoints.Count; j++)
                {
                    var distance = Vector3.Distance(_explosionsPoints[j].position, _blocksList[i].position);
                    if (distance < minDistance)
                    {
                        minDistance     = distance;
                        explosionOrigin = _explosionsPoints[j].position;
                    }
                }
            }

            // Applied as an impulse with no upward modifier; a block farther than ExplosionRadius
            // from the origin receives no force.
            rb.AddExplosionForce(ExplosionForce + Random.Range(-ExplosionRandom, ExplosionRandom), explosionOrigin,
                                 ExplosionRadius, 0, ForceMode.Impulse);

            if (_blocksRotationForce > 0)
                rb.angularVelocity = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * _blocksRotationForce;
            else
            {
                // With no rotation force, the block's rotation is frozen and its angular speed cap
                // is set to 0. ResetExplosion undoes both.
                rb.freezeRotation  = true;
                rb.angularVelocity = Vector3.zero;
                rb.maxAngularVelocity = 0;
            }

            // The threshold scales with frame length in 60 Hz units. At 30 fps with 3 blocks per
            // frame the threshold is 6, so the yield happens after the 7th block has launched.
            if (++cubesExplodedThisFrame > cubesPerFrame * (Time.deltaTime * 60))
            {
                cubesExplodedThisFrame = 0;
                yield return null;
            }
        }

        // Gives each block its own random delay and fade duration, drawn from the min-max ranges.
        float[][] cubesFadeOffsetAndDuration = new float[nCubes][];
        for (int i = 0; i < nCubes; i++)
        {
            cubesFadeOffsetAndDuration[i] = new[]
                {Random.Range(_minMaxBlockFadeOffset.x, _minMaxBlockFadeOffset.y), Random.Range(_minMaxBlockFadeDuration.x, _minMaxBlockFadeDuration.y)};
        }
        float eT = 0f;

        while (true)
        {
            CubeMaterial cube;
            float  t;
            bool   cubesHaveAllFaded = true;

            for (int i = 0; i < nCubes; i++)
            {
                // The Unity object bool check also skips components that have been destroyed since
                // launch.
                if ((cube = cubes[i]))
                {
                    t = cubesFadeOffsetAndDuration[i][0];
                    // Cutout stays unchanged until the block's delay has passed, then rises
                    // linearly. For example, with delay 0.5 and duration 1, Cutout is 0.5 at eT
                    // 1.0 and reaches 1 at 1.5, and the block is then deactivated.
                    if (eT >= t) cube.Cutout = Mathf.Clamp01((eT - t) / cubesFadeOffsetAndDuration[i][1]);

                    if (cube.Cutout == 1)
                        cube.gameObject.SetActive(false);
                    else
                        cubesHaveAllFaded = false;
                }
            }
            // Ends once every tracked block has reached Cutout 1; with no tracked blocks it ends
            // on the first pass.
            if (cubesHaveAllFaded)
                break;

            eT += Time.deltaTime;
            yield return null;
        }
    }

    #region Block Management

    /// <summary>
    /// Creates BlocksInfo if it is missing, then snapshots the current list, which must already be
    /// built.
    /// </summary>
    public void RecaptureBlocksPositions()
    {
        if (BlocksInfo == null) BlocksInfo = new CubePositionList();
        BlocksInfo.CaptureObjectPosition(_blocksList);
    }

    private void CaptureBlocksPositions()
    {
        BlocksInfo.CaptureObjectPosition(_blocksList);
    }

    /// <summary>
    /// Run from the SaveState inspector button. It rebuilds the blocks from the container before
    /// capturing their poses.
    /// </summary>
    private void CapturePositions()
    {
        InitExplosions();
        ProcessBlockContainer();
        CaptureBlocksPositions();

        Array.Sort(_blocksContainerRigidbody, (a, b) => {
            return b.transform.localPosition.y.CompareTo(a.transform.localPosition.y);
        });
    }
    /// <summary>
    /// Rebuilds both arrays in the capture's order, adding a kinematic Rigidbody wherever a block
    /// lacks one so that every index has a body.
    /// </summary>
    private void ExtractBlocksInfo()
    {
        if (BlocksInfo == null)
            return;

        var count = BlocksInfo.Transforms.Length;

        _blocksList = new Transform[count];
        _blocksContainerRigidbody = new Rigidbody[count];

        for (var i = 0; i < count; i++)
        {
            Transform transform = BlocksInfo.Transforms[i].Transform;
            _blocksList[i] = transform;

            _blocksContainerRigidbody[i] = transform.GetComponent<Rigidbody>();
            if (!_blocksContainerRigidbody[i])
            {
                _blocksContainerRigidbody[i] = transform.gameObject.AddComponent<Rigidbody>();
                _blocksContainerRigidbody[i].isKinematic = true;
            }
        }
    }

    [Serializable]
    public class CubePositionList
    {
        public bool       ShowDebug;
        public int        ObjectCount => Transforms.Length;
        [ReadOnly] [SerializeField]
        public CubeTransformCapture[] Transforms = new CubeTransformCapture[] { };

        [Serializable]
        public struct CubeTransformCapture
        {
            public Vector3 LocalPos;
            public Quaternion LocalRot;
            public Vector3 LocalScale;
            public Transform Transform;
            public Transform Parent;

            public CubeTransformCapture(Transform transform, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent)
            {
                LocalPos = position;
                LocalRot = rotation;
                LocalScale = scale;
                Transform = transform;
                Parent = parent;
            }
        }

        public Color DebugColor = Color.white;

        /// <summary>
        /// Replaces the capture with one entry per object, in the given order. Each entry stores
        /// the local pose and parent, which ResetExplosion uses to restore the block relative to
        /// that parent.
        /// </summary>
        public void CaptureObjectPosition(Transform[] allObjects)
        {
            Transforms = new CubeTransformCapture[allObjects.Length];

            for (var i = 0; i < ObjectCount; i++) Transforms[i] = new CubeTransformCapture(allObjects[i].transform, allObjects[i].localPosition, allObjects[i].localRotation, allObjects[i].localScale, allObjects[i].parent);
        }

        /// <summary>
        /// Matches entries by index only, up to the shorter of the two arrays, and doesn't restore
        /// parents.
        /// </summary>
        public void ApplyTo(Transform[] targetObjects)
        {
            for (var i = 0; i < targetObjects.Length && i < Transforms.Length; i++)
            {
                targetObjects[i].localPosition = Transforms[i].LocalPos;
                targetObjects[i].localRotation = Transforms[i].LocalRot;
                targetObjects[i].localScale = Transforms[i].LocalScale;
            }
        }
    }
    #endregion

    #region Procedural Animation

    /// <summary>
    /// Only active CubeMaterial objects under the container become blocks, in hierarchy order, and
    /// a kinematic Rigidbody is added where one is missing.
    /// </summary>
    private void ProcessBlockContainer()
    {
        CubeMaterial[] allHolderCubes = BlocksContainer.GetComponentsInChildren<CubeMaterial>();
        _blocksContainerRigidbody = new Rigidbody[allHolderCubes.Length];

        for (var i = 0; i < allHolderCubes.Length; i++)
        {
            _blocksContainerRigidbody[i] = allHolderCubes[i].GetComponent<Rigidbody>();
            if (!_blocksContainerRigidbody[i])
            {
                _blocksContainerRigidbody[i]              = allHolderCubes[i].gameObject.AddComponent<Rigidbody>();
                _blocksContainerRigidbody[i].isKinematic = true;
            }
        }

        _blocksList = allHolderCubes.Select(a => a.transform).ToArray();
    }

    /// <summary>
    /// Moves along the offset from the start pose to the end pose, scaled by the position curve at
    /// t mapped onto the curve's length, and spins that offset a full turn about this object's
    /// forward axis as t goes from 0 to 1. At t = 1 the spin is 360 degrees, so the end point
    /// depends only on the curve's final value.
    /// </summary>
    public Vector3 InterpolatePosition(CubePositionList from, CubePositionList to, int index, float t)
    {
        Vector3 nextPos = to.Transforms[index].LocalPos - from.Transforms[index].LocalPos;
        return from.Transforms[index].LocalPos + Quaternion.AngleAxis(360 * t, transform.forward) * (nextPos * AnimPositionCurve.Evaluate(t * MaxTimePosition));
    }

    public Vector3 InterpolateScale(CubePositionList from, CubePositionList to, int index, float t)
    {
        // The target scale is multiplied by the scale curve, and the lerp is unclamped, so curve
        // values above 1 or a t outside 0..1 overshoot.
        return Vector3.LerpUnclamped(from.Transforms[index].LocalScale, to.Transforms[index].LocalScale * AnimScaleCurve.Evaluate(t * MaxTimeScale), t);
    }

    public Quaternion InterpolateRotation(CubePositionList from, CubePositionList to, int index, float t)
    {
        Vector3 vecForward = from.Transforms[index].LocalRot * Vector3.forward;
        // Adds to the slerp a turn about the axis perpendicular to both captured forward vectors,
        // by 360 degrees times the rotation curve.
        Quaternion additionalRot = Quaternion.AngleAxis(360 * AnimRotationCurve.Evaluate(t * MaxTimeRotation), Vector3.Cross(vecForward, to.Transforms[index].LocalRot * Vector3.forward));
        return Quaternion.SlerpUnclamped(from.Transforms[index].LocalRot, to.Transforms[index].LocalRot, t) * additionalRot;
    }
    #endregion

}
