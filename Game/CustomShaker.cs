/*
 * Plays a stack of ShakeData effects on one transform. Shake clones the given asset so each play
 * keeps its own timing, puts the clone at the front of the list and can start it at once. In every
 * unpaused Update, the list is first advanced and pruned. The transform is then reset to the
 * configured offsets, and every started shake adds its position and rotation on top. Effects
 * therefore sum fresh each frame instead of building on the last frame's result.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomShaker : MonoBehaviour
{
    public Transform TargetTransform;
    [Space]
    public Vector3 PositionOffset;
    public Vector3 RotationOffset;

    [System.NonSerialized]
    List<ShakeData> _shakeList = new List<ShakeData>();

    private void Awake()
    {
        if (TargetTransform == null)
        {
            TargetTransform = transform;
        }
    }

    public void ShakeAnim(ShakeData targetShake)
    {
        Shake(targetShake);
    }

    public T Shake<T>(T targetShake) where T : ShakeData
    {
        return Shake(targetShake, null, true);
    }

    public T Shake<T>(T targetShake, bool autoStart) where T : ShakeData
    {
        return Shake(targetShake, null, autoStart);
    }

    /// <summary>
    /// Add and instantiate the targetShake given, could be manual if you add CustomUpdateFunction.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="targetShake">Target ShakeData</param>
    /// <param name="CustomUpdateFunction">Custom function to override the end result of the Shake (you can call ShakeProcessTime own function in Update if you need)</param>
    /// <returns></returns>
    public T Shake<T>(T targetShake, System.Action<ShakeData> CustomUpdateFunction, bool autoStart = true) where T : ShakeData
    {
        if (targetShake == null)
        {
            return null;
        }


        // Cloning leaves the shared asset untouched; the runtime fields of the clone, such as its
        // start stamp and started flag, belong to this component.
        T copy = Instantiate(targetShake);
        // Hidden and not saved, so the runtime copies neither show in the hierarchy nor get
        // written into a scene.
        copy.hideFlags = HideFlags.HideAndDontSave;

        copy.CustomUpdateFunction = CustomUpdateFunction;

        _shakeList.Insert(0, copy);



        if (autoStart)
        {
            _shakeList[0].StartShake(TargetTransform);
        }

        return copy;
    }

    private void Update()
    {
        if (_shakeList == null)
        {
            _shakeList = new List<ShakeData>();
        }


        if (_shakeList.Count == 0)
        {
            return;
        }

        // While paused, nothing is advanced or reapplied, so the transform keeps the pose the last
        // unpaused frame left.
        if (PauseManager.IsPaused)
        {
            return;
        }

        // Walking backwards lets RemoveAt drop entries without skipping the next one. Destroyed
        // clones compare equal to null under Unity's overloaded equality and are removed here.
        for (int i = _shakeList.Count - 1; i >= 0; i--)
        {
            if (_shakeList[i] == null)
            {
                _shakeList.RemoveAt(i);

            } else if (_shakeList[i].IsStarted)
            {
                _shakeList[i].ProcessTime();
                // RestoreTarget zeroes the local position and rotation, and the offsets assigned
                // after the loop overwrite that again.
                _shakeList[i].RestoreTarget(TargetTransform);

                if (_shakeList[i].IsFinished)
                {
                    _shakeList.RemoveAt(i);
                }
            }
        }

        //Restore base pos (custom offset)
        TargetTransform.localPosition = PositionOffset;
        TargetTransform.localRotation = Quaternion.Euler(RotationOffset);

        // Shakes apply in list order, newest first because Shake inserts at index 0. Each one adds
        // to localPosition and multiplies into localRotation.
        for (int i = 0; i < _shakeList.Count; i++)
        {
            if (_shakeList[i].IsStarted)
            {
                _shakeList[i].ProcessShake(TargetTransform);
            }
        }
    }

    private void OnApplicationQuit()
    {
        if (_shakeList != null)
        {
            for (int i = 0; i < _shakeList.Count; i++)
            {
                _shakeList[i].CustomUpdateFunction = null;
                Destroy(_shakeList[i]);
                _shakeList[i] = null;
            }

            // Clears the static camera field-of-view cache that every FovBumpData shares, so
            // camera keys do not outlive the session.
            FovBumpData.CameraBaseFovPairs = null;
            _shakeList.Clear();
        }

        _shakeList = null;
    }
}
