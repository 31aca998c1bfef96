using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator.Modules;
using FMODUnity;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if UNITY_EDITOR
using UnityEditor;
#endif

[LevelSerialized(typeof(PlayerSerializer))]
[SelectionBase]
public class PlayerController : ACharacterController, ISoundList, IPreventChildSerialization
{
    [HeaderAttribute("References", order = 0)]
    [HeaderAttribute("Player", order = 1)]    
    public Camera PlayerCam;
    public Transform    PlayerCamRotationX;
    public Transform    PlayerCamRotationY;
    public Transform    PlayerCamRotationGravity;
    public CustomShaker PlayerCamShakerCustom;
    public GroundCheck  GroundCheck;
    public CapsuleCollider VaultColliderCapsule;
    public CapsuleCollider[] WallRideColliders;
    public LayerMask VaultLayerMask;
    public Transform HandRoot;
    public Animator GhostHelperDisclaimerAnimator;
    public Animator GunAnimator;
    public GameObject HookMesh;
    public GameObject[] FPSRenderers;
    
    public PlayerSkin ActiveSkinRef;
    
    [NonSerialized]
    public bool _isFirstRespawn = true;
    
    [NonSerialized]
    public bool _isDying;

    [HeaderAttribute("Hook")]
    public GrapplingHook Hook;
    public EnergyGage EnergyGage;

    [HeaderAttribute("HUD")]
    public Camera HudCam;
    public CanvasGroup HudGlitchCanvasGroup;
    public CanvasGroup TimerCanvasGroup;
    public SpeedCounter SpeedCounterRef;
    public Animator DoubleResetPressAnimator;
    public RectTransform HologramTarget;
    public ThreatDetector ThreatDetectorPlayer;

    [HeaderAttribute("Image Effects")]
    public ShakePack     PlayerShakes;
    public ParticleSystem SpeedParticles;
    public VignetteScreenEffect VignetteTimeWarp;
    public VignetteScreenEffect PropulsionZoneEffect;
    public StylizedMotionBlur MotionBlurEffect;
    public PostProcessLayer EnvPostProcessLayer;
    [SerializeField] 
    Image _dangerUIEffect;

    [HeaderAttribute("VR")] 
    public CH_VR_Inputs Inputs_VR;

    [SpaceAttribute]
    public StartingAbilities _startingAbilities;

    [NonSerialized]
    public AnimationToolkit _animToolKit;
    [NonSerialized]
    public float            CameraRotationValue;
    [NonSerialized]
    public Action           OnAirDash;
    [NonSerialized]
    public Action           OnWallRide;
    [SerializeField] 
    GhostHelperSpawner _ghostHelperSpawner;
    [SerializeField] 
    GhostHelperSpawner _bossHelperSpawner;
    
    private Coroutine _rotationCoroutine;
    private Coroutine _dangerCoroutine;

    [NonSerialized]
    private SoundList _playerSoundList = new SoundList();
    
    public int DeathsInARow => deathsInARow;
    int    deathsInARow;

    
    public SoundList GetSoundList => _playerSoundList;
    
    private float _allowMovement = -100f;
    public override bool AllowInput
    {
        get => base.AllowInput && !ConsoleV.Instance.IsOpen;
        set
        {
            base.AllowInput = value;
            ActivePlayerState?.OnAllowInputChanged(AllowInput);
        }
    }

    public bool AllowMovement
    {
        get => AllowInput && Time.unscaledTime - _allowMovement > 0; 
        set => _allowMovement = (value ? -1 : float.MaxValue);
    }
    public void LockMovement(float delay = -1)
    {
        _allowMovement = (delay == -1) ? float.MaxValue : Time.unscaledTime + delay;
    }    
    public void UnlockMovement()
    {
        _allowMovement = -100;
    }

    private bool _allowRestart = true;
    public bool AllowRestart
    {
        get => AllowInput && _allowRestart;
        set => _allowRestart = value;
    }
    public PlayerState ActivePlayerState => ActiveState as PlayerState;

    private bool _isInit;
    protected override void Awake()
    {
        EnvPostProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
        LevelManager.OnLevelEnd += OnLevelCleared;
        OnRespawn += OnRespawnCallBack;
        base.Awake();
    }

    float _invulEndTS;
    
    protected SO_PlayerData __castedPlayerData;

