/*
 * Drives the speed feedback from a tracked rigidbody: the HUD fill bar, speed particles, three
 * looping camera shakes and motion blur. It also drives the time-warp vignette and black bars.
 * Awake starts the shakes, and all of them share ShakesCustomUpdate. Update does nothing until
 * Init supplies the rigidbody and caches the particle modules. The shakes follow _shakePercent,
 * which Update recomputes each frame from speed. SetTimeWarpBars is called from outside with a
 * strength value, and OnDestroy destroys the shake data instances that Awake obtained.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SpeedCounter : MonoBehaviour
{
    [SerializeField]
    private CustomShaker EnvCameraCustom;
    [SerializeField]
    private RandomShakeData EnvShakeData;
    private RandomShakeData _envShakeData;

    [Space]
    [SerializeField]
    private CustomShaker HudCameraCustom;
    [SerializeField]
    private RandomShakeData HudShakeData;
    private RandomShakeData _hudShakeData;

    [Space]
    [SerializeField]
    private CustomShaker GunShakerCustom;
    [SerializeField]
    private RandomShakeData GunShakeData;
    private RandomShakeData _gunShakeData;

    [Space]
    [SerializeField]
    private Image TargetFillImage;
    [SerializeField]
    private ParticleSystem[] TargetSpeedParticles;
    /// <summary>
    /// The emission and shape modules are cached once in Init. Setting properties on these module
    /// structs changes the particle systems they came from.
    /// </summary>
    private ParticleSystem.EmissionModule[] _emissionModule;
    private ParticleSystem.ShapeModule[] _shapeModule;
    [SerializeField]
    private AnimationCurve SpeedParticleCurve;
    [SerializeField]
    private AnimationCurve ShakeCurve;
    [SerializeField]
    private AnimationCurve MotionBlurCurve;
    [Space]
    [SerializeField]
    private float MaxSpeed = 30;
    [SerializeField]
    private float MotionBlurLerpForce = 3;

    /// <summary>
    /// Indexed in parallel with TargetSpeedParticles, so it needs at least as many entries.
    /// </summary>
    [SerializeField]
    private float[] MaxParticles = new[] { 150f, 50f };
    private Vector3 _minShapeModulePosition = new Vector3(0, 0, -.7f);
    private Vector3 _maxShapeModulePosition = new Vector3(0, 0, -2);

    [Space]
    [SerializeField]
    private float MinFill = .1f;
    [SerializeField]
    private float MaxFill = .9f;

    [Header("BlackBars")]
    public RectTransform TopBar;
    public RectTransform BottomBar;
    public float TimeWarpAnchorValue = .15f;
    public CanvasGroup TimeWarpVignette;
    private RectTransform TimeWarpVignetteTransf;

    private PlayerController PlayerRef;
    Rigidbody _rigidBTracked;
    bool Initiated;

    float _shakePercent = 0;

    void Awake()
    {
        TimeWarpVignetteTransf = TimeWarpVignette.GetComponent<RectTransform>();
        TimeWarpVignette.alpha = 0;

        _hudShakeData = HudCameraCustom.Shake<RandomShakeData>(HudShakeData, ShakesCustomUpdate, true);
        _envShakeData = EnvCameraCustom.Shake<RandomShakeData>(EnvShakeData,  ShakesCustomUpdate, true);
        // The shakes keep running for this object's lifetime. Their intensity is steered through
        // ShakesCustomUpdate rather than restarted.
        _gunShakeData = GunShakerCustom.Shake<RandomShakeData>(GunShakeData, ShakesCustomUpdate, true);
    }
    
    void ShakesCustomUpdate(ShakeData targetData )
    {
        // Moves each shake 20% of the way toward _shakePercent per call, smoothing sudden speed
        // changes.
        targetData.NormalizedTime = Mathf.Lerp(targetData.NormalizedTime, _shakePercent, .2f);
    }

    public void Init(Rigidbody targetRigidB)
    {
        _rigidBTracked = targetRigidB;
        _emissionModule = new ParticleSystem.EmissionModule[TargetSpeedParticles.Length];
        _shapeModule = new ParticleSystem.ShapeModule[TargetSpeedParticles.Length];
        PlayerRef = GetComponentInParent<PlayerController>();
        for (int i = 0; i < TargetSpeedParticles.Length; i++)
        {
            _emissionModule[i] = TargetSpeedParticles[i].emission;
            _shapeModule[i] = TargetSpeedParticles[i].shape;
        }

        // Update stays idle until this flag is set, so Init must run before any feedback appears.
        Initiated = true;
    }

    void Update()
    {
        if (!Initiated) return;

        var velocity = _rigidBTracked.velocity.magnitude;
        // Fraction of MaxSpeed. For example, 24 against the default 30 gives 0.8.
        var velocityPercent = velocity / MaxSpeed;
        var particleSpeedPercent = SpeedParticleCurve.Evaluate(velocity);

        // camera shake
        _shakePercent = ShakeCurve.Evaluate(velocity) *Time.timeScale;

        // JITTER
        // jitter frm 80% till 100%
        float jitter = velocityPercent > .8f ? UnityEngine.Random.Range(-.05f * velocityPercent, .05f * velocityPercent) : 0;
        // Jitter applies only above 80% of MaxSpeed and grows with speed. At 100% it is up to
        // ±0.05. The fill eases toward MinFill..MaxFill at a rate of ten times the frame time.
        if (TargetFillImage != null) TargetFillImage.fillAmount = Mathf.Lerp(TargetFillImage.fillAmount,Mathf.Lerp(MinFill, MaxFill, velocityPercent) + jitter, Time.deltaTime *  (1f / .1f));

        // enable speed particles
        if (TargetSpeedParticles != null)
        {
            for (int i = 0; i < TargetSpeedParticles.Length; i++)
            {
                _emissionModule[i].rateOverTimeMultiplier = MaxParticles[i] * particleSpeedPercent;
                // Higher speed moves the emitter shape back from z -0.7 toward -2.
                _shapeModule[i].position = Vector3.Lerp(_minShapeModulePosition, _maxShapeModulePosition, particleSpeedPercent);
            }
            //  orient particle against the movement direction

            if (velocityPercent > .05f)
                TargetSpeedParticles[0].transform.rotation = Quaternion.LookRotation(-_rigidBTracked.velocity, Vector3.up);

            // motion blur
            var motionBlurAmount = MotionBlurCurve.Evaluate(velocity) * Time.timeScale * EnvCameraCustom.transform.forward.AnglePercent(_rigidBTracked.velocity.normalized);
            // Multiplying by timeScale weakens the blur during time warp, and blending in unscaled
            // time keeps it moving even then. Mathf.Lerp clamps, so the target never exceeds 1.5.
            // This block sits inside the particle null check, so the blur is skipped without
            // particles.
            PlayerRef.MotionBlurEffect.Intensity = Mathf.Lerp(PlayerRef.MotionBlurEffect.Intensity, Mathf.Lerp(0, 1.5f,motionBlurAmount ), MotionBlurLerpForce * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// show black bars
    /// </summary>
    public void SetTimeWarpBars(float timeWarpStrengh)
    {
        // set black bars
        TimeWarpVignette.alpha = Mathf.Lerp(TimeWarpVignette.alpha, timeWarpStrengh, (1f / .1f) * Time.deltaTime);

        // The bars slide in as strength goes from 0.4 to 0.8. For example, 0.6 gives half width.
        // The top bar grows leftward from the right edge, the bottom bar grows rightward from the
        // left, and each is TimeWarpAnchorValue tall.
        timeWarpStrengh = Mathf.InverseLerp(.4f, .8f, timeWarpStrengh);
        TopBar.anchorMin = new Vector2(1f - timeWarpStrengh, 1f - TimeWarpAnchorValue);
        BottomBar.anchorMax = new Vector2(timeWarpStrengh, TimeWarpAnchorValue);
    }

    private void OnDestroy()
    {
        Destroy(_envShakeData);
        Destroy(_gunShakeData);
        Destroy(_hudShakeData);   
    }
}
