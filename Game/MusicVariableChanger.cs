/*
 * Sets the FMOD event parameter step_value from the player's speed. Each frame the current
 * MusicStep checks whether speed has stayed below its low threshold, or above its high threshold,
 * for longer than that threshold's delay. If it has, the index jumps to whichever step's speed
 * band contains the current speed. The index is sent to the emitter unless changes are locked.
 * ForceStepValue lets other code set the value directly.
 */
using FMODUnity;
using System;
using UnityEngine;

/// <summary>
/// Some parts are hardcoded for gameplay design, not for extensivity.
/// </summary>
public class MusicVariableChanger : MonoBehaviour
{
    public StudioEventEmitter TargetEmitter;

    PlayerController _targetController;

    float _targetStepValue;
    int _musicStepIndex;
    [NonSerialized]
    bool _lockStepChange;

    [Space]
    public MusicStep[] MusicStepsArray = new MusicStep[4];

    public int StepValue => (int)Mathf.Floor(_targetStepValue);

    public bool LockStepChange => _lockStepChange;

    void Start()
    {
        // Start disables the component when a dependency is missing, so Update can use the
        // controller, emitter and array without checks.
        _targetController = FindObjectOfType<PlayerController>();

        if (TargetEmitter == null)
        {
            Debug.LogError("No emitter given to transmit parameter, deactivating " + GetType(), gameObject);
            enabled = false;
            return;
        }

        if (_targetController == null)
        {
            Debug.LogError("No target controller found to monitor, deactivating " + GetType(), gameObject);
            enabled = false;
            return;
        }

        if (MusicStepsArray.Length == 0)
        {
            Debug.LogError("No step to select, deactivating " + GetType(), gameObject);
            enabled = false;
            return;
        }
    }

    void Update()
    {
        if (LockStepChange)
        {
            return;
        }

        _targetStepValue = ProcessEvalValue(_targetController.ActiveSpeed.MagnitudeToKPH(), ref _musicStepIndex);
        TargetEmitter.SetParameter("step_value", _targetStepValue);
    }

    float ProcessEvalValue(float speed, ref int indexValue)
    {
        // The sign of the result is ignored; any nonzero value triggers a full search, so the
        // index can jump several steps at once.
        if (MusicStepsArray[indexValue].ProcessChangeMusicStep(speed) != 0)
        {
            indexValue = GetBestStepValue(speed);
        }

        return indexValue;
    }

    public void ForceStepValue(float value)
    {
        // Clamping keeps the next Update indexing a valid step, while the raw value, possibly
        // fractional, is still what the emitter receives.
        _musicStepIndex = Mathf.Clamp(Mathf.FloorToInt(value), 0, MusicStepsArray.Length - 1);
        _targetStepValue = value;
        TargetEmitter.SetParameter("step_value", _targetStepValue);
    }

    public void ForceStepValueAndLock(float value)
    {
        ForceStepValue(value);
        SetLockStepValue(true);
    }

    public void SetLockStepValue(bool newValue)
    {
        _lockStepChange = newValue;
    }

    public int GetBestStepValue(float speed)
    {
        // Scans from the highest step down and returns the first whose band (LowSpeedStep.x,
        // HighSpeedStep.x] holds the speed, so overlapping bands favour the higher step. Example:
        // with bands (0,50] and (40,120], a speed of 45 gives 1. A speed that fits no band gives
        // 0.
        for (int i = MusicStepsArray.Length - 1; i >= 0; i--)
        {
            if (speed <= MusicStepsArray[i].HighSpeedStep.x && speed > MusicStepsArray[i].LowSpeedStep.x)
            {
                return i;
            }
        }

        return 0;
    }
}

[System.Serializable]
public class MusicStep
{
    [Header("StepValue - Delay")]
    public Vector2 LowSpeedStep;
    public Vector2 HighSpeedStep;

    float _timeLeave_Low;
    float _timeLeave_High;

    /// <summary>
    /// Return 0 if nothing changed, 1/-1 if we need to change the current step value
    /// </summary>
    /// <param name="speed"></param>
    /// <returns></returns>
    public float ProcessChangeMusicStep(float speed)
    {
        if (speed < LowSpeedStep.x)
        {
            // The timer is compared before it grows, so the change is reported on the first frame
            // after the delay has been exceeded.
            if (_timeLeave_Low > LowSpeedStep.y)
            {
                return ChangeMusicStep(-1);
            }
            _timeLeave_Low += Time.deltaTime;
        }
        else
        {
            _timeLeave_Low = 0;
        }


        if (speed > HighSpeedStep.x)
        {
            if (_timeLeave_High > HighSpeedStep.y)
            {
                return ChangeMusicStep(1);
            }
            _timeLeave_High += Time.deltaTime;
        }
        else
        {
            _timeLeave_High = 0;
        }

        return 0;
    }

    float ChangeMusicStep(float returnValue)
    {
        // Clears this step's timers, so returning to it later starts both delays from zero.
        _timeLeave_High = _timeLeave_Low = 0;

        return returnValue;
    }
}
