/*
 * Abstract base for shake effects kept as assets. It records a start stamp in scaled or unscaled
 * time and turns it into CurveProgress, the time along ShakeCurve multiplied by TimeScale. A
 * driver calls StartShake, then each frame ProcessTime, RestoreTarget and ProcessShake, which adds
 * the subclass's position and multiplies in its rotation. Setting CustomUpdateFunction makes the
 * shake manual: it never finishes, and its progress holds still unless the callback moves it.
 */
using UnityEngine;

[System.Serializable]
public abstract class ShakeData : ScriptableObject
{
    public System.Action<ShakeData> CustomUpdateFunction;

    public bool isTimeScaled = true;
    public float UpdateFPS = 30f;
    public AnimationCurve ShakeCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);

    [System.NonSerialized]
    public float TimeStampStart = -1f;
    [System.NonSerialized]
    public float TimeScale = 1f;
    [System.NonSerialized]
    public bool IsStarted = false;

    //Keep reference to avoid making new object multiple time along same frame
    protected Vector3 _currentRandomPos;
    protected Quaternion _currentRandomRot;
    private float _lastRandomUpdateTS;

    public static float GetOptionShakeMultiplier
    {
        get
        {
            // Falls back to 1 before option data is loaded, so shakes play at full strength.
            if (OptionManager.GameDataIsLoaded)
            {
                return OptionManager.GameDataLoaded.ScreenShakeMultiplier;
            }
            return 1;
        }
    }

    protected float GetTime
    {
        get
        {
            if (!isTimeScaled)
            {
                return Time.unscaledTime;
            }
            return Time.time;
        }
    }

    protected float CurveProgress
    {
        get
        {
            return (GetTime - TimeStampStart) * TimeScale;
        }
    }

    public bool IsManual
    {
        get => CustomUpdateFunction != null;
    }

    public virtual float NormalizedTime
    {
        get
        {
            // Progress is divided by the last key's time, so on a curve ending at 0.5 with
            // TimeScale 1, NormalizedTime reaches 1 after 0.5 seconds.
            return CurveProgress / ShakeCurve.keys.Last().time;
        }
        set
        {
            // Setting moves the start stamp back. At TimeScale 1, a value of 0.5 on a 2-second
            // curve places the start one second in the past.
            TimeStampStart = GetTime - (ShakeCurve.keys.Last().time * value);
        }
    }

    protected Vector3 CurrentRandomPos
    {
        get
        {
            // Both getters share one timestamp, so position and rotation refresh together and stay
            // fixed between refreshes. With UpdateFPS 30, a refresh happens once more than 1/30 s
            // has passed.
            if (GetTime - _lastRandomUpdateTS > 1f / UpdateFPS)
            {
                GenerateNewRandom();
            }
            return _currentRandomPos;
        }
    }

    protected Quaternion CurrentRandomRot
    {
        get
        {
            if (GetTime - _lastRandomUpdateTS > 1f / UpdateFPS)
            {
                GenerateNewRandom();
            }
            return _currentRandomRot;
        }
    }

    public ShakeData()
    {
        isTimeScaled = true;
        ShakeCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
        TimeStampStart = -1f;
        IsStarted = false;
    }

    public ShakeData(AnimationCurve shakeCurve, bool timeScale)
    {
        ShakeCurve = shakeCurve;
        isTimeScaled = timeScale;
        TimeStampStart = -1;
    }

    protected virtual void GenerateNewRandom()
    {
        _lastRandomUpdateTS = GetTime;
    }

    public virtual void StartShake(Transform target)
    {
        TimeStampStart = GetTime;
        IsStarted = true;
    }

    public virtual void RestoreTarget(Transform target)
    {
        target.localPosition = Vector3.zero;
        target.localRotation = Quaternion.identity;
    }

    public virtual void ProcessTime()
    {
        if(IsManual)
        {
            // Moving the start forward by the frame's delta cancels the clock's advance, which
            // freezes CurveProgress for manual shakes.
            TimeStampStart += isTimeScaled ? Time.deltaTime : Time.unscaledDeltaTime;
        }
    }

    public virtual bool IsFinished
    {
        get
        {
            // Adds a one-frame margin past the last key before reporting finished. Manual shakes
            // never report finished.
            return CurveProgress - ShakeCurve.keys.Last().time > Time.deltaTime && !IsManual;
        }
    }

    public virtual void ProcessShake(Transform target)
    {
        // The callback runs before the offsets are computed, so it can change timing for this
        // frame, for example through NormalizedTime.
        CustomUpdateFunction?.Invoke(this);

        target.localPosition += ProcessNewPos(target);
        target.localRotation *= ProcessNewRotation(target);
    }

    protected virtual Vector3 ProcessNewPos(Transform target)
    {
        return CurrentRandomPos;
    }

    protected virtual Quaternion ProcessNewRotation(Transform target)
    {
        return CurrentRandomRot;
    }
}
