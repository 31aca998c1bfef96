/*
 * Animates one arm segment from a closed cube layout to an open one while its decorative "art"
 * cubes are blown off as rigidbodies. Start applies the environment pack, snaps to ParentBone,
 * collects the open cubes, builds and sorts the art rigidbodies, and poses the open cubes using
 * the closed capture. OpenArm, in play mode only, starts two coroutines. DelayedExplosion releases
 * the art cubes progressively over about a second. OpenArmCoroutine moves each open cube from
 * ClosedObjectInfo to OpenObjectInfo with a stagger per index. The two captures are matched to
 * _openObjectList purely by index, so the child order matters. Inspector buttons run capture and
 * wireframe debugging in the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BossArmPart : MonoBehaviour
{
    [InspectorButton(nameof(CapturePositions), 150f)]
    public bool SaveState;
    [InspectorButton(nameof(OpenArm), 150f)]
    public bool DebugActivateAnim;
    [InspectorButton(nameof(DebugShowParentPos), 150f)]
    public bool ShowParentPos;

    [Header("Refs")]
    [SerializeField]
    private Transform ParentBone;
    [SerializeField]
    private Transform OpenLDContainer;
    /// <summary>
    /// Transforms of the CubeMaterial children of OpenLDContainer; the order here is the index into
    /// both capture lists.
    /// </summary>
    private Transform[] _openObjectList;
    [SerializeField]
    private Transform CloseLDContainer;
    private Transform[] _closedObjectList;
    [SerializeField]
    private Transform ArtContainer;
    /// <summary>
    /// One per art cube; a kinematic Rigidbody is added where one is missing.
    /// </summary>
    private Rigidbody[] _artContainerRigidbody;

    [SerializeField]
    private CubePositionList OpenObjectInfo = new CubePositionList();
    [SerializeField]
    private CubePositionList ClosedObjectInfo = new CubePositionList();

    /// <summary>
    /// Each curve's last key sets its duration through the MaxTime properties; an empty curve makes
    /// Last() throw InvalidOperationException.
    /// </summary>
    public AnimationCurve AnimPositionCurve;
    public AnimationCurve AnimRotationCurve;
    public AnimationCurve AnimScaleCurve;

    #region InBuiltData

    [Header("Deploy Animation")]
    public float AnimationMaxDelay = 0.5f;

    public float MaxTimePosition => AnimPositionCurve.keys.Last().time;
    public float MaxTimeRotation => AnimRotationCurve.keys.Last().time;
    public float MaxTimeScale => AnimScaleCurve.keys.Last().time;

    [Header("Explosion")]
    public float ExplosionForce = 30;
    public float ExplosionRandom = 5;
    public float _maxExplosionTime = 0.5f;
    #endregion
    #region Env
    [Header("Env")]
    private EnvPack _specialEnvPack;
    #endregion

    #region Start & Awake



    private void Start()
    {

        var cubeMats = GetComponentsInChildren<CubeMaterial>();
        // Uses the level's environment pack unless a special one is set.
        var envPack = _specialEnvPack ?? LevelManager.Instance.EnvironmentPack;
        for (int i = cubeMats.Length - 1; i >= 0; i--)
        {
            cubeMats[i].OnEnvUpdate(envPack);
        }

        // Snaps the segment onto the bone with an identity local pose.
        if (ParentBone)
        {
            transform.SetParent(ParentBone);

            transform.localRotation = Quaternion.identity;
            transform.localPosition = Vector3.zero;
        }

        ProcessOpenPositions();
        GetClosedObjectList();

        ProcessArtContainer();
        // Only the open cubes are shown and animated; the closed container serves only as a
        // capture source.
        OpenLDContainer.gameObject.SetActive(true);
        CloseLDContainer.gameObject.SetActive(false);

        // Sorts by descending local z, so DelayedExplosion releases the highest-z art cubes first.
        Array.Sort(_artContainerRigidbody, (a, b) => b.transform.localPosition.z.CompareTo(a.transform.localPosition.z));

        // Poses the open cubes in the closed layout before any animation; ApplyTo stops at the
        // shorter of the two arrays.
        ClosedObjectInfo.ApplyTo(_openObjectList);

    }

    #endregion

    #region Opening
    public void OpenArm()
    {
        // Guarded so the inspector debug button does nothing in edit mode.
        if (!Application.isPlaying)
            return;

        ExplodeArm();
        StartCoroutine(OpenArmCoroutine());
    }

    private IEnumerator OpenArmCoroutine()
    {
        float eT = 0;
        float duration = MaxTimePosition + AnimationMaxDelay;

        while (true)
        {

            for (int i = 0; i < _openObjectList.Length; i++)
            {
                // The stagger fraction grows as the animation runs. For example, with 10 cubes,
                // MaxTimePosition 1, delay 0.5 and eT 0.5: cube 5 gets t2 = 0.5 × 0.5 = 0.25 and t
                // = (0.5 − 0.125) / 1 = 0.375.
                float t2 = (float)i / _openObjectList.Length * Mathf.Clamp01(eT / MaxTimePosition);


                float t = Mathf.Clamp01((eT - t2 * AnimationMaxDelay) / MaxTimePosition);

                _openObjectList[i].localPosition = InterpolatePosition(ClosedObjectInfo, OpenObjectInfo, i,  t);
                _openObjectList[i].localRotation = InterpolateRotation(ClosedObjectInfo, OpenObjectInfo, i,  t);
                _openObjectList[i].localScale = InterpolateScale(ClosedObjectInfo, OpenObjectInfo, i, t);
            }


            // The exit check comes after the pose for this frame is written, so the last frame is
            // still applied.
            if (eT >= duration)
                break;

            eT += Time.deltaTime;

            yield return null;
        }

        // Snaps every cube to t = 1, so the end pose is exact whatever the final frame's timing
        // was.
        for (int i = 0; i < _openObjectList.Length; i++)
        {
            _openObjectList[i].localPosition = InterpolatePosition(ClosedObjectInfo, OpenObjectInfo, i, 1);
            _openObjectList[i].localRotation = InterpolateRotation(ClosedObjectInfo, OpenObjectInfo, i, 1);
            _openObjectList[i].localScale = InterpolateScale(ClosedObjectInfo, OpenObjectInfo,i, 1);
        }

    }

    private void ExplodeArm()
    {
        StartCoroutine(DelayedExplosion());
    }
    private IEnumerator DelayedExplosion()
    {
        Vector3 _cachedPosition = transform.position;
        int indexExploded = 0;
        // Over one second, each frame releases every rigidbody from indexExploded up to
        // floor(count × eT). For example, with 20 bodies and eT = 0.26, bodies up to index 5 are
        // released.
        for (float eT = 0; eT < 1; eT += Time.deltaTime)
        {
            {
                var testIndex = (_artContainerRigidbody.Length * eT);
                for (int i = indexExploded; i <= Mathf.Min(Mathf.FloorToInt(testIndex), _artContainerRigidbody.Length - 1); i++)
                {

                    Vector3 explosionDir = _artContainerRigidbody[i].position - _cachedPosition;
                    // flatDir is the normalized direction from the segment's start position to the
                    // body, with the forward component removed; forwardDir is the part along
                    // forward and is used with a small jitter as the application point.
                    Vector3 flatDir = Vector3.ProjectOnPlane(explosionDir, transform.forward).normalized;
                    Vector3 forwardDir = Vector3.Project(explosionDir, transform.forward);

                    // Turning kinematic off first lets the impulse move the body.
                    _artContainerRigidbody[i].isKinematic = false;
                    _artContainerRigidbody[i].AddForceAtPosition(flatDir * ExplosionForce + UnityEngine.Random.insideUnitSphere * ExplosionRandom, forwardDir + UnityEngine.Random.insideUnitSphere * 0.1f * ExplosionRandom, ForceMode.Impulse);

                    indexExploded++;
                }
                yield return null;
            }
            if (indexExploded >= _artContainerRigidbody.Length)
                break;

        }
    }

    #endregion


    #region Obj List Process

    private void GetOpenObjectList()
    {
        _openObjectList = OpenLDContainer.GetComponentsInChildren<CubeMaterial>().Select(a => a.transform).ToArray();
    }
    private void GetClosedObjectList()
    {
        _closedObjectList = CloseLDContainer.GetComponentsInChildren<CubeMaterial>().Select(a => a.transform).ToArray();
    }

    #endregion

    #region Position management

    private void CaptureOpenPosisions()
    {
        GetOpenObjectList();
        ProcessOpenPositions();
        OpenObjectInfo.CaptureObjectPosition(_openObjectList);
    }

    private void CaptureClosedPositions()
    {
        GetClosedObjectList();
        ClosedObjectInfo.CaptureObjectPosition(_closedObjectList);
    }

    /// <summary>
    /// Editor button: recaptures both layouts, rebuilds the art rigidbodies, then sorts all three
    /// arrays by descending local z.
    /// </summary>
    private void CapturePositions()
    {
        ProcessOpenPositions();

        CaptureOpenPosisions();
        CaptureClosedPositions();
        ProcessArtContainer();
        //Sort back to front on Z axis
        Array.Sort(_openObjectList, (a, b) => b.localPosition.z.CompareTo(a.localPosition.z));
        Array.Sort(_closedObjectList, (a, b) => b.localPosition.z.CompareTo(a.localPosition.z));
        Array.Sort(_artContainerRigidbody, (a, b) => b.transform.localPosition.z.CompareTo(a.transform.localPosition.z));


    }

    private void ProcessOpenPositions()
    {
        var cubeMats = OpenLDContainer.GetComponentsInChildren<CubeMaterial>();
        _openObjectList = cubeMats.Select(a => a.transform).ToArray();
        // In edit mode the closed and art cubes are flagged as well, not only the open ones.
        if (Application.isPlaying == false)
        {
            cubeMats = cubeMats.Concat(CloseLDContainer.GetComponentsInChildren<CubeMaterial>())
                .Concat(ArtContainer.GetComponentsInChildren<CubeMaterial>())
                .ToArray();

        }
        for (int i = 0; i < cubeMats.Length; i++)
        {
            cubeMats[i].DisableStaticMode = true;
        }
    }


    private void ProcessArtContainer()
    {
        var artCubes = ArtContainer.GetComponentsInChildren<CubeMaterial>();
        _artContainerRigidbody = new Rigidbody[artCubes.Length];
        for (int i = 0; i < artCubes.Length; i++)
        {
            _artContainerRigidbody[i] = artCubes[i].GetComponent<Rigidbody>();
            if (!_artContainerRigidbody[i])
            {
                _artContainerRigidbody[i] = artCubes[i].gameObject.AddComponent<Rigidbody>();
                _artContainerRigidbody[i].isKinematic = true;

            }
        }
    }
    #endregion

    #region InterpolateMethods

    /// <summary>
    /// Takes the offset from the closed to the open position, scales it by the position curve at t
    /// × MaxTimePosition, rotates it by 360 × t degrees around transform.forward, and adds it to
    /// the start. At t = 1 the turn is a full circle, so a curve ending at 1 lands exactly on the
    /// target.
    /// </summary>
    public Vector3 InterpolatePosition(CubePositionList from, CubePositionList to, int index, float t)
    {
        //InitialVector
        var initialVecAngled = (to.Transforms[index].LocalPos - from.Transforms[index].LocalPos);

        return
            from.Transforms[index].LocalPos
            + Quaternion.AngleAxis(360 * t, transform.forward) 
            * (initialVecAngled * AnimPositionCurve.Evaluate(t * MaxTimePosition));
    }

    /// <summary>
    /// Unclamped lerp toward the target scale multiplied by the scale curve; at t = 1 the result is
    /// the target scale × curve(MaxTimeScale).
    /// </summary>
    public Vector3 InterpolateScale(CubePositionList from, CubePositionList to, int index, float t)
    {
        return Vector3.LerpUnclamped(
            from.Transforms[index].LocalScale,
            to.Transforms[index].LocalScale * AnimScaleCurve.Evaluate(t * MaxTimeScale), 
            t);
    }

    /// <summary>
    /// Slerps from the closed rotation to the open one, then adds a spin of 360 × curve degrees
    /// around the cross product of the two forward vectors; the curve shapes how far that extra
    /// spin goes.
    /// </summary>
    public Quaternion InterpolateRotation(CubePositionList from, CubePositionList to, int index, float t)
    {
        var cubeFlatInitialVec = from.Transforms[index].LocalRot * Vector3.forward;
        var cubeFlatWantedVec = to.Transforms[index].LocalRot * Vector3.forward;
        
        var bonusRot = Quaternion.AngleAxis(360 * AnimRotationCurve.Evaluate(t * MaxTimeRotation), Vector3.Cross(cubeFlatInitialVec, cubeFlatWantedVec));
        return Quaternion.SlerpUnclamped(
              from.Transforms[index].LocalRot,
              to.Transforms[index].LocalRot,
              t)
              *
              bonusRot;
        
    }

    #endregion

    #region Debug


    private void DebugSlerpDisplayObjects(Color color, float value)
    {
        for (int i = 0; i < OpenObjectInfo.ObjectCount && i < ClosedObjectInfo.ObjectCount; i ++)
        {
            Utils.DrawCube(transform.position + InterpolatePosition(ClosedObjectInfo, OpenObjectInfo, i, value * MaxTimePosition), 
                InterpolateRotation(ClosedObjectInfo, OpenObjectInfo, i, value),InterpolateScale(ClosedObjectInfo, OpenObjectInfo, i, value), color, 0f, false);
        }
    }

    private void DebugShowParentPos()
    {
        if (!ParentBone)
        {
            Debug.LogError("<color=red>No Parent bone found</color>", gameObject);
            return;
        }
        CapturePositions();
        DisplayWireFrameListFromParent(_openObjectList, Color.green,3,false);
        DisplayWireFrameListFromParent(_closedObjectList, Color.red, 2,false);
        DisplayWireFrameListFromParent(_artContainerRigidbody.Select(a => a.transform), Color.white, 1,true);


    }

    /// <summary>
    /// Draws each cube's local pose as if it were a child of ParentBone, for the given number of
    /// seconds.
    /// </summary>
    private void DisplayWireFrameListFromParent(IEnumerable<Transform> list, Color color, float time, bool depthTest)
    {
        foreach (Transform cube in list)
        {
            Utils.DrawCube(
                ParentBone.TransformPoint(cube.transform.localPosition)
                , ParentBone.rotation * cube.transform.localRotation
                , cube.transform.localScale, color, time, depthTest);
        }
    }
    #endregion

    #region Class


    /// <summary>
    /// Serialized layout snapshot, holding a local position, rotation and scale per cube, matched
    /// to cubes by index.
    /// </summary>
    [Serializable]
    public class CubePositionList
    {
        public bool ShowDebug;
        [ReadOnly]
        [SerializeField]
        public CubePositionCapture[] Transforms = new CubePositionCapture[0];

        public Color DebugColor = Color.white;

        public int ObjectCount => Transforms.Length;


        public void CaptureObjectPosition(Transform[] allObjects)
        {

        }




        /// <summary>
        /// Copies entries up to the shorter of the two lengths; any extra targets or entries are
        /// left untouched.
        /// </summary>
        public void ApplyTo(Transform[] targetObjects)
        {
            for (int i = 0; i < targetObjects.Length && i < Transforms.Length; i++)
            {
                targetObjects[i].localPosition = Transforms[i].LocalPos;
                targetObjects[i].localRotation = Transforms[i].LocalRot;
                targetObjects[i].localScale = Transforms[i].LocalScale;
            }
        }



        [Serializable]
        public struct CubePositionCapture
        {
            public Vector3 LocalPos;
            public Quaternion LocalRot;
            public Vector3 LocalScale;

            public CubePositionCapture(Vector3 position, Quaternion rotation, Vector3 scale)
            {
                LocalPos = position;
                LocalRot = rotation;
                LocalScale = scale;
            }
        }
    }
    #endregion
}
