/*
 * Drives a TV prop whose hologram either stands in the world, turned toward the player, or moves
 * onto the player's HUD anchor. Open and Close toggle the active state and both animators. While
 * the prop is active, Update checks where the hologram's world start position falls in the player
 * camera to choose a mode. _isWorldSpace is the shared flag that the HUD and warp coroutines poll,
 * so each one aborts when the other mode takes over.
 */
using UnityEngine;

public class Teloche : MonoBehaviour
{
    [Space]
    public ColorMatBlock ScreenMatBlock = null;
    [ColorUsage(false, true)] public Color ScreenColor = new Color(61f / 255f, 140f / 255f, 191f / 255f);

    [Space] public ParticleSystem TVShineParticles = null;
    public RectTransform HologramTransform = null;
    public Hologram HologramRef = null;
    public Animator AnimatorHolo = null;
    public LayerMask LOSMask = default;


    private bool _isActive = false;
    public bool IsActive { get { return _isActive; } }


    // private
    private Animator _animator = null;

    // Processing
    MaterialPropertyBlock _matPropertyBlock = default;
    private RectTransform _hologramTarget = null;
    private Quaternion _hologramTargetRotation = default;
    private Transform _hologrameOriginalParent = null;
    private PlayerController _targetPlayer = default;

    ParticleSystem.EmissionModule _shineEmission = default;

    public bool CanWarpToHud = true;
    private bool _isWorldSpace = true;

    void Start()
    {
        // catch
        _animator = GetComponent<Animator>();

        // Get shine
        _shineEmission = TVShineParticles.emission;

        // Get player ref
        _targetPlayer = FindObjectOfType<PlayerController>();

        // Update reads _targetPlayer every frame, so without a player the component disables
        // itself and skips the rest of setup.
        if (_targetPlayer == null)
        {
            Debug.LogWarning("No player found for hologram targeting, deactivating script.", gameObject);
            enabled = false;
            return;
        }

        // Init
        _hologramTarget = _targetPlayer.HologramTarget;
        _hologrameOriginalParent = HologramTransform.parent;

    }

    void Update()
    {
        if (ScreenMatBlock != null)
        {
            ScreenMatBlock.TargetColor = ScreenColor;
        }

        // Set player position
        _hologramTargetRotation = Quaternion.FromToRotation(Vector3.forward, 
            (_targetPlayer.transform.position.ZeroY() - HologramTransform.position.ZeroY()).normalized);

        // The target rotation is computed every frame, even in HUD mode, so a warp back blends
        // toward a current heading. The shine emits only while the hologram is active and standing
        // in the world.
        _shineEmission.enabled = _isActive && _isWorldSpace;

        if (_isWorldSpace) // world space
        {
            HologramTransform.rotation = _hologramTargetRotation;
        }

        if (_isActive)
        {
            if (CanWarpToHud)
                ProcessHologramViewPort();
        }
    }

    private void ProcessHologramViewPort()
    {
        // Get screen pos
        var screenPos = _targetPlayer.PlayerCam.WorldToViewportPoint(HologramRef.WorldStartPos);

        // greatest value between 0.5f and viewport pos
        var extrem = Mathf.Max(Mathf.Abs(0.5f - screenPos.x), Mathf.Abs(0.5f - screenPos.y));

        // distance dot product
        var distDot = Vector3.Dot(_targetPlayer.PlayerCam.transform.forward,
                (HologramRef.WorldStartPos - _targetPlayer.PlayerCam.transform.position).normalized);

        // The hologram goes to the HUD when it is behind the camera (negative dot), when LOSMask
        // geometry blocks the line to it, or, in world mode, when it is more than 0.4 from the
        // viewport centre on either axis; for example, viewport x 0.95 gives 0.45. It returns only
        // from HUD mode, with a clear view and within 0.25 of the centre. Between 0.25 and 0.4 the
        // current mode is kept, so it does not flicker at one edge.
        if ((distDot) < 0f)
        {
            // from behind
            if (_isWorldSpace)
                HoloSetHudPos();
        }
        else if (Physics.Linecast(HologramRef.WorldStartPos, _targetPlayer.PlayerCam.transform.position, LOSMask.value))
        {
            // wall occlusion
            if (_isWorldSpace)
                HoloSetHudPos();
        }
        else if (_isWorldSpace)
        {
            // is world space and near screen pos
            if (extrem > 0.4f)
                HoloSetHudPos();
        }
        else if (extrem <= 0.25f)
        {
            // is screen space and on screen center pos

            HoloWarpToWorldPos();
        }

    }

