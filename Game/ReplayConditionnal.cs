/*
 * Fires UnityEvents only during a replay: IsReplayOnEnable on each enable and IsReplayUpdate every
 * frame while GameManager.IsInReplay is true, both skipped while no GameManager exists.
 */
using UnityEngine;
using UnityEngine.Events;

public class ReplayConditionnal : MonoBehaviour
    {
        public UnityEvent IsReplayOnEnable;
        public UnityEvent IsReplayUpdate;

        void OnEnable()
        {
            if (!GenericSingleton<GameManager>.IsInstantiated)
            {
                return;
            }

            if (GameManager.IsInReplay)
            {
                IsReplayOnEnable.Invoke();
            }
        }

        void Update()
        {
            if (!GenericSingleton<GameManager>.IsInstantiated)
            {
                return;
            }

            if (GameManager.IsInReplay)
            {
                IsReplayUpdate.Invoke();
            }
        }
    }
