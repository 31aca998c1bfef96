/*
 * Glitch eye that builds an animation time while the player looks at it or something stays in its
 * trigger. That time drives a screen glitch, audio, player slowdown and a camera pull toward the
 * eye. Update decides each frame whether the gaze hits the sight collider. LateUpdate advances or
 * decays the time and intensity, then ProcessAnimationEffects applies them. From 0.5 seconds on
 * the player loses input and pause, and once the time passes the intensity curve's last key the
 * level restarts.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class EyeGlitchAnimation : MonoBehaviour, ILevelDynamic
{
    [SerializeField] private float _detectionRange = 7.0f;
    [SerializeField] private bool _startsOpen = true;
    /// <summary>
    /// Decay factor handed to Reduce in LateUpdate, scaled there by the frame's delta time.
    /// </summary>
    private float _timeToReset = 1f;
    [HideInInspector]
    public bool _destroyOnGet = true;
    
    public GameData.GlitchList TargetGlitch;
    public LayerMask RaycastMask;

    [Space]
    public AnimationCurve IntensityOverTime;
    public AnimationCurve HudAlphaOverTime;
    public AnimationCurve TwitchAmountOverTime;
    
    //Mute event instance (audio glitch)
    [SerializeField] private StudioEventEmitter _muteSnapshotEvent;

    //Audio glitch
    public SoundList SoundListGlitch;
    
    private MaterialPropertyBlock _eyeMatBlock;

    private PlayerController _playerRef;
    private GlitchScreenEffect _glitchScreenEffect;

    private Animator _animator;
    private Vector3 _eyeStartPosition;
    private Quaternion _eyeStartRotation;

    //Current animation time
    private float _animationTime;
    
    //Animation duration
    private float _completeAnimTime;

    private float _intensity;
    private bool _canIncreaseIntensity;
    private bool _hasHitCollider;
    private float _twitchTime;

    private RaycastHit _hitRef;
    private Collider _sightCollider;

    private bool _needToPlayFullEyeActivateSound;

    private bool _idleHasCallback;
    
    //State of the sound to check if the sound has been loaded 
    private FMOD.Studio.LOADING_STATE _idleLoadingState;

    /// <summary>
    /// Kept in a field so the delegate handed to FMOD stays referenced as long as this component
    /// lives.
    /// </summary>
    private FMOD.Studio.EVENT_CALLBACK _onRestartEventCallback;
    
    private void OnEnable()
    {
        if (TargetGlitch == GameData.GlitchList.None)
        {
            Debug.LogWarning("Level Glitch doesn't have a target glitch enum !");
        }

        _destroyOnGet = true;

        _animator = GetComponent<Animator>();
        _animator.SetBool("Open", _startsOpen);
        _playerRef = FindObjectOfType<PlayerController>();

        // A PlayerController must exist in the scene, with a GlitchScreenEffect on its camera.
        _glitchScreenEffect = _playerRef.PlayerCam.GetComponent<GlitchScreenEffect>();
        _eyeMatBlock = new MaterialPropertyBlock();
        
        // Forced to trigger so OnTriggerStay fires and the Collide raycast below can hit it.
        _sightCollider = GetComponentInChildren<Collider>();
        if (!_sightCollider.isTrigger)
        {
            Debug.LogWarning("Forcing eye sight collider to trigger");
            _sightCollider.isTrigger = true;
        }

        _completeAnimTime = IntensityOverTime.keys.Last().time;

        _eyeStartRotation = transform.rotation;
        _eyeStartPosition = transform.position;
        
        //Looping sound definition
        _onRestartEventCallback += FMODCallbackRestartSound;

    }

    private void Update()
    {
        // Polls each frame until the idle event's samples are loaded and its instance is valid,
        // then registers the marker callback once.
        if (!_idleHasCallback)
        {
            //Check the sound status
            SoundListGlitch["Sound Glitch Idle"].EventDescription.getSampleLoadingState(out _idleLoadingState);
            if (_idleLoadingState == LOADING_STATE.LOADED)
            {
                //Able the callback
                if (SoundListGlitch["Sound Glitch Idle"].EventInstance.isValid())
                {
                    SoundListGlitch["Sound Glitch Idle"].EventInstance.setCallback(_onRestartEventCallback, EVENT_CALLBACK_TYPE.TIMELINE_MARKER);
                    _idleHasCallback = true;
                }
            }
        }
        
        // Cleared every frame; only a gaze hit in this frame sets it again.
        _canIncreaseIntensity = false;
        
        // The ray starts at the player's position, not the camera's, and points along the camera's
        // facing; it also hits triggers.
        if (Physics.Raycast(_playerRef.transform.position, _playerRef.PlayerCam.transform.forward, out _hitRef, _detectionRange, RaycastMask, QueryTriggerInteraction.Collide))
        {
            if (_hitRef.collider == _sightCollider)
            {
                // The player must also lie within 70 degrees of the eye's backward axis, measured
                // from the eye.
                if (Vector3.Angle(-transform.forward, (_playerRef.transform.position - transform.position).normalized) < 70f)
                {
                    _canIncreaseIntensity = true;
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (_animator.GetBool("Open") == false)
        {
            return;
        }

        // _hasHitCollider comes from OnTriggerStay in the physics step before this and is cleared
        // at the end of this method.
        if (_canIncreaseIntensity || _hasHitCollider)
        {
            // Intensity is sampled before time advances, so it trails by one frame. Unscaled time
            // keeps the build-up going during slow motion.
            _intensity = IntensityOverTime.Evaluate(_animationTime);
            _animationTime += Time.unscaledDeltaTime;
        }
        else
        {
            // Decay uses scaled Time.deltaTime, unlike the unscaled build-up.
            _animationTime = _animationTime.Reduce(_completeAnimTime * _timeToReset * Time.deltaTime);
            _intensity = _intensity.Reduce(_timeToReset * Time.deltaTime);
        }
        
        ProcessAnimationEffects();

        // The clamp runs after ProcessAnimationEffects, which therefore sees this frame's
        // unclamped value.
        _intensity = Mathf.Clamp01(_intensity);

        _twitchTime += Time.unscaledDeltaTime;
        
        if (SoundListGlitch["Sound Glitch Idle"].IsPlaying())
        {
            var twitchAmount = TwitchAmountOverTime.Evaluate(_twitchTime);
            
        }

        _glitchScreenEffect.Intensity = _intensity;

        _hasHitCollider = false;
    }

    private FMOD.RESULT FMODCallbackRestartSound(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters)
    {
        // Each idle timeline marker restarts the twitch curve from its start.
        _twitchTime = 0f;
        return FMOD.RESULT.OK;
    }
    
    private void ProcessAnimationEffects()
    {
        // The idle sound starts only when the animation time is exactly 0, which happens at rest
        // or after a reset.
        if (!SoundListGlitch["Sound Glitch Idle"].IsPlaying() && _animationTime == 0)
            SoundListGlitch["Sound Glitch Idle"].Play();

        // Progress from 0 to 1, e.g. 1.5 s into a 3 s curve gives 0.5; it can exceed 1 on the
        // frame before the restart.
        _animator.SetFloat("animation_progress", _animationTime / _completeAnimTime);
        _muteSnapshotEvent.SetParameter("animation_progress", _animationTime / _completeAnimTime);

        var lookAtQuat = Quaternion.LookRotation((transform.position - _playerRef.transform.position).normalized, Vector3.up);

        // Speed falls linearly from 1 at 0.5 s to 0 at 2 s; InverseLerp clamps, so 1.25 s gives
        // 0.5.
        _playerRef.PlayerData._speedMultiplier = 1f - Mathf.InverseLerp(0.5f, 2f, _animationTime);
        if (_animationTime > 0f)
        {
            // An alpha already at 0 stays at 0; any other alpha follows the HUD curve.
            _playerRef.HudGlitchCanvasGroup.alpha = _playerRef.HudGlitchCanvasGroup.alpha == 0 ? 0 : HudAlphaOverTime.Evaluate(_animationTime);

            if (!SoundListGlitch["Sound Glitch Activate"].IsPlaying())
                SoundListGlitch["Sound Glitch Activate"].Play();
            
            // Input and pause are granted every frame below 0.5 s and taken back every frame from
            // 0.5 s on.
            _playerRef.AllowInput = true;
            PauseManager.CanPause = true;
            
            if (_animationTime >= 0.5f)
            {   
                // This latch stops the activate sound from being cut when the gaze leaves.
                _needToPlayFullEyeActivateSound = true;

                // The mute snapshot plays, and the idle sound stops, only once the activate sound
                // has finished.
                if (!SoundListGlitch["Sound Glitch Activate"].IsPlaying())
                {
                    SoundListGlitch["Sound Glitch Idle"].Stop();
                    SoundListGlitch["Mute Snapshot"].Play();
                }    
                
                _playerRef.AllowInput = false;
                PauseManager.CanPause = false;
            }

            // The blend factor is 30 × intensity × frame time, e.g. intensity 0.5 at 60 fps moves
            // the camera 0.25 of the way each frame.
            _playerRef.ApplyCameraRotation(Quaternion.Lerp(_playerRef.PlayerCam.transform.rotation, lookAtQuat, 30 * _intensity * Time.unscaledDeltaTime));
        }

        if (!_canIncreaseIntensity && !_hasHitCollider && SoundListGlitch["Sound Glitch Activate"].IsPlaying() && !_needToPlayFullEyeActivateSound)
        {
            SoundListGlitch["Sound Glitch Activate"].Stop();
        }

        // Rotation blends from the start pose to lookAtQuat between 0.5 s and 1 s.
        transform.rotation = Quaternion.Lerp(_eyeStartRotation, lookAtQuat, Mathf.InverseLerp(0.5f, 1f, _animationTime));
        // Between 0.5 s and 3 s the eye slides toward the camera and stops three quarters of the
        // way there.
        transform.position = _eyeStartPosition + Vector3.Lerp(Vector3.zero, (_playerRef.PlayerCam.transform.position - _eyeStartPosition) * 0.75f, Mathf.InverseLerp(0.5f, 3f, _animationTime));
        
        // On completion the shared player state is reset, the screen fades to black and the level
        // restarts.
        if (_animationTime > _completeAnimTime)
        {
            if (TargetGlitch != GameData.GlitchList.None)
            {
                Debug.Log("Unlocked glitch level => " + TargetGlitch.ToString());
                BrainCloudManager.SendAnalyticsEvent("secret_key_found");
                OptionManager.SaveGameData();
            }
            
            PauseManager.CanPause = true;
            _intensity = 0f;
            _animationTime = 0f;
            _playerRef.PlayerData._speedMultiplier = 1f;
            AutoFade.StartFade(0.0f, 0.1f, 0.5f, Color.black);
            LevelManager.Instance.RestartLevel(true, false);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Any collider staying in this trigger counts; nothing checks what it is.
        _hasHitCollider = true;
    }

    public void Restart(bool isHardReset)
    {
        //I know this looks pretty dumb, but this prevents a weird error from happening
        if (this == null)
        {
            return;
        }
        
        if (_playerRef != null)
        {
            _playerRef.PlayerData._speedMultiplier = 1f;
        }

        _intensity = 0f;
        _animationTime = 0f;
        if (_playerRef != null) _playerRef.HudGlitchCanvasGroup.alpha = 1f;

        _animator?.SetBool("Open", _startsOpen);
        _animator?.SetFloat("animation_progress", 0f);
        
        _muteSnapshotEvent.SetParameter("animation_progress", 0f);
        if (_muteSnapshotEvent.IsPlaying()) _muteSnapshotEvent.Stop();
    }

    public void OpenEye()
    {
        _animator.SetBool("Open", true);
    }

    public void CloseEye()
    {
        _animator.SetBool("Open", false);
    }

    private void OnDrawGizmosSelected()
    {
        if(_sightCollider == null) _sightCollider = GetComponent<Collider>();
        if (_sightCollider == null)
            return;
        // The gizmo radius is the detection range widened by the sight collider's extents.
        Utils.DrawSphere(transform.position, _detectionRange + _sightCollider.bounds.extents.HighestAxis(), Color.white);
    }
}
