/*
 * Picks a layer-0 cube near the player's predicted position, moves an energy sphere to it and
 * dissolves it. GetPowerTargetPos stores the chosen cube. CreatePower places the one reused sphere
 * 70 units from the boss toward that cube, and DoActionMovement moves the sphere along
 * _sphereMoveCurve while CanMove holds. Once the timer reaches ActionOffset, DoActionNormal starts
 * DestructCube, which makes the cube a trigger, fades it, hides it and then calls Recover.
 * Destroyed cubes are kept in a list so a hard reset can bring them back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class NumeroBossDestructCubeAction : NumeroBossPowerAction
{
    [SerializeField]
    private float _destructionTime = 1f;

    [SerializeField]
    private AnimationCurve _sphereMoveCurve;

    private EnvPack _env;
    private CubeMaterial _targetCube;
    private List<CubeMaterial> _destroyedCubes;
    private NumeroBossEnergySphere _destructionSphere;
    private Vector3 _startPos;

    #region Core

    private void Awake()
    {
        _env = LevelManager.Instance.EnvironmentPack;
        _destroyedCubes = new List<CubeMaterial>();
        // One sphere is created per action and reused for every run; the cast fails if the prefab
        // is not a NumeroBossEnergySphere.
        _destructionSphere = (NumeroBossEnergySphere)Instantiate(_powerData._prefab);
    }

    public override void ResetAction(bool hardReset = false)
    {
        if (hardReset)
        {
            // Walking backward lets RemoveAt run inside the loop without skipping entries;
            // restoring layer 0 makes the cube eligible as a target again.
            for (int i = _destroyedCubes.Count - 1; i >= 0; --i)
            {
                _destroyedCubes[i].gameObject.SetActive(true);
                _destroyedCubes[i].gameObject.layer = 0;
                _destroyedCubes[i].AssignCorrectData();
                _destroyedCubes[i].Cutout = 0f;
                if (_destroyedCubes[i].TryGetComponent<Collider>(out var collider))
                {
                    collider.isTrigger = false;
                }
                _destroyedCubes.RemoveAt(i);
            }
        }
        base.ResetAction(hardReset);
    }

    public override void Prepare()
    {
        // Clears the previous run's target so a stale cube is never reused.
        _targetCube = null;
        base.Prepare();
    }

    public override void Recover()
    {
        _destructionSphere.Deactivate();
        base.Recover();
    }
    #endregion

    protected override void DoActionNormal()
    {
        base.DoActionNormal();
        
        // The sphere has reached the cube by then, since the move curve is evaluated at timer /
        // ActionOffset, which is 1 at that moment; doAction is cleared so this runs once.
        if (_timeSinceDoAction >= _powerData.ActionOffset && _targetCube != null)
        {
            doAction = null;
            _destructionSphere.Amplify();
            // StartCoroutine runs DestructCube up to its first yield before _targetCube is cleared
            // on the next line.
            StartCoroutine(DestructCube(_targetCube));
            _targetCube = null;
        }
    }

    protected override void DoActionMovement()
    {
        // Ratio goes from 0 at the stage start to 1 at ActionOffset; CanMove stops these calls
        // after that.
        _power.transform.position = Vector3.Lerp(_startPos,
                                                 _targetCube.transform.position,
                                                 _sphereMoveCurve.Evaluate(_timeSinceDoAction / _powerData.ActionOffset));
    }

    protected override bool CanMove() => 
        _power != null && 
        _targetCube != null &&
        _timeSinceDoAction <= _powerData.ActionOffset;
    protected override bool CanStopPower() => false;
    protected override bool CanRecover() => false;

    protected override void CreatePower(Vector3 powerTargetPos)
    {
        // Without a target the action logs and finishes at once.
        if (_targetCube == null)
        {
            Debug.LogError("No target cube");
            InvokeOnFinished();
            return;
        }
        _power = _destructionSphere;
        _startPos = _bossController.transform.position;
        // ProjectOnPlane drops the vertical part, so the start is 70 units out horizontally at the
        // boss's height; a cube straight above the boss gives a zero direction and the start stays
        // at the boss.
        _startPos += Vector3.ProjectOnPlane(_targetCube.transform.position - _bossController.transform.position, Vector3.up).normalized * 70;
        _destructionSphere.transform.position = _startPos;
    }

    protected override Vector3 GetPowerTargetPos()
    {
        Vector3 estimatedTargetPos = _bossController.GetEstimatedNextPlayerPos(2f);
        // Tries radii 5, 10, 20, 40 and 80, stopping at the first layer-0 collider that has a
        // CubeMaterial; if none is found, _targetCube stays null and the raw estimate is returned.
        for (float r = 5; r <= 100; r *= 2)
        {
            var colliders = Physics.OverlapSphere(estimatedTargetPos, r);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].gameObject.layer == 0 && 
                    colliders[i].gameObject.TryGetComponent<CubeMaterial>(out _targetCube))
                {
                    return _targetCube.transform.position;
                }
                _targetCube = null;
            }
        }
        return estimatedTargetPos;
    }

    private IEnumerator DestructCube(CubeMaterial cube)
    {
        CubeMaterial.CubeShaderType shaderType;
        // Transparent cubes switch to the transparent cutout shader so they can fade while staying
        // transparent.
        if (cube.CubeDisplayState.ShaderTypeDesired == CubeMaterial.CubeShaderType.Transparent)
        {
            shaderType = CubeMaterial.CubeShaderType.Transparent_Cutout;
        }
        else
        {
            shaderType = CubeMaterial.CubeShaderType.Cutout;
        }

        cube.UpdateDisplayState(_targetCube.CubeDisplayState.CubeTypeDesired, shaderType, _env);
        // Moving the cube off layer 0 keeps GetPowerTargetPos from picking it again.
        cube.gameObject.layer = LayerMask.NameToLayer("PlayerTrigger");
        if (cube.TryGetComponent<Collider>(out var collider))
        {
            collider.isTrigger = true;
            // If the player is currently hooked to the collider
            if (_bossController.PlayerRef.Hook.HookedColliderPrimary == collider)
            {
                _bossController.PlayerRef.Hook.ForceRetract();
            }
        }

        // Fade out
        float eT = 0f;
        while (true)
        {
            cube.Cutout = Mathf.Clamp01(eT / _destructionTime);
            if (eT >= _destructionTime)
                break;
            eT += NumeroBossController.CustomDeltaTime;
            yield return null;
        }
        // Listed so ResetAction can restore it; Recover then hides the sphere and moves to the
        // recover stage.
        _destroyedCubes.Add(cube);
        cube.gameObject.SetActive(false);

        Recover();
    }

}
