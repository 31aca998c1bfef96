/*
 * Runs one boss arm: a hand made of explodable cubes with a weak-point crystal, plus a back and
 * fore arm segment cloned from prefab arrays. Init prepares the hand exploder. WeakenHand arms the
 * crystal and every hand block so that destroying any of them calls OpenArm, which blows the hand
 * apart, opens both segments and fades the arm mesh out. ResetArm and RepareHand undo this by
 * rebuilding the hand, fading the mesh back in and re-instantiating segments chosen by _armIndex.
 * ExplodeArm schedules a delayed particle burst, or also shatters the segments.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossArm : MonoBehaviour
{
    
    [Header("Prefabs")]
    [SerializeField]
    private BossArmPart[] _backArmsPrefabs;
    [SerializeField]
    private BossArmPart[] _foreArmsPrefabs;

    [Header("Original Parts")]
    [SerializeField]
    private Transform _backArm;
    [SerializeField]
    private Transform _foreArm;

    [Header("Refs")]
    [SerializeField]
    private SkinnedMeshRenderer _armRenderer;
    [SerializeField]
    private ParticleSystem[] _armParticles;
    [SerializeField]
    private ParticleSystem _explosionParticles;
    [Space]
    [SerializeField]
    private BossCrystal _handWeakPoint;
    [SerializeField]
    private CubesExplosion _handExploder;
    [SerializeField]
    private GameObject _shoulderJoint;
    [SerializeField]
    private Transform _backArmPivot;
    [SerializeField]
    private Transform _foreArmPivot;

    public event Action OnOpenArm;
    
    private BossArmPart _currentBackArm = null;
    private BossArmPart _currentForeArm = null;

    /// <summary>
    /// Taken from renderer.material, which Unity gives as a per-renderer copy, so the alpha fades
    /// only touch this arm.
    /// </summary>
    private Material _armMat = null;
    
    /// <summary>
    /// Index of the next prefab pair. SetArmParts uses it and then increments it, so a soft reset
    /// steps back one to rebuild the same pair. For example, after two builds it is 2; a soft reset
    /// sets it to 1, and SetArmParts clones pair 1 and leaves it at 2 again.
    /// </summary>
    private int _armIndex = 0;
    /// <summary>
    /// Alpha captured in Awake; RepareHand fades back to this value.
    /// </summary>
    private float _armsAlpha;

    /// <summary>
    /// Set by ExplodeArm(true). A soft ResetArm returns early while it is set, and only a hard
    /// reset clears it.
    /// </summary>
    private bool _exploded;

    private void Awake()
    {
        _backArm.gameObject.SetActive(true);
        _foreArm.gameObject.SetActive(true);

        _armMat = _armRenderer.material;
        _armsAlpha = _armMat.color.a;
    }

    public void Init()
    {
        _handExploder.ForceStart();
        _handExploder.RecaptureBlocksPositions();
        // The crystal becomes a child of the blocks container, so it follows the container's
        // transform.
        _handWeakPoint.transform.parent = _handExploder.BlocksContainer;
    }

    public void ResetArm(bool hardReset = false)
    {
        _handWeakPoint.OnDestroyed -= OpenArm;

        // A hard reset clears the exploded flag and restarts at prefab pair 0. A soft reset
        // repeats the current pair and is skipped entirely once the arm is destroyed.
        if (hardReset)
        {
            RepareHand(true);
            _exploded = false;

            _armIndex = 0;
        }
        else if (!_exploded)
        {
            RepareHand(true);

            _armIndex = Mathf.Max(_armIndex - 1, 0);
        }
        else
            return;

        SetArmParts();
    }

    private void SetArmParts()
    {
        // On the first build there is no clone yet, so the original mesh parts are hidden; later
        // builds destroy the previous clone instead.
        if (_currentBackArm)
        {
            Destroy(_currentBackArm.gameObject);
        }
        else 
            _backArm.gameObject.SetActive(false);

        if (_currentForeArm)
        {
            Destroy(_currentForeArm.gameObject);
        }
        else
            _foreArm.gameObject.SetActive(false);

        // _armIndex must be valid in both prefab arrays, or the array access throws
        // IndexOutOfRangeException.
        _currentBackArm = Instantiate(_backArmsPrefabs[_armIndex], _backArmPivot);
        _currentForeArm = Instantiate(_foreArmsPrefabs[_armIndex], _foreArmPivot);

        _currentBackArm.gameObject.SetActive(true);
        _currentForeArm.gameObject.SetActive(true);

        _armIndex++;
    }

    public void WeakenHand()
    {
        _handWeakPoint.OnDestroyed += OpenArm;
        _handWeakPoint.ResetActivation();

        DynamicCubeChanger.Instance.ChangeCubesMat(
            _handExploder.BlocksContainer,
            _handExploder.Blocks,
            CubeMaterial.CubeType.Breakable,
            0.6f
            );

        // Blocks that lack a BossWeakPoint get one. Removing the handler before adding it keeps
        // exactly one subscription per block when WeakenHand runs more than once.
        for (int indexBlock = _handExploder.Blocks.Length - 1; indexBlock >= 0; indexBlock--)
        {
            GameObject block = _handExploder.Blocks[indexBlock].gameObject;
            if (!block.TryGetComponent(out BossWeakPoint weakPoint))
                weakPoint = block.AddComponent<BossWeakPoint>();
            weakPoint.ResetActivation();
            weakPoint.OnDestroyed -= HandBlock_OnHit;
            weakPoint.OnDestroyed += HandBlock_OnHit;
        }
    }

    /// <summary>
    /// Reverses WeakenHand: detaches the block handlers, removes the crystal and resets the hand
    /// cube materials.
    /// </summary>
    public void ReinforceHand()
    {
        for (int indexBlock = _handExploder.Blocks.Length - 1; indexBlock >= 0; indexBlock--)
        {
            if (_handExploder.Blocks[indexBlock].gameObject.TryGetComponent(out BossWeakPoint weakPoint))
                weakPoint.OnDestroyed -= HandBlock_OnHit;
        }

        _handWeakPoint.AutoDestroy();

        DynamicCubeChanger.Instance.ResetCubes(
            _handExploder.BlocksContainer,
            false
            );
    }

    public void RepareHand(bool reset = false)
    {
        _handExploder.ResetExplosion(false);
        _handWeakPoint.OnDestroyed -= OpenArm;

        ReinforceHand();

        // ResetArm passes reset = true because it calls SetArmParts itself afterwards; without the
        // check, a soft reset would build twice and advance _armIndex twice.
        if (!reset) 
            SetArmParts();

        StartCoroutine(FadeMesh(_armsAlpha, true));
    }
     
    public void OpenArm()
    {
        // All hand handlers are removed first, so later destruction events from the crystal or
        // blocks do not run OpenArm again.
        _handWeakPoint.OnDestroyed -= OpenArm;

        for (int indexBlock = _handExploder.Blocks.Length - 1; indexBlock >= 0; indexBlock--)
        {
            if (_handExploder.Blocks[indexBlock].gameObject.TryGetComponent(out BossWeakPoint weakPoint))
                weakPoint.OnDestroyed -= HandBlock_OnHit;
        }

        OnOpenArm?.Invoke();
        _handExploder.RecaptureBlocksPositions();
        _handExploder.ExplodeBlocks();

        _currentBackArm.OpenArm();
        _currentForeArm.OpenArm();

        StartCoroutine(FadeMesh(0, false));
    }

    /// <summary>
    /// Lerps the material alpha from its current value to targetAlpha over 0.8 s of boss time
    /// (CustomDeltaTime). The value is written before the exit check, so the final frame lands
    /// exactly on the target. At 0.4 s elapsed, a fade from 1 to 0 gives an alpha of 0.5. Particles
    /// stop before a fade-out and restart only after a fade-in completes.
    /// </summary>
    private IEnumerator FadeMesh(float targetAlpha, bool showParticles)
    {
        Color color = _armMat.color;

        float startAlpha = _armMat.color.a;
        float duration = 0.8f;
        float elapsedTime = 0;

        if (!showParticles)
        {
            for (int index = _armParticles.Length - 1; index >= 0; index--)
                _armParticles[index].Stop();
        }

        while (true)
        {
            color.a = Mathf.Lerp(startAlpha, targetAlpha, elapsedTime / duration);
            _armMat.color = color;

            if (elapsedTime >= duration)
                break;

            elapsedTime += NumeroBossController.CustomDeltaTime;

            yield return null;
        }

        if (showParticles)
        {
            for (int index = _armParticles.Length - 1; index >= 0; index--)
                _armParticles[index].Play();
        }
    }

    public void ExplodeArm(bool destroy)
    {
        _exploded = destroy;
        if(!destroy)
            RepareHand();

        // Builds the method name "DelayedDestroyArm" or "DelayedExplodeArm" for Invoke, so
        // renaming either method breaks this call without a compile error. Invoke waits 1.1 s of
        // scaled time.
        Invoke($"Delayed{(destroy ? "Destroy" : "Explode")}Arm", 1.1f);
    }

    private void DelayedExplodeArm()
    {
        _explosionParticles.Play();
    }

    private void DelayedDestroyArm()
    {
        DelayedExplodeArm();

        // The segment clones are shattered only if they carry a CubesExplosion component.
        if (_currentBackArm && _currentBackArm.TryGetComponent(out CubesExplosion backArmBlockExploder))
            backArmBlockExploder.ExplodeBlocks();

        if (_currentForeArm && _currentForeArm.TryGetComponent(out CubesExplosion foreArmBlockExploder))
            foreArmBlockExploder.ExplodeBlocks();
    }

    public void Disable()
    {
        // Fetched here if it is still unset, so Disable also works when Awake has not run yet.
        if(!_armMat)
            _armMat = _armRenderer.material;

        Color color = _armMat.color;
        color.a = 0;
        _armMat.color = color;

        for (int index = _armParticles.Length - 1; index >= 0; index--)
            _armParticles[index].Stop();

        _shoulderJoint.SetActive(false);
    }

    /// <summary>
    /// Runs when any single hand block is destroyed. OpenArm is detached from the crystal before
    /// AutoDestroy, so removing the crystal does not call OpenArm a second time.
    /// </summary>
    private void HandBlock_OnHit()
    {
        _handWeakPoint.OnDestroyed -= OpenArm;
        _handWeakPoint.AutoDestroy();
        OpenArm();
    }
}