    [SpaceAttribute]
    public CurvySpline DEBUG_SPLINE;
    public CurvySpline[] DEBUG_SPLINES;

    public SO_PlayerData PlayerData
    {
        get
        {
            if (__castedPlayerData != null)
                return __castedPlayerData;

            return  __castedPlayerData = (SO_PlayerData)CharacterData;
        }
    }

    public Vector3 ActiveSpeed
    {
        get
        {
            if (ActiveState == null)
                return default(Vector3);

            return ActiveState.ActiveSpeed;
        }
        set
        {
            if (ActiveState == null)
                return;

            ActiveState.ActiveSpeed = value;
        }
    }
    
    protected override IEnumerator Init()
    {
        PlayerData._dangerColor = _dangerUIEffect.color;
        _startingAbilities.CaptureInitialState();
        RigidbodyRef = GetComponent<Rigidbody>();
        _animToolKit = GetComponent<AnimationToolkit>();
        _playerSoundList.Init(GetComponentsInChildren<StudioEventEmitter>(true));
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        PlayerCamShakerCustom.Shake(PlayerShakes.GetShakeData<BumpData>("BumpRotationCamera"), CameraRotationProcess, true);

        return WaitForRewiredInit();
    }

    protected void CameraRotationProcess(ShakeData newData)
    {
        newData.NormalizedTime = (CameraRotationValue + 1) * 0.5f;
    }
    
    IEnumerator WaitForRewiredInit()
    {
        if (!GameManager.IsInstantiated)
        {
            Debug.LogWarning("No RewiredInputManager found in scene, loading ManagerScene");
            yield return SceneManager.LoadSceneAsync("Managers Scene", LoadSceneMode.Additive);
            yield return SceneManager.LoadSceneAsync("Scene Root", LoadSceneMode.Additive);
            MainManager.Instance.AddSceneToActiveGroup(gameObject.scene);
            yield return SceneManager.LoadSceneAsync("Pause Scene", LoadSceneMode.Additive);
        }
        
        GameManager.Instance.SetCursorVisible(false);
        ReInput.players.GetPlayer("Player").controllers.maps.SwitchToRewiredMap("Default");
        yield return base.Init();
        _isInit = true;
    }
    
    protected override void LateUpdate()
    {
        if (!_isInit)
            return;
            
        ResetHandPosition();
        base.LateUpdate();

        if (GunAnimator.isActiveAndEnabled)
        {
            GunAnimator.SetFloat("TimeScale", Time.timeScale);
        }
        
        if (ConsoleV.ActiveCheats.ShowSpecialAnimations)
        {
            for (int i = 0; i < 10; i++)
                if (Input.GetKeyDown(i.ToString()))
                {
                    GunAnimator.SetTrigger("SpecialAnimationTrigger");
                    GunAnimator.SetInteger("SpecialAnimationIndex", i);
                }
        }

        if (FPSRenderers.Length != 0)
        {
            if (ConsoleV.ActiveCheats.HideHands)
            {
                if (ConsoleV.ActiveCheats.HideHands != !FPSRenderers[0].activeSelf)
                {
                    for (int i = 0; i < FPSRenderers.Length; i++)
                    {
                        FPSRenderers[i].SetActive(!ConsoleV.ActiveCheats.HideHands);
                    }
                }
            }
            else if(OptionManager.GameDataIsLoaded)
            {
                if (OptionManager.GameDataLoaded.HideHands != !FPSRenderers[0].activeSelf)
                {
                    for (int i = 0; i < FPSRenderers.Length; i++)
                    {
                        FPSRenderers[i].SetActive(!OptionManager.GameDataLoaded.HideHands);
                    }
                }
            }
        }

        if (PlayerData._rewiredPlayer.GetButtonDown("Quit"))
        {
            Debug.Log("Alt F4 Pressed, force quiting");
#if UNITY_EDITOR
            EditorApplication.isPlaying = false;
#endif
            Application.Quit();
        }
    }

    public void SendBossHelper(params CurvySpline[] targetSplines)
    {
        _bossHelperSpawner.FollowTargetSpline(targetSplines);
    }
    
    protected override void Update()
    {
        if (!_isInit)
            return;
            
        base.Update();

        if (OptionManager.GameDataIsLoaded)
        {
            PlayerCam.fieldOfView = OptionManager.GameDataLoaded.CameraFOV;
            FovBumpData.CameraBaseFovPairs[PlayerCam] = OptionManager.GameDataLoaded.CameraFOV;
        }
    }

