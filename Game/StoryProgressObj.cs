/*
 * Keeps every story progression in two forms: a dictionary for runtime lookups and an array, which
 * is the only form not marked NonSerialized. Init builds one fresh entry per StoryKeys value.
 * ConvertToDico and ConvertToArray switch between the forms and are run by the custom
 * serialization hooks. The dictionary must be built by Init(true), InitFromData or
 * OnAfterDeserializeCustom before GetStory or NeedToDisplayAnyStory() is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class StoryProgressObj
{
    [System.NonSerialized]
    public Dictionary<StoryKeys, StoryProgressData> _storyDico;
    [System.NonSerialized]
    bool _isInit = false;

    StoryProgressData[] AllStoryDataData;

    public void InitFromData(GameData data)
    {
        // Replaces any existing progress with fresh entries, then copies the main story indices
        // from the saved game data.
        Init(true);

        GetStory(StoryKeys.Main).SetStoryRequestedNShown(data.StoryIndexRequested, data.StoryIndexShown);
    }

    public void Init(bool convertDico)
    {
        // Enum.GetValues lists each named constant, so aliased values repeat; ConvertToDico keeps
        // the first entry for each key.
        var test = System.Enum.GetValues(typeof(StoryKeys));

        AllStoryDataData = new StoryProgressData[test.Length];

        int index = 0;
        foreach(var entry in test)
        {
            AllStoryDataData[index] = new StoryProgressData((StoryKeys)entry);
            index++;
        }

        if(convertDico)
            ConvertToDico();
    }

    void ConvertToDico()
    {
        _storyDico = new Dictionary<StoryKeys, StoryProgressData>();

        if(AllStoryDataData == null)
        {
            // Passes false so that rebuilding the array does not call back into ConvertToDico.
            Init(false);
        }

        for (int i = 0; i < AllStoryDataData.Length; i++)
        {
            if (!_storyDico.ContainsKey(AllStoryDataData[i].KeyEnum))
            {
                _storyDico.Add(AllStoryDataData[i].KeyEnum, AllStoryDataData[i]);
            }
        }
    }

    void ConvertToArray()
    {
        if (_storyDico == null)
            return;

        AllStoryDataData = new StoryProgressData[_storyDico.Count];
        // The array order follows the dictionary's enumeration order.
        AllStoryDataData = _storyDico.Values.ToArray();
    }

    public StoryProgressData GetStory(StoryKeys storyKey)
    {
        if (_storyDico.TryGetValue(storyKey, out var data))
        {
            return data;
        }

        // An unknown key gets a fresh -1/-1 entry stored in the dictionary, so later calls return
        // that same object.
        _storyDico.Add(storyKey, new StoryProgressData(storyKey));
        return _storyDico[storyKey];
    }

    public bool NeedToDisplayAnyStory()
    {
        return _storyDico.Any(a => a.Value.NeedShowStory());
    }

    public bool NeedToDisplayAnyStory(out StoryProgressData data)
    {
        // Reads the array rather than the dictionary and returns the first pending entry in array
        // order, or null if none is pending.
        data = AllStoryDataData.FirstOrDefault(a => a.NeedShowStory());
        return data != null;
    }

    public void OnBeforeSerializeCustom()
    {
        ConvertToArray();
    }

    public void OnAfterDeserializeCustom()
    {
        ConvertToDico();
    }
}
