/*
 * The local store of marathon records, written zipped to the marathon save file by SaveLoadManager. Init
 * reads the records saved earlier, then the store is ready; records are found, added and updated by seed
 * and leaderboard version, and autoSave writes the store at once.
 */
using System;
using System.Linq;

[Serializable]
public class MarathonSerializer
{
    public MarathonSerializedData[] AllSerializedData = new MarathonSerializedData[0];

    [NonSerialized]
    private bool _isReady;
    public bool IsReady => _isReady;

    public void Init()
    {
        AllSerializedData = SaveLoadManager.LoadMarathonData() ?? new MarathonSerializedData[0];
        _isReady = true;
    }

    public void Save()
    {
        SaveLoadManager.SaveMarathonData(this);
    }

    public bool TryGetSerializedData(string seed, string version, out MarathonSerializedData data)
    {
        data = Array.Find(AllSerializedData, a => a.Seed == seed && a.Version == version);
        return data != null;
    }

    /// <summary>
    /// Adds the record unless one with its seed and version is there already
    /// </summary>
    public bool TryAddSerializedData(MarathonSerializedData data, bool autoSave)
    {
        if (TryGetSerializedData(data.Seed, data.Version, out _))
            return false;

        AllSerializedData = AllSerializedData.Append(data).ToArray();
        if (autoSave)
            Save();
        return true;
    }

    /// <summary>
    /// Takes the server's level list into the record of this seed and version, if there is one
    /// </summary>
    public bool TryUpdateSerializedData(string seed, string version, BrainCloudManager.BCMarathonData marathonData, bool autoSave)
    {
        if (!TryGetSerializedData(seed, version, out MarathonSerializedData data))
            return false;

        data.SetLevels(marathonData.levelList);
        if (autoSave)
            Save();
        return true;
    }
}