    /// <summary>
    /// Repeated calls while active are ignored; the hologram is snapped onto its world parent
    /// straight away.
    /// </summary>
    public void Open()
    {
        if (_isActive) return;

        // Hologram
        _animator.SetTrigger("Open");
        AnimatorHolo.SetTrigger("Appear");
        _isActive = true;

        HoloSetToWorldPos();
    }

    public void Close()
    {
        if (!_isActive) return;

        // Hologram
        _animator.SetTrigger("Close");
        AnimatorHolo.SetTrigger("Disappear");
        _isActive = false;
        // Resetting to world mode makes the next Open start from the world layout and stops a
        // running SetHudCoroutine at its next check.
        _isWorldSpace = true;
    }

    // Warp from world pos is warping from HUD to worldpos
    public void HoloWarpToWorldPos()
    {
        // Cancels a pending HUD move or an earlier warp before the new one starts.
        StopAllCoroutines();
        StartCoroutine(WarpToWorldPosCoroutine());
    }

    private System.Collections.IEnumerator WarpToWorldPosCoroutine()
    {
        _isWorldSpace = true;

        // sounds
        HologramRef.HologramSounds.PlayEvent("holo_move");

        var oldParent = HologramTransform.parent;
        var oldParentStartPos = oldParent.position;

        HologramTransform.SetParent(_hologrameOriginalParent, true);

        var startPos = HologramTransform.localPosition;
        var startRot = HologramTransform.rotation;
        var startScale = HologramTransform.localScale;

        var minAnimTime = 1f;
        var maxAnimTime = 3f;
        var distMin = 10f;
        var distMax = 30f;

        var dir = oldParent.position - HologramRef.WorldStartPos;
        // The duration scales with the distance from the HUD parent to the world start, clamped by
        // InverseLerp: 10 units or less takes 1 s, 20 units take 2 s, and 30 or more take 3 s.
        var animTime = Mathf.Lerp(minAnimTime, maxAnimTime, Mathf.InverseLerp(distMin, distMax, dir.magnitude));

        for (float eT = 0f; eT < animTime; eT += Time.deltaTime)
        {
            if (_isWorldSpace == false)
            {
                yield break;
            }

            HologramTransform.localPosition = Vector3.Lerp(startPos, HologramRef.ParentLocalStartPos, Curves.EaseInOutCurve.Evaluate(eT / animTime));
            // Adds the remaining share of the HUD parent's movement since the start, so the
            // hologram first follows the moving camera and then lets go. Because localPosition is
            // rewritten next frame, the offset does not accumulate.
            HologramTransform.position += (oldParent.position - oldParentStartPos) * (1f - (eT / animTime));
            HologramTransform.localScale = Vector3.Lerp(startScale, HologramRef.StartScale, Curves.EaseInOutCurve.Evaluate(eT / animTime));

            // Quaternion.Lerp clamps its factor, so the 1.2 scale makes the rotation arrive once
            // the eased value reaches about 0.83, and it holds there.
            HologramTransform.rotation = Quaternion.Lerp(startRot, _hologramTargetRotation, Curves.EaseInOutCurve.Evaluate(eT / animTime) * 1.2f);

            yield return null;
        }


        HoloSetToWorldPos();

    }

    private void HoloSetToWorldPos()
    {
        HologramTransform.SetParent(_hologrameOriginalParent);
        HologramTransform.localPosition = HologramRef.ParentLocalStartPos;
        HologramTransform.localScale = HologramRef.StartScale;
    }

    public void HoloSetHudPos()
    {
        // The flag flips before the coroutine starts, so a running warp aborts on its next frame.
        _isWorldSpace = false;
        StartCoroutine(SetHudCoroutine());

        AnimatorHolo.SetTrigger("Appear");
    }

    private System.Collections.IEnumerator SetHudCoroutine()
    {

        // First waits out any Appear state already playing, then waits for the newly triggered
        // Appear to begin, so the move onto the HUD happens as the hologram reappears. Either wait
        // ends early if world mode resumes.
        while (AnimatorHolo.GetCurrentAnimatorStateInfo(0).IsName("Appear"))
        {
            if (_isWorldSpace)
                yield break;

            yield return null;
        }

        while (!AnimatorHolo.GetCurrentAnimatorStateInfo(0).IsName("Appear"))
        {
            if (_isWorldSpace)
                yield break;

            yield return null;
        }


        // With worldPositionStays false, the local values below set the layout: scale 55, anchored
        // x of 55 × 1.05 = 57.75, and a turn of 165 degrees about Y.
        HologramTransform.SetParent(_hologramTarget, false);
        HologramTransform.localScale = Vector3.one * 55f;
        HologramTransform.anchoredPosition = new Vector2(HologramTransform.localScale.x * 1.05f, 0f);
        HologramTransform.localRotation = Quaternion.Euler(0f, 165f, 0f);
    }

}
