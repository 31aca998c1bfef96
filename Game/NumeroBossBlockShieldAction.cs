/*
 * Builds a partial shell of cube blocks on a sphere around the boss and animates it. InitShield
 * spreads the cubes over latitude rings of a unit sphere scaled by Radius. OnValidate repeats the
 * same ring counting so the inspector shows the real block total. In the prepare stage the action
 * waits until the build must begin, then BuildShield flies the cubes in from scattered points
 * while they appear, makes their colliders solid and moves on to Execute. Execute raises
 * OnFinished at once. DoActionNormal then fades the shell along FadeShieldCurve, turns colliders
 * back into triggers past the halfway point and raises OnRecovered at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossBlockShieldAction : NumeroBossAction
{
    [SerializeField]
    private SO_NumeroBossSubPhaseBlockShield _shieldData;

    [SerializeField]
    private Transform _shield;

    [Space]
    [SerializeField, ReadOnly]
    private int _trueNBlocks;
    [SerializeField, ReadOnly]
    private float _trueFillAmount;

    private CubeMaterial[] _cubes;
    private Vector3[] _cubesPos;
    private float _bossScale;

    private float _startShieldTime;
    private float _shieldBuildingDuration;
    private float _shieldDuration;
    private float _shieldHalfDuration;
    
    private bool _shieldHalfFaded;

    #region Core
    /// <summary>
    /// Durations are the time of each curve's last key. _startShieldTime is chosen so the build
    /// ends exactly at ActionOffset after Prepare: with ActionOffset 3 and a build curve ending at
    /// 1.2, building starts at 1.8.
    /// </summary>
    private void Awake()
    {
        _shieldBuildingDuration = _shieldData.BuildShieldCurve.keys[_shieldData.BuildShieldCurve.length - 1].time;
        _startShieldTime = _shieldData.ActionOffset - _shieldBuildingDuration;
        _shieldDuration = _shieldData.FadeShieldCurve.keys[_shieldData.FadeShieldCurve.length - 1].time;
        _shieldHalfDuration = _shieldDuration * .5f;
    }
    public override void Init(NumeroBossControllerPhase3 phaseController)
    {
        // _bossScale divides BlockScale in InitShield, so it must be set before InitShield runs; a
        // uniform local scale of 1 gives sqrt(3), about 1.73.
        _bossScale = phaseController.transform.localScale.magnitude;
        InitShield();
        base.Init(phaseController);
    }

    public override void ResetAction(bool hardReset = false)
    {
        // Only a hard reset touches the cubes, hiding them fully and making their colliders
        // triggers; a soft reset does nothing here and does not call the base reset.
        if (hardReset)
        {
            doAction = null;
            _shieldHalfFaded = false;
            for (int i = 0; i < _cubes.Length; i++)
            {
                _cubes[i].Cutout = 1;
                if (_cubes[i].TryGetComponent<Collider>(out var collider))
                {
                    collider.isTrigger = true;
                }
            }
        }
    }
    public override void Execute()
    {
        // base.Execute starts the fade stage; OnFinished fires right away while the shell is still
        // standing, and OnRecovered follows only when the fade ends.
        base.Execute();
        InvokeOnFinished();
    }
    #endregion


    protected override void DoActionPrepare()
    {
        // Clearing doAction keeps this check from starting a second coroutine while BuildShield
        // runs; the coroutine itself advances the stage when done.
        if (_timeSinceDoAction >= _startShieldTime)
        {
            doAction = null;
            StartCoroutine(BuildShield());
        }
    }

    protected override void DoActionNormal()
    {
        for (int i = 0; i < _cubes.Length; i++)
        {
            _cubes[i].Cutout = _shieldData.FadeShieldCurve.Evaluate(_timeSinceDoAction);
            // The _shieldHalfFaded flag limits the trigger switch to the first frame at or past
            // half of the fade curve's length.
            if (_timeSinceDoAction >= _shieldHalfDuration &&
                !_shieldHalfFaded &&
                _cubes[i].TryGetComponent<Collider>(out var collider))
            {
                    collider.isTrigger = true;
            }
        }
        _shieldHalfFaded = _timeSinceDoAction >= _shieldHalfDuration;

        // OnRecovered is raised directly rather than through Recover, so OnFinished, already sent
        // by Execute, is not raised a second time.
        if (_timeSinceDoAction >= _shieldDuration)
        {
            doAction = null;
            _shieldHalfFaded = false;
            InvokeOnRecovered();
        }
    }

    private void InitShield()
    {
        // Arrays are sized by _trueNBlocks from OnValidate, which uses the same formulas; the
        // loops below must create exactly that many cubes or trueCount runs past the array end.
        _cubes = new CubeMaterial[_trueNBlocks];
        _cubesPos = new Vector3[_trueNBlocks];
        // Area of the sphere = 4 * PI * radius^2
        // Since radius is 1, S = 4*PI
        // Area of a single cube is equal to AreaSphere/nMaxBlocks;

        // area = S/N -> l = sqrt(S/N);
        float area = 4 * Mathf.PI / _shieldData.MaxBlocks;

        // nLatitudes = number of latitude lines on the sphere
        // the length of a half circle on the z axis equals 1 * PI = PI
        // nLat = PI / l = PI / Sqrt(4*PI/nMaxBlocks)
        float sqrtArea = Mathf.Sqrt(area);
        // Example with MaxBlocks 100: area is about 0.1257, sqrtArea about 0.3545, and PI / 0.3545
        // is about 8.86, which rounds to 9 latitudes.
        int nLatitudes = Mathf.RoundToInt(Mathf.PI / sqrtArea);
        // Theta of the lines of latitude
        float thetaSliceAngle = Mathf.PI / nLatitudes;
        // This is the arc length along a ring that one block takes: block area divided by ring
        // height in radians. With 9 latitudes the ring height is about 0.349, so sliceArea is
        // about 0.36.
        float sliceArea = area / thetaSliceAngle;

        // Longitude (nLon) = lenght of the lat circle / (Area of a single cube / delta(Theta))
        int trueCount = 0;
        int nLongitudes;
        float theta;
        float phi;
        bool reverse;

        // Rings are filled from theta near 0, the +z pole, downward; the ceiling gives at least
        // one ring for any positive fill. With 9 rings and fill 0.5, 5 rings are built.
        float verticalCubes = Mathf.Ceil(nLatitudes * _shieldData.SphereFillAmount);
        // Loop per latitude
        for (int currentLatitude = 0; currentLatitude < verticalCubes; currentLatitude++)
        {
            theta = Mathf.PI * (currentLatitude + .5f) / nLatitudes;
            // Ring length 2*PI*sin(theta) divided by sliceArea: the first ring (theta about 0.175)
            // gets round(3.03) = 3 cubes, and the equator ring (theta = PI/2) gets round(17.45) =
            // 17.
            nLongitudes = Mathf.RoundToInt(2 * Mathf.PI * Mathf.Sin(theta) / sliceArea);

            // Loop for each longitude lat
            for (int currentLongitude = 0; currentLongitude < nLongitudes; currentLongitude++)
            {
                phi = 2 * Mathf.PI * currentLongitude / nLongitudes;
                var cube = Instantiate(_shieldData.BlockPrefab, _shield);
                cube.gameObject.isStatic = false;
                cube.UpdateDisplayState(cube.CubeDisplayState.CubeTypeDesired, CubeMaterial.CubeShaderType.Cutout);
                cube.Cutout = 1;
                float randomScale = Random.Range(1, _shieldData.BlockScaleRatio);
                var scale = _shieldData.BlockScale / _bossScale;
                // A coin flip picks which axis is stretched by randomScale and which is shrunk by
                // its inverse, so the x*y footprint stays that of BlockScale.
                reverse = Random.Range(0f, 1f) > .5f;
                scale.x *= reverse ? 1 / randomScale : randomScale;
                scale.y *= reverse ? randomScale : 1/ randomScale;
                // Unit direction in spherical coordinates with z as the polar axis, matching theta
                // measured from +z.
                var vector = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi),
                                         Mathf.Sin(theta) * Mathf.Sin(phi),
                                         Mathf.Cos(theta));

                cube.transform.localScale = scale;
                // The rest position is kept in _cubesPos so BuildShield can fly each cube back to
                // it.
                cube.transform.localPosition = (_cubesPos[trueCount] = vector * _shieldData.Radius);
                // LookRotation turns the cube's local z outward from the centre, then a random
                // twist of up to 45 degrees is applied about that same outward axis.
                cube.transform.localRotation = Quaternion.AngleAxis(Random.Range(-45f, 45f), vector) * Quaternion.LookRotation(cube.transform.localPosition);

                if (cube.TryGetComponent<Collider>(out var collider))
                {
                    collider.isTrigger = true;
                }
                _cubes[trueCount++] = cube;
            }

        }
    }

    private IEnumerator BuildShield()
    {
        int nCubes = _cubes.Length;
        // Each start point is the rest position plus that position with each axis scaled by a
        // random 0.1 to 0.9, so every axis starts 1.1 to 1.9 times farther out.
        Vector3[] cubesOrbitalPos = new Vector3[nCubes];
        Vector3 orbitalPos;
        var curve = _shieldData.BuildShieldCurve;
        for (int i = nCubes - 1; i >= 0; i--)
        {
            orbitalPos = _cubesPos[i];
            orbitalPos.x *= Random.Range(.1f, .9f);
            orbitalPos.y *= Random.Range(.1f, .9f);
            orbitalPos.z *= Random.Range(.1f, .9f);
            cubesOrbitalPos[i] = _cubesPos[i] + orbitalPos;
        }
        float eT = 0f;
        while (true)
        {
            for (int i = nCubes - 1; i >= 0; i--)
            {
                // Cutout falls from 1 to 0 over ShieldFadeDuration, clamped by Lerp, independently
                // of how long the build curve lasts.
                _cubes[i].Cutout = Mathf.Lerp(1f, 0, eT / _shieldData.ShieldFadeDuration);
                // The loop body runs once more after eT reaches the build duration before
                // breaking, so the last frame places cubes at the curve's final value.
                _cubes[i].transform.localPosition = Vector3.Lerp(cubesOrbitalPos[i], _cubesPos[i], curve.Evaluate(eT));
            }
            if (eT >= _shieldBuildingDuration)
                break;
            eT += NumeroBossController.CustomDeltaTime;
            yield return null;
        }

        // Colliders turn solid only after the cubes have settled in place.
        for (int i = nCubes - 1; i >= 0; i--)
        {
            if (_cubes[i].TryGetComponent<Collider>(out var collider))
            {
                collider.isTrigger = false;
            }
        }

        // Calls the base handler, which calls Execute, skipping this class's timer check and
        // starting the fade stage.
        base.DoActionPrepare();
    }

    #region Editor
    private void OnValidate()
    {
        // Counts blocks without instantiating anything; _trueFillAmount is the share of MaxBlocks
        // actually placed, for example 80 placed of 100 gives 0.8.
        _trueNBlocks = 0;
        float area = 4 * Mathf.PI / _shieldData.MaxBlocks;
        float sqrtArea = Mathf.Sqrt(area);
        int nLatitudes = Mathf.RoundToInt(Mathf.PI / sqrtArea);
        float thetaSliceAngle = Mathf.PI / nLatitudes;
        float sliceArea = area / thetaSliceAngle;
        float verticalCubes = Mathf.Ceil(nLatitudes * _shieldData.SphereFillAmount);

        for (int currentLatitude = 0; currentLatitude < verticalCubes; currentLatitude++)
        {
            float theta = Mathf.PI * (currentLatitude + .5f) / nLatitudes;
            _trueNBlocks += Mathf.RoundToInt(2 * Mathf.PI * Mathf.Sin(theta) / sliceArea);
        }
        _trueFillAmount = (float)_trueNBlocks / (float)_shieldData.MaxBlocks;
    }
    #endregion
}
