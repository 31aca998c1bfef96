/*
 * Raises enter and exit events for PlayerController colliders crossing the trigger. Enter fires
 * for every player that enters, but only the first is remembered, and exit fires only for that
 * one, then forgets it so a later entry is tracked again.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PlayerDetector : MonoBehaviour
{
    public event Action<PlayerController> OnPlayerEnter;
    public event Action<PlayerController> OnPlayerExit;

    private PlayerController _playerRef;

    private void OnTriggerEnter(Collider other)
    {
        PlayerController ctrl = other.GetComponent<PlayerController>();
        
        if (ctrl != null)
        {
            if (!_playerRef)
            {
                _playerRef = ctrl;
            }
            
            OnPlayerEnter?.Invoke(ctrl);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (_playerRef && _playerRef == other.GetComponent<PlayerController>())
        {
            OnPlayerExit?.Invoke(_playerRef);
            _playerRef = null;
        }
    }
}
