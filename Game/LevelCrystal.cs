/*
 * A shootable switch that, when hit, opens, plays sounds and particles and reports an active
 * status for _Timer seconds before closing again; a negative _Timer keeps it open until Restart.
 * While it is active, Update turns the remaining time into a 0 to 1 progress. That progress drives
 * the animator, the ticking sound's parameter and the renderers' _ColorProgress. OnEnvUpdate swaps
 * the crystal for the environment pack's prefab and carries over its timer and events.
 */
using UnityEngine;

[LevelSerialized(typeof(ButtonSerializer))]
[SelectionBase]
public class LevelCrystal : MonoBehaviour, IActivable, ILevelDynamic, IBulletActivable, IPreventChildSerialization, IEnvDynamic
{
    [Space]
    [Tooltip("Set the ActivationTimer to -1 to prevent deactivation")]
    public float _Timer=1f;
    bool IsInfninite=> _Timer<0;
    [Space]
    [SerializeField] private ParticleSystem ParticleActivate;
    [Space]
    public UnityEngine.Events.UnityEvent OnActivate;
    public UnityEngine.Events.UnityEvent OnDeactivate;
    [SerializeField] private SkinnedMeshRenderer[] _renderersToUpdate;
    [SerializeField] private SoundList _soundList;

    [HideInInspector] float TimeLeft;
    MaterialPropertyBlock _matPropBlock;
    Animator _animator;
    bool _isActivated;
    float _timeProgress;
    void Start()
    {
        _animator = GetComponent<Animator>();
        _matPropBlock= new MaterialPropertyBlock();;
    }

    void Update()
    {
        if(_isActivated)
        {
        ActivatedUpdate();
            // Closes only when progress is exactly 0; an infinite crystal stays at 1.
            if (_timeProgress==0 && !IsInfninite)
            {
                Deactivate();
            }
        }
        else
        {
            _timeProgress=0;
        }
    }

    void ActivatedUpdate()
    {
        TimeLeft=TimeLeft.Reduce(Time.deltaTime);
        // Progress is remaining time over total time, with the divisor at least 0.01, so a zero
        // timer gives 0 instead of a division by zero. With _Timer 2 and TimeLeft 0.5, progress is
        // 0.25 and OpenSpeedPercent is 0.75.
        _timeProgress=IsInfninite? 1 : TimeLeft/Mathf.Max(_Timer,0.01f);
        if(_soundList.HasEvent("Sound Ticking") && !IsInfninite && _soundList["Sound Ticking"].IsPlaying())
        {
            _soundList["Sound Ticking"].SetParameter("button_time_left", Mathf.Clamp(TimeLeft,0,100), false);
        }
        _animator.SetFloat("OpenSpeedPercent",1-_timeProgress);

        _matPropBlock.SetFloat("_ColorProgress",_timeProgress);
        for (int i=0;i<_renderersToUpdate.Length;i++)
        {
            _renderersToUpdate[i].SetPropertyBlock(_matPropBlock);
        }
    }

    #region IActivationable functions
    public void BulletActivation(RayCastCollisionCustom colli)
    {
        _isActivated=true;
        // Another hit while active restarts the timer from full.
        TimeLeft=_Timer;
        if(!IsInfninite && !_soundList["Sound Ticking"].IsPlaying())
        {
            _soundList["Sound Ticking"].Play();
        }
        _soundList["Sound Activate"].Play();

        ParticleActivate.Play();
        _animator.SetBool("Open", true);
        _animator.SetTrigger("Trigger");
        OnActivate.Invoke();
    }
    public void Deactivate()
    {
        // Restart on an inactive crystal returns here, so no deactivate sound plays.
        if(!_isActivated)
        {
            return;
        }
        _isActivated=false;
        _timeProgress=0;

        _soundList["Sound Deactivate"].Play();
        _soundList["Sound Ticking"].Stop();
        _animator.SetFloat("OpenSpeedPercent",0);
        _animator.SetBool("Open", false);

        _matPropBlock.SetFloat("_ColorProgress",0);
        for (int i=0;i<_renderersToUpdate.Length;i++)
        {
            _renderersToUpdate[i].SetPropertyBlock(_matPropBlock);
        }
        OnDeactivate.Invoke();
    }
    public bool GetStatus()
    {
        return _isActivated;
    }
    #endregion
    #region ILevelDynamic functions
    public void Restart(bool isHardReset)
    {
        Deactivate();
    }
    #endregion

    public bool GetBulletActivatedState()
    {
        return false;
    }

    public void OnEnvUpdate(EnvPack newPack)
    {
        LevelCrystal targetPrefab = EnvPack.SwitchPrefabs(transform, newPack.LevelCrystalPrefab);

        // SwitchPrefabs gives no new crystal when the pack has no crystal prefab: nothing is copied then.
        if(!targetPrefab)
        {
            return;
        }

        // The new instance gets the same timer and the same UnityEvent objects, so listeners set
        // on this crystal keep working.
        targetPrefab._Timer=_Timer;
        targetPrefab.OnActivate=OnActivate;
        targetPrefab.OnDeactivate=OnDeactivate;

    }
}
