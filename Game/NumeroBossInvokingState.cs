/*
 * Phase 1 state that spawns the boss's crystal and reports when it is destroyed. Init hooks the
 * container's spawn-cinematic event and hides the container, and entering the state spawns the
 * crystal only if it hasn't already spawned. While the crystal stands, a coroutine sends the
 * player a helper along MovementSplines every 5 seconds. Destroying the crystal stops that helper,
 * explodes the linked body part, sets the checkpoint and raises OnCrystalDestroyed. ResetState
 * undoes the spawn so the next entry spawns again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossInvokingState : NumeroBossPhase1State
{
    [Header("Prefabs")]
    [SerializeField] protected LevelCrystal _crystalPrefab;

    [Header("Refs")]
    [SerializeField] protected BossCrystalContainer _crystalContainer;
    [SerializeField] protected CheckPoint _respawnPoint;
    [SerializeField] protected FluffyUnderware.Curvy.CurvySpline[] MovementSplines;
    [SerializeField] protected CubesExplosion _linkedBodyPart;

    public event Action OnCrystalDestroyed;
    public event Action OnEndSpawnCinematic;

    protected bool _crystalSpawned;

    protected Coroutine PlayerHelperArrowCoroutine;

    #region Properties

    public Vector3 InvokingPosition
    {
        get { return _crystalContainer.transform.position; }
    }

    #endregion

    #region Constructors

    public NumeroBossInvokingState(ACharacterController targetController) : base(targetController)
    {

    }

    #endregion

    #region Methods

    #region CHARACTER STATES

    public override void Init(ACharacterController targetController)
    {
        base.Init(targetController);

        _crystalContainer.OnEndSpawnCinematic += Crystal_OnEndSpawnCinematic;

        _crystalContainer.gameObject.SetActive(false);
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        if (_crystalSpawned)
            return;

        SpawnBossHeart();
    }

    #endregion

    #region INVOKE

    public void ResetState()
    {
        StopAllCoroutines();

        _crystalSpawned = false;

        _crystalContainer.Crystal.OnDestroyed -= Crystal_OnActivate;
        _crystalContainer.ResetCrystal();
        _crystalContainer.gameObject.SetActive(false);

        // Drops every outside subscriber to both events, so listeners must subscribe again after a
        // reset.
        OnCrystalDestroyed = null;
        OnEndSpawnCinematic = null;

        if (_linkedBodyPart)
        {
            _linkedBodyPart.ResetExplosion(true);
        }
    }

    protected virtual void SpawnBossHeart()
    {
        // The flag makes spawning happen once per reset, even if this is called again.
        if (_crystalSpawned)
            return;

        _crystalSpawned = true;

        _crystalContainer.gameObject.SetActive(true);

        _NumeroBossPhaseController.OnInvokeCrystal?.Invoke(_crystalContainer.transform);

        _crystalContainer.Enable();

        // Stops an earlier helper loop so only one runs at a time.
        if (PlayerHelperArrowCoroutine != null)
        {
            StopCoroutine(PlayerHelperArrowCoroutine);
        }
        PlayerHelperArrowCoroutine = StartCoroutine(ActivatePlayerHelperArrow());

        // Removing before adding keeps a repeat call from subscribing twice.
        _crystalContainer.Crystal.OnDestroyed -= Crystal_OnActivate;
        _crystalContainer.Crystal.OnDestroyed += Crystal_OnActivate;
    }

    private void Crystal_OnActivate()
    {
        if (PlayerHelperArrowCoroutine != null)
        {
            StopCoroutine(PlayerHelperArrowCoroutine);
        }

        // The handler removes itself, so the destruction is handled only once.
        _crystalContainer.Crystal.OnDestroyed -= Crystal_OnActivate;
        if (_linkedBodyPart)
        {
            _linkedBodyPart.ExplodeBlocks();
        }

        if (_respawnPoint)
        {
            LevelManager.Instance.SetCheckPoint(_respawnPoint);
        }

        OnCrystalDestroyed?.Invoke();
    }

    IEnumerator ActivatePlayerHelperArrow()
    {
        while (true)
        {
            LevelManager.Instance.Player.SendBossHelper(MovementSplines);

            // WaitForSeconds uses scaled game time, not the boss's custom delta time.
            yield return new WaitForSeconds(5f);
        }
    }

    private void Crystal_OnEndSpawnCinematic()
    {
        OnEndSpawnCinematic?.Invoke();
    }

    #endregion

    protected override NumeroBossState GetNextState()
    {
        // After invoking, the boss returns to its idle state.
        return _NumeroBossController.GetState<NumeroBossIdleState>();
    }

    #endregion
}
