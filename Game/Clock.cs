/*
 * Writes a level timer into a TextMesh Pro label every frame. It holds still while paused or when
 * the level stops updating time, and during replays it shows the active behaviour's offset time,
 * or 0 until the level is ready.
 */
using TMPro;
using UnityEngine;

public class Clock : MonoBehaviour
{
    [SerializeField] private LevelManager _targetLevelInstance = null;
    private TextMeshProUGUI _targetTextElement;


    private void Start()
    {
        _targetTextElement = GetComponent<TextMeshProUGUI>();
        // Falls back to the shared LevelManager when none is assigned in the inspector.
        if (_targetLevelInstance == null)
        {
            _targetLevelInstance = LevelManager.Instance;
        }
    }

    private void Update()
    {
        if (_targetLevelInstance == null || PauseManager.IsPaused || !_targetLevelInstance.UpdateTime)
        {
            return;
        }
        if (GameManager.IsInReplay)
        {
            UpdateText(LevelManager.IsReady ? LevelManager.Instance.ActiveBehavior.TimeWithOffset : 0);
            return;
        }
        UpdateText();
    }

    public void UpdateText(float customTime = -1)
    {
        // -1 means no custom time was given; an actual time of -1 would show the live time
        // instead.
        if (customTime != -1)
        {
            _targetTextElement.text = customTime.ToTimerString();
        }
        else
        {
            _targetTextElement.text = _targetLevelInstance.TimeSinceStart.ToTimerString();
        }
    }
}
