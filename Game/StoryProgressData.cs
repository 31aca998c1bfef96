/*
 * Holds one story line's progress: a requested index for the latest story earned and a shown index
 * for the latest one displayed, both starting at -1. Every write through the properties invokes
 * StoryManager.OnStoryUpdated with this object. A story is pending while requested exceeds shown.
 * Unity's serialization callbacks convert the string Key to KeyEnum.
 */
using UnityEngine;

[System.Serializable]
public class StoryProgressData : ISerializationCallbackReceiver
{
    [System.Runtime.Serialization.OptionalField]
    public StoryKeys KeyEnum;
    string Key;
    int _requestedIndex = -1;
    int _shownIndex = -1;

    public StoryProgressData(StoryKeys key)
    {
        KeyEnum = key;
    }

    public int RequestedIndex
    {
        get { return _requestedIndex; }
        set
        {
            _requestedIndex = value;
            StoryManager.OnStoryUpdated?.Invoke(this);
        }
    }

    public int ShownIndex
    {
        get { return _shownIndex; }
        set
        {
            _shownIndex = value;
            StoryManager.OnStoryUpdated?.Invoke(this);
        }
    }

    public void SetHasShownSequence()
    {
        ShownIndex = RequestedIndex ;
    }

    /// <summary>
    /// Only raises the index; an equal or lower value is ignored and fires no event.
    /// </summary>
    public void SafeSetRequestedIndex(int newIndex)
    {
        if(_requestedIndex < newIndex)
        {
            RequestedIndex = newIndex;
        }
    }

    public bool NeedShowStory()
    {
        return RequestedIndex > ShownIndex;
    }

    /// <summary>
    /// Sets both values unconditionally, even downward, and fires the event twice.
    /// </summary>
    public void SetStoryRequestedNShown(int requestIndex, int shown)
    {
        RequestedIndex = requestIndex;
        ShownIndex = shown;
    }

    public void OnBeforeSerialize()
    {
        if (string.IsNullOrWhiteSpace(Key))
            return;

        // Converts only while KeyEnum is Main, so any other value is kept. When parsing fails,
        // TryParse leaves KeyEnum at the enum's default value.
        if (KeyEnum == StoryKeys.Main)
        {
            if (!System.Enum.TryParse(Key, out KeyEnum))
            {
                Debug.LogError("Couldn't convert key " + Key + " to enum !");
            }
        }
    }

    public void OnAfterDeserialize()
    {
        if (string.IsNullOrWhiteSpace(Key))
            return;

        if (KeyEnum == StoryKeys.Main)
        {
            if (!System.Enum.TryParse(Key, out KeyEnum))
            {
                Debug.LogError("Couldn't convert key " + Key + " to enum !");
            }
        }
    }

    /// <summary>
    /// Lifts requested up to shown: R 3 / S 5 becomes R 5 / S 5, so NeedShowStory becomes false.
    /// </summary>
    public void CheckIndexIsValid()
    {
        if(RequestedIndex < ShownIndex)
        {
            RequestedIndex = ShownIndex;
        }
    }

    public override string ToString()
    {
        return string.Format("StoryData - {0} | progress R:{1} / S:{2}", KeyEnum.ToString(), _requestedIndex, _shownIndex);
    }
}
