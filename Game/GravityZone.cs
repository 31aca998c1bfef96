/*
 * Defines a volume whose gravity vector points along its local down, scaled by a multiplier, and
 * sizes its rain effect to its scale. When a collider tagged GravityHitbox enters, the zone hands
 * itself to the parent PlayerController and drives that player's vignette while Active; leaving
 * unregisters it. It runs in edit mode, so scaling the zone in the editor refreshes the rain.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GravityZone : MonoBehaviour
{
    [Min(0f)]
    [SerializeField]
    private float _gravityMultiplier = 1;
    [Space]
    [SerializeField]
    private ParticleSystem _rainParticles;
    [SerializeField]
    private float _baseEmissionRate = 10f;
    [SerializeField]
    private float _dropletTilingRatio = 0.01f;

    private PlayerController _playerRef;
    private VignetteScreenEffect _vignetteEffectRef;
    private MaterialPropertyBlock _matProperty;
    private bool _active;

    private MaterialPropertyBlock _MatProperty
    {
        get
        {
            if (_matProperty == null)
            {
                _matProperty = new MaterialPropertyBlock();
            }
            return _matProperty;
        }
    }

    public Vector3 GravityModifier
    {
        get { return -transform.up * _gravityMultiplier; }
    }

    public bool Active
    {
        get 
        {
            return _active;
        }
        set 
        {
            // Switching the zone off clears the vignette strength of the player that entered.
            if (!value && _vignetteEffectRef)
            {
                _vignetteEffectRef.DistanceMultiplier = 0;
            }
            _active = value;
        }
    }

    private void Awake()
    {
        UpdateEmissionRate();
    }

    private void Update()
    {
        if (transform.hasChanged)
        {
            UpdateEmissionRate();
            // Cleared here so the recalculation runs again only after the next transform change.
            transform.hasChanged = false;
        }
    }

    private void UpdateEmissionRate()
    {
        ParticleSystem.EmissionModule emission = _rainParticles.emission;

        if (TryGetComponent(out Renderer rend))
        {
            // Reading the block first keeps any other overrides on the renderer. Tiling grows with
            // depth: a z scale of 100 at ratio 0.01 gives 2 by 1.
            rend.GetPropertyBlock(_MatProperty);
            _MatProperty.SetVector("_DropletTiling", new Vector4(1 + transform.lossyScale.z * _dropletTilingRatio, 1));
            rend.SetPropertyBlock(_MatProperty);
        }

        // Emission scales with the zone's horizontal diagonal: x scale 3 and z scale 4 give 5, and
        // times base 10 that is 50 particles per second.
        emission.rateOverTime = _baseEmissionRate * (new Vector2(transform.lossyScale.x, transform.lossyScale.z)).magnitude;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "GravityHitbox")
        {
            _playerRef = collider.GetComponentInParent<PlayerController>();
            _vignetteEffectRef = _playerRef.PropulsionZoneEffect;
            _playerRef.OnEnterGravityZone(this);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (Active && _playerRef && other.tag == "GravityHitbox" && _vignetteEffectRef)
        {
            // For an upright zone, down has negative y, so the strength is the multiplier minus 1:
            // 2 gives 1 and 1 gives 0. An inverted zone gives the negated value.
            _vignetteEffectRef.DistanceMultiplier = -Mathf.Sign(GravityModifier.y) * (_gravityMultiplier - 1);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (_playerRef && collider.tag == "GravityHitbox")
        {
            _playerRef.OnExitGravityZone(this);
            _vignetteEffectRef = null;
            _playerRef = null;
        }
    }

    #region Editor Parameters
    private void OnValidate()
    {
        UpdateEmissionRate();
    }

    #endregion
}
