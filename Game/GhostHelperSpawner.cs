/*
 * Spawns SplineFollower ghosts at regular intervals, slightly ahead of and below this object, and
 * sends each one along the level spline toward the parent PlayerController. Start stores the
 * player and the spawn timer only when a LevelManager exists. Update spawns only while the spawner
 * is enabled through SetActiveState or Toggle, which also drive the player's disclaimer animator
 * and restart the timer.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class GhostHelperSpawner : MonoBehaviour
{
    PlayerController _playerRef;
    public SplineFollower GhostPrefab;

    /// <summary>
    /// Seconds between spawns, tested with a strict greater-than: with 3, a spawn happens on the
    /// first frame more than 3 s after the last one.
    /// </summary>
    public float SpawnInterval = 3;

    float _timeStampLastSpawn;
    /// <summary>
    /// Starts false, so nothing spawns until SetActiveState(true) or Toggle is called.
    /// </summary>
    bool _isActive;

    void Start()
    {
        if (LevelManager.Instance == null)
        {
            Debug.LogWarning("No LevelInstanceManager found, GhostHelperSpawner won't be active.");
            return;
        }
        
        _playerRef = GetComponentInParent<PlayerController>();
        _timeStampLastSpawn = Time.time;
    }

    void Update()
    {
        if (!_isActive)
            return;

        if (LevelManager.Instance == null)
        {
            // True only on frames where Time.time modulo 0.5 falls within one frame's duration,
            // which limits the warning to about twice per second.
            if (Time.time % 0.5f <= Time.deltaTime)
                Debug.LogWarning("No mate, I said the GhostHelperSpawner won't activate unless there is a freakin LevelInstanceManager loaded !");
            
            return;
        }

        if (Time.time - _timeStampLastSpawn > SpawnInterval)
        {
            _timeStampLastSpawn = Time.time;
            SpawnSplineFollower();
        }
    }

    public void SpawnSplineFollower()
    {
        FollowTargetSpline(LevelManager.Instance.LevelSpline);
    }

    public void FollowTargetSpline(params CurvySpline[] targetSplines)
    {
        // The spawn point is one unit along this object's forward and one unit down its up axis,
        // with this object's rotation.
        var newSplineFollower = Instantiate(GhostPrefab, transform.position + transform.forward - transform.up, transform.rotation);
        newSplineFollower.SetTargetPlayer(_playerRef);
        newSplineFollower.FollowSplines(targetSplines);
    }

    public void Toggle()
    {
        SetActiveState(!_isActive);
    }

    public void SetActiveState(bool activeState)
    {
        // The animator bools change only on a real state change, but the timer reset below runs on
        // every call, so enabling also delays the first spawn by a full interval.
        if (activeState != _isActive)
        {
            // Needs the _playerRef found in Start, which is set only when a LevelManager existed
            // at Start.
            _playerRef.GhostHelperDisclaimerAnimator.SetBool("Activate", activeState);
            _playerRef.GhostHelperDisclaimerAnimator.SetBool("DeActivate", !activeState);
        }

        _isActive = activeState;
        _timeStampLastSpawn = Time.time;
    }
}
