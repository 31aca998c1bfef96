/*
 * World tab button. The static ActiveWorldButton marks the selected button, and every frame each
 * button sets its Animator "Active" float, firing "Normal" when it stops being the active one.
 * Start decides whether this world's unlock particles may play. They may when a level-select
 * unlock display is pending and its requested index has reached this world's StoryIndexOnUnlock
 * while the shown index has not.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldButton : MonoBehaviour
{
	public static WorldButton ActiveWorldButton;

	//Public
	public WorldDetail TargetWorld;
    [HideInInspector] public GameObject TargetLevelContainer;
    [HideInInspector] public Selectable TargetSelectable;

    public ParticleSystem NewWorldUnlockedParticles;

    private Animator _animator;
	private bool _particleState = false;

	void Awake()
	{
        // Both lookups include inactive children.
        _animator = GetComponentInChildren<Animator>(true);
        TargetSelectable = GetComponentInChildren<Selectable>(true);
    }
    void Start()
    {
        if(OptionManager.GameDataLoaded.NeedsToDisplayLevelSelectUnlock && OptionManager.GameDataLoaded.LevelSelectIndexRequested >= TargetWorld.StoryIndexOnUnlock
                                                    && OptionManager.GameDataLoaded.LevelSelectIndexShown < TargetWorld.StoryIndexOnUnlock)
        {
            _particleState = true;
        }
    }

	void Update()
	{
		// Animator parameters are touched only once the Animator is initialised.
		if (_animator.isInitialized == false)
			return;

		if (_animator.GetFloat("Active") == 1 && ActiveWorldButton != this)
		{
			_animator.SetTrigger("Normal");
		}
		_animator.SetFloat("Active", ActiveWorldButton == this ? 1 : 0);
	}

    public void OnStateChange(bool stateChange)
    {
        // Particles play only when the state turns on and the unlock is pending; every other call
        // stops them.
        if(stateChange && _particleState)
        {
            NewWorldUnlockedParticles.Play();
        }
        else
        {
            NewWorldUnlockedParticles.Stop();
        }
    }
}