    private void ResetHandPosition()
    {
    }

    #region Callbacks
    public void SetAllowTimeWarpAnim(int state)
    {
        SetAllowTimeWarp(state != 0);
    }

    public void SetAllowShootAnim(int state)
    {
        SetAllowShoot(state != 0);
    }
    
    public void SetAllowHookAnim(int state)
    {
        SetAllowHook(state != 0);
    }

    public void SetAllowTimeWarp(bool state)
    {
        PlayerData._allowTimeWarp       = state;
        _startingAbilities.PreventTimeWarp = !state;
    }

    public void SetAllowShoot(bool state)
    {
        PlayerData._allowShoot       = state;
        _startingAbilities.PreventShoot = !state;
    }

    public void SetAllowHook(bool state)
    {
        PlayerData._allowHook       = state;
        _startingAbilities.PreventHook = !state;
        Hook.enabled = !_startingAbilities.PreventHook;
        SetHookVisibility(state);
    }

    public void ApplyCameraRotation(Quaternion newRotation)
    {
        PlayerCamRotationY.localRotation = Quaternion.Euler(0, newRotation.eulerAngles.y, 0);
        PlayerCamRotationX.localRotation = Quaternion.Euler(newRotation.eulerAngles.x, 0, 0);
    }

    public void ForceHookRetractAnim()
    {
        if (ActiveState is PlayerState)
            ActivePlayerState.ActionRetract();
        else
        Hook.ForceRetract();
    }
    
    public void ForceTimeWarpStart(bool showLeftHand)
    {
        ActivePlayerState.ActionTimeWarpStart();
        HandRoot.gameObject.SetActive(showLeftHand);
    }
    
    public void ForceTimeWarpStop()
    {
        ActivePlayerState?.ActionTimeWarpStop();
        HandRoot.gameObject.SetActive(true);
    }

    public void AddDanger(bool danger)
    {
        if (danger)
        {
            if (PlayerData._dangerLevel++ > 0)
            {
                return;
            }
        }
        else if (!danger)
        {
            if (PlayerData._dangerLevel == 0)
            {
                return;
            }
            
            if (--PlayerData._dangerLevel > 0)
            {
                return;
            }
        }
        
        if (_dangerCoroutine != null)
        {
            StopCoroutine(_dangerCoroutine);
        }

        _dangerCoroutine = StartCoroutine(UpdateDangerCoroutine());
    }

    void ResetDanger()
    {
        if (_dangerCoroutine != null)
        {
            StopCoroutine(_dangerCoroutine);
        }

        PlayerData._dangerLevel = 0;
        
        Color newColor = _dangerUIEffect.color;
        newColor.a = 0;
        _dangerUIEffect.color = newColor;
    }
    
    IEnumerator UpdateDangerCoroutine()
    {
        var startColor = PlayerData._dangerColor;
        var endColor   = startColor;
        startColor.a = 0;
        endColor.a   = 1;

        float eT   = PlayerData._dangerColor.a;
        float sign = PlayerData._dangerLevel > 0 ? 1 : -1;
        
        while (true)
        {
            _dangerUIEffect.color = Color.Lerp(startColor, endColor, eT);

            if (eT < 0 && eT > 1)
                break;

            eT += Time.deltaTime * sign;
            eT = Mathf.Max(Mathf.Min(eT, 1), 0);
            
            yield return null;
        }
    }

    #endregion
    
    #region Gravity
    public void OnEnterGravityZone(GravityZone gravityZone)
    {
        if (PlayerData._currentGravZones.Count > 0) 
            PlayerData._currentGravZones[0].Active = false;
        else
            GetSoundList["character_gravityzone_in"].Play();
        
        gravityZone.Active = true;
        PlayerData._currentGravZones.Insert(0, gravityZone);
        ChangeGravity(gravityZone.GravityModifier, gravityZone.transform.up);
    }

    public void OnExitGravityZone(GravityZone gravityZone)
    {
        gravityZone.Active = false;
        PlayerData._currentGravZones.Remove(gravityZone);

        if (PlayerData._currentGravZones.Count != 0)
        {
            PlayerData._currentGravZones[0].Active = true;
            ChangeGravity(PlayerData._currentGravZones[0].GravityModifier, PlayerData._currentGravZones[0].transform.up);
        }
        else
        {
            ChangeGravity(PlayerData._baseGravityModifier, Vector3.up);
            GetSoundList["character_gravityzone_out"].Play();
        }
    }
    
