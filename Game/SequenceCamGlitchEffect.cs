/*
 * Holds animatable values that each LateUpdate copies to the player camera's glitch screen effect,
 * the mute snapshot parameter and the HUD glitch alpha. An animation clip on the required Animator
 * can therefore drive a glitch sequence. WhiteFlash and GreenFlash start short colored fades.
 */
using FMOD;
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SequenceCamGlitchEffect : MonoBehaviour
{
    public float Intensity;
    public float MuteSnapshotIntensity;
    
    [SerializeField] private StudioEventEmitter _muteSnapshotEvent;
    
    public float HudCanvasValue = 1;

    private Animator _animator;
    
    private GlitchScreenEffect _glitchScreenEffect;

    /// <summary>
    /// Resolved through LevelManager on every access rather than cached.
    /// </summary>
    private PlayerController _playerTarget => LevelManager.Instance.Player;

    // Start is called before the first frame update
    private void Start()
    {
        _animator = GetComponent<Animator>();

        _glitchScreenEffect = _playerTarget.PlayerCam.GetComponent<GlitchScreenEffect>();
    }

    public void StartEffect()
    {
    }

    public void StopEffect()
    {
    }

    public void LateUpdate()
    {
        _glitchScreenEffect.Intensity = Intensity;
        _muteSnapshotEvent.SetParameter("animation_progress", MuteSnapshotIntensity);
        _playerTarget.HudGlitchCanvasGroup.alpha = _playerTarget.HudGlitchCanvasGroup.alpha = HudCanvasValue;
    }

    public void AnimationDone()
    {
    }

    public void WhiteFlash()
    {
        AutoFade.StartFade(0.075f, 0.03f, 0.5f, Color.white);
    }

    public void GreenFlash()
    {
        AutoFade.StartFade(0.075f, 0.03f, 0.5f, new Color(0f, 150f / 255f, 0f, 1f));
    }
}
