/*
 * A collectible that appears only in levels whose world has a weekly unlock, and only until it is
 * collected. Collecting it by shot or touch adds the level's ID to the saved game data, saves, and
 * refreshes the world's timed unlockable levels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelCollectible : BaseLevelObject, IBulletActivable
{
    [SerializeField] protected ParticleSystem _destructionParticles;
    [SerializeField] private Animator _animator;
    [SerializeField] private FMODUnity.StudioEventEmitter CollectEmmiter;

    protected override void LevelInit()
    {
        StartCoroutine(WaitForManagersInit());
    }

    /// <summary>
    /// Hides itself once the managers are ready, then runs the week check on MainManager, because
    /// deactivating this object stops coroutines started on it.
    /// </summary>
    IEnumerator WaitForManagersInit()
    {
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded); // Must wait for MainManager to load cached datas
        yield return new WaitForManager<MainManager>(); // Must wait for MainManager to be in special state
        gameObject.SetActive(false);
        yield return MainManager.Instance.StartCoroutine(GetCustomWeekActivation());
    }

    public void OnTouch()
    {
        // Touching counts as a shot with no hit data.
        BulletActivation(null);
    }

    public void BulletActivation(RayCastCollisionCustom colli)
    {
        CollectEmmiter.Play();
        OptionManager.GameDataLoaded.UnlockedCollectiblesID.Add(GetLevelID());
        OptionManager.GameDataLoaded.Save();
        if(LevelManager.Instance.LevelDataSO)
        {
            Debug.Log("update");
            GameManager.Instance.LevelPack.GetWorldWithLevel(LevelManager.Instance.LevelDataSO)?.UpdateTimedUnlockableLevel();
        }

        _animator.SetTrigger("Explose");
    }

    public bool GetBulletActivatedState()
    {
        return false;
    }

    private bool IsCrystalUnlocked()
    {
        return OptionManager.GameDataLoaded.UnlockedCollectiblesID.Contains(GetLevelID());
    }

    private string GetLevelID()
    {
        if (LevelManager.Instance && LevelManager.Instance.LevelDataSO)
        {
            return LevelManager.Instance.LevelDataSO.LevelUniqueID;
        }
        // Without level data the ID falls back to a string built from the scene name, so
        // collection is still recorded per scene.
        return "NoDataSO for scene => " + gameObject.scene.name;
    }

    public IEnumerator GetCustomWeekActivation()
    {
        yield return new WaitForManager<BrainCloudManager>();

        yield return new WaitUntil(() => BrainCloudManager.ServerTimeIsUpdated); // Must wait for BrainCloudManager to have updated Server's time of the day
        yield return new WaitForManager<GameManager>();
        yield return new WaitUntil(()=>GameManager.Instance.LevelPack.IsLoaded); // Must wait for ClassicRuntimeMode to be constructed

        // Stays hidden when there is no level data, when the world has no weekly unlock, or when
        // the ID is already collected.
        if (LevelManager.Instance && LevelManager.Instance.LevelDataSO)
        {
            if (LevelManager.Instance.LevelDataSO.TargetWorld?.HasWeeklyUnlock() ?? false)
            {
                if (!IsCrystalUnlocked())
                {
                    gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log("Already activated");
                }
            }
            else
            {
                Debug.Log("not right week");
            }
        }
    }
}