    private void ChangeGravity(Vector3 newGrav, Vector3 newUp)
    {
        PlayerData._gravityModifier = newGrav;
        UpdateRotation(newUp);
    }
    
    private void UpdateRotation(Vector3 newUp)
    {
        if (_rotationCoroutine != null)
        {
            StopCoroutine(_rotationCoroutine);
        }

        Quaternion rotModif;
        if (Vector3.Dot(transform.up, newUp) < -0.1f)
        {
            rotModif = Quaternion.AngleAxis(180, PlayerCamRotationY.forward);
            newUp *= -1;
        }
        else
        {
            rotModif = Quaternion.identity;
        }

        var axis = Vector3.Cross(transform.up, newUp);
        rotModif = Quaternion.AngleAxis(Vector3.Angle(transform.up, newUp), axis) * rotModif;
        _rotationCoroutine = StartCoroutine(UpdateRotationCoroutine(rotModif));
    }

    private IEnumerator UpdateRotationCoroutine(Quaternion rot)
    {
        var rotationCurve = PlayerData.GravityRotationCurve;

        Quaternion playerStartRot = transform.rotation;
        Quaternion playerEndRot   = rot * transform.rotation;
        
        Quaternion camStartRot = PlayerCamRotationGravity.rotation;
        GunAnimator.transform.rotation = PlayerCamRotationGravity.rotation;

        var duration = rotationCurve.keys[rotationCurve.keys.Length - 1].time;
        
        float playerRotDuration = PlayerData.PlayerGravityRotationDuration;
        
        float eT = 0;
        while (true)
        {
            if (transform.rotation != playerEndRot)
            {
                transform.rotation = Quaternion.Lerp(playerStartRot, playerEndRot, eT / playerRotDuration);
            }

            PlayerCamRotationGravity.rotation = Quaternion.Lerp(
                camStartRot, PlayerCamRotationGravity.parent.rotation, rotationCurve.Evaluate(eT));

            if (eT >= duration)
            {
                break;
            }

            eT += Time.deltaTime;
            yield return null;
        }

        PlayerCamRotationGravity.localRotation = Quaternion.identity;
    }
    
    void RemoveGravityModifiers()
    {
        var oldRot = PlayerCam.transform.rotation;
        
        if (_rotationCoroutine != null)
        {
            StopCoroutine(_rotationCoroutine);
            PlayerCamRotationGravity.localRotation = Quaternion.identity;
        }

        PlayerData._currentGravZones.Clear();
        PlayerData._gravityModifier = PlayerData._baseGravityModifier;
        
        transform.rotation = Quaternion.identity;
        ApplyCameraRotation(oldRot);
    }
    
    #endregion

    public override void Restart(bool isHardReset, bool isSilentRespawn = false)
    {
        base.Restart(isHardReset, isSilentRespawn);
        
        if(isHardReset)
            _startingAbilities.ResetToInitialState();

        ResetDanger();
        RemoveGravityModifiers();

        SetHookVisibility(!_startingAbilities.PreventHook);
        Hook.enabled = !_startingAbilities.PreventHook;

        SetAllowHook(!_startingAbilities.PreventHook);
        SetAllowShoot(!_startingAbilities.PreventShoot);
        SetAllowTimeWarp(!_startingAbilities.PreventTimeWarp);
    }

    public void SetHookVisibility(bool state)
    {
        HookMesh.SetActive(state);
        GunAnimator.SetFloat("IsOut", state ? 0 : 1);
    }

    public void OnLevelComplete()
    {
        deathsInARow = 0;
        
        if (GetSoundList["hook_pull"].IsPlaying())
            GetSoundList["hook_pull"].Stop();
    }
    
    public void TriggerRandomWinAnim()
    {
        Debug.Log("Deactivated random win animation for now");
    }
    
