/*
 * Each frame this object is set at x = 0 and z = 0. It is raised above its start height by
 * SmoothStep(0, MaxHeightGain.y, t), where t is the magnitude of the player's ZeroY position
 * divided by MaxHeightGain.x. For example, at 500 of 1000 it rises 50.
 */
using DG.Tweening;
using UnityEngine;

public class GlobalKillZone : MonoBehaviour
{
    public Vector2 MaxHeightGain = new(1000, 100);
    private PlayerController _targetPlayer;
    private float _startHeight;
    private bool _playerFound;
    
    void Start()
    {
        _targetPlayer = FindObjectOfType<PlayerController>();
        _playerFound = _targetPlayer != null;
        _startHeight = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (_playerFound == false) return;
        transform.position = new Vector3(0, _startHeight + Mathf.SmoothStep(0, MaxHeightGain.y,  _targetPlayer.transform.position.ZeroY().magnitude / MaxHeightGain.x), 0);
    }
}