    protected override void OnKillCallBack(GameObject killer)
    {
        if (_isDying || ConsoleV.ActiveCheats.God || Time.unscaledTime - _invulEndTS < 0)
        {
            return;
        }
        
        _isDying = true;
        UnlockMovement();
        UnlockStateChange();
        
        if (!_isFirstRespawn)
        {
            AchievementData.Instance._temp_retriesSameLevel++;
        }

        AchievementData.Instance.AddValue("deaths", 1);
        ++deathsInARow;
        if (killer == gameObject)
            deathsInARow = 0;

        CameraRotationValue = 0;

        int val = 1;
        
        GunAnimator.SetFloat("Death_Random", UnityEngine.Random.Range(0, val));
        GunAnimator.SetTrigger("Death");
        
        GoOutAnimation();
        TimeStampLevelData.SetIsDead();
        base.OnKillCallBack(killer);
    }

    protected void OnRespawnCallBack()
    {
        _isDying = false;
    }

    public void SetInvulTime(float time)
    {
        _invulEndTS = Time.unscaledTime + time;
    }

    protected bool CheckNeedToDisplayGhostHelper()
    {
        if(SaveLoadManager.IsInstantiated && OptionManager.GameDataIsLoaded && deathsInARow >= OptionManager.GameDataLoaded.DeathsBeforeHelp)
            return true;

        return false;
    }

    public void EnterAnimation()
    {
        if (_startingAbilities.PreventHook)
        {
            Debug.Log("Enter prevented by StartingAbilites.preventHook == true", gameObject);
            return;
        }
        
        int val                = 1;
        GunAnimator.SetFloat("IsOut",        0);
        GunAnimator.SetTrigger("Enter");
        int spawnRandomAnimIndex = UnityEngine.Random.Range(0, val);
        GunAnimator.SetFloat("Enter_Random", spawnRandomAnimIndex);
            
        GetSoundList["character_enter_" + spawnRandomAnimIndex].Play();

    }
    
    public void GoOutAnimation()
    {
        GunAnimator.SetFloat("IsOut", 1);
    }
    
    public void TryToDeActivateGhost()
    {
        deathsInARow = 0;
        _ghostHelperSpawner.SetActiveState(false);
    }

    public void SetAllCameraEnabled(bool state)
    {
        PlayerCam.enabled = state;
        HudCam.enabled = state;
    }

    public void SetAllowPause(bool state)
    {
        PauseManager.CanPause = state;
    }

    #region SoundCallBack

    /// <summary>
    /// Play left footstep sound
    /// Callback from animation
    /// </summary>
    public void OnFootStepLeft()
    {
        OnFootStep(-1);
    }

    /// <summary>
    /// Play right footstep sound
    /// Callback from animation
    /// </summary>
    public void OnFootStepRight()
    {
        OnFootStep(1);
    }

    public void OnFootStep(int direction)
    {
        if (ActiveState is PlayerGroundedState)
        {
            this.GetState<PlayerGroundedState>().OnFootStep(direction);
        }
    }

    #endregion
    
    #region Levels
    public void OnLevelCleared()
    {
        PlayerData.GS_Win_event?.PlayEvent();
    }
    
    public void PlayDefaultGSEvents()
    {
        PlayerData.GS_Controls_event?.SendEvent(1);
        PlayerData.GS_Airdash_event?.SendEvent(1);
        PlayerData.GS_Energy_event?.SendEvent(100);
    }
    
    #endregion

    protected override void OnDestroy()
    {
        LevelManager.OnLevelEnd -= OnLevelCleared;
        GetSoundList["character_timewarp"].SetParameter("player_energy", 0);
    }
}

[Serializable]
public struct StartingAbilities
{
    public bool PreventHook;
    public bool PreventTimeWarp;
    public bool PreventShoot;

    private bool _initialState_PreventHook;
    private bool _initialState_PreventTimeWarp;
    private bool _initialState_PreventShoot;

    private bool _isCaptured;
    
    public void ResetToInitialState()
    {
        if (!_isCaptured)
        {
            Debug.Log("StartingAbilities were not captured first!\nPlease call CaptureInitialState(); before calling ResetToInitialState();");
            return;
        }
        
        PreventHook = _initialState_PreventHook;
        PreventTimeWarp = _initialState_PreventTimeWarp;
        PreventShoot = _initialState_PreventShoot;

    }
    
    public void CaptureInitialState()
    {
        _isCaptured = true;
        _initialState_PreventHook = PreventHook;
        _initialState_PreventTimeWarp = PreventTimeWarp;
        _initialState_PreventShoot = PreventShoot;
    }
}

[Serializable]
public class CH_VR_Inputs
{ }
