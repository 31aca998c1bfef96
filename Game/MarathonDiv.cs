/*
 * Base for a marathon tab: it gets a seed and level list, builds one field per level and starts
 * the marathon with them. Start waits for the local serializer, then for the server manager,
 * before Init requests marathon data. The response uses a stored record for the seed and version
 * if one exists, else stores the server's list, else builds a list from the seed, stores it and
 * uploads it. CheckAndPopulate then builds the UI once. Subclasses supply the leaderboard type,
 * the version and the seed-to-levels rule. Open and Close set _isOpen, which Start and
 * OnClosedFinished apply to the GameObject.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public abstract class MarathonDiv : MonoBehaviour
{
    public RectTransform MainContentDiv;
    public MarathonLevelField MarathonLevelFieldPrefab;

    protected MarathonPanel _parentPanel;
    protected Levelpack _levelPackRef;
    protected SO_Level[] _levelSelection;
    public abstract string GetLeaderboardType { get; }

    /// <summary>
    /// The stored or newly made record for the current seed. It is null until the seed response
    /// arrives, and it is passed to MarathonDetail when this div becomes the open one.
    /// </summary>
    protected MarathonSerializedData _retrievedMarathonData;

    protected string _marathonSeed;
    public abstract string GetLeaderboardVersion { get; }
    public string MarathonSeed { get { return _marathonSeed; } }

    protected bool _isOpen;
    /// <summary>
    /// Ranks are requested from the server only on the first Open.
    /// </summary>
    protected bool _areRanksUpdated;

    /// <summary>
    /// Keeps fields from being added twice if a seed response arrives again.
    /// </summary>
    private bool _isPopulated;

    #region Marathon
    public void StartMarathon()
    {
        MarathonManager.StartMarathon(_levelSelection, _marathonSeed, GetLeaderboardVersion);
    }
    public abstract SO_Level[] GetLevelListFromSeed(string seed);
    #endregion

    #region Init
    void Awake()
    {
        _parentPanel = GetComponentInParent<MarathonPanel>();
        if (_parentPanel == null)
        {
            Debug.LogError("No MarathonPanel parent was found!");
        }
    }
    /// <summary>
    /// Needs _levelSelection from the seed response; after the first success, later calls only log
    /// a warning.
    /// </summary>
    protected void CheckAndPopulate()
    {
        if (_levelSelection == null)
        {
            Debug.LogError("LevelSelection is null, can't populate");
            return;
        }

        if (_isPopulated)
        {
            Debug.LogWarning("Div " + this.name + " is already populated, won't repopulate.");
            return;
        }

        Populate();
        _isPopulated = true;
    }
    protected virtual void Populate()
    {
        for (int i = 0; i < _levelSelection.Length; i++)
        {
            MarathonLevelField _newField = Instantiate(MarathonLevelFieldPrefab, MainContentDiv);
            _newField.LevelImage.sprite = _levelSelection[i].LevelDescSprite;
            _newField.LevelText.SetLocalisationKey(_levelSelection[i].LevelNameKey);
        }

        // Title images are filled from the same list after the per-level fields.
        PopulateImageArray(_levelSelection);
        Debug.Log(this.name + " populated successfully");
    }
    public virtual void OnPlay()
    {
        StartMarathon();
    }
    /// <summary>
    /// The GameObject is deactivated only after Init has run, so a div that is not open still sends
    /// its request.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new WaitUntil(() => MarathonManager.OwnMarathonSerializer.IsReady);

        _levelPackRef = GenericSingleton<GameManager>.Instance.LevelPack;

        yield return new WaitUntil(() => BrainCloudManager.IsReady);

        Init();

        gameObject.SetActive(_isOpen);
    }
    public virtual void Open()
    {
        _parentPanel.AnimatorSelf.SetTrigger("Center Reload");
        _isOpen = true;

        if (_areRanksUpdated == false)
        {
            _parentPanel.MarathonDetail.RequestUpdate(_marathonSeed);
            _areRanksUpdated = true;
        }
    }
    public virtual void Close()
    {
        _isOpen = false;
    }
    /// <summary>
    /// Applies _isOpen to the GameObject. When this div is the open one, it records the seed and
    /// version in MarathonManager and shows the stored ranks.
    /// </summary>
    public virtual void OnClosedFinished()
    {
        gameObject.SetActive(_isOpen);

        if (_isOpen)
        {
            MarathonManager.UpdateTempMarathonInfo(_marathonSeed, GetLeaderboardVersion);
            _parentPanel.MarathonDetail.DisplayDetailsFromData(_retrievedMarathonData);
        }
    }

    #region Brain cloud Init
    protected virtual void Init()
    {
        RequestSeed();
    }

    public virtual void RequestSeed()
    {
        BrainCloudManager.GetMarathonData(GetLeaderboardType, OnMarathonSeedResponse);
    }

    protected virtual string GetSeedFromData(BrainCloudManager.BCMarathonData data)
    {
        return data.seed;
    }

    protected virtual void OnMarathonSeedResponse(BrainCloudManager.BCMarathonData obj)
    {
        // Lookup order: a stored record for this seed and version. Failing that, a non-empty
        // server level list is stored (flag true) and read back. If neither applies,
        // _retrievedMarathonData stays null.
        _marathonSeed = GetSeedFromData(obj);

        //Check Local
        if (MarathonManager.OwnMarathonSerializer.TryGetSerializedData(_marathonSeed, GetLeaderboardVersion, out _retrievedMarathonData))
        {
            Debug.Log("Found local marathon => " + _retrievedMarathonData.GetID());
        }
        else if (!string.IsNullOrEmpty(obj.levelList))
        {
            Debug.Log("No data found locally for => " + _marathonSeed + ", generating data from server");
            if (MarathonManager.OwnMarathonSerializer.TryAddSerializedData(new MarathonSerializedData(obj, _marathonSeed), true))
            {
                Debug.Log("Successfully added new data");
                MarathonManager.OwnMarathonSerializer.TryGetSerializedData(_marathonSeed, GetLeaderboardVersion, out _retrievedMarathonData);
            }
            else
            {
                Debug.LogError("Failed adding new data !");
            }
        }

        //Change current selection
        if (_retrievedMarathonData == null)
        {
            // Only the null case generates levels locally; otherwise the record's AllLevels are
            // used.
            SendNewDataToServer();
        }
        else
        {
            Debug.Log("Received marathon seed");
            _levelSelection = _retrievedMarathonData.AllLevels;
        }

        CheckAndPopulate();
    }

    protected virtual void SendNewDataToServer()
    {
        Debug.LogError("No marathonData found");

        // If no list can be made from the seed, nothing is stored or uploaded. Otherwise the
        // record is stored locally (flag false) before the upload, and OnLevelListUploaded later
        // updates it.
        _levelSelection = GetLevelListFromSeed(_marathonSeed);
        if (_levelSelection == null)
        {
            Debug.LogError("Failed parsing levels for marathon.");
            return;
        }

        string _serialized = SerializeLevelArray(_levelSelection);

        _retrievedMarathonData = new MarathonSerializedData(_marathonSeed, GetLeaderboardVersion, _serialized);
        MarathonManager.OwnMarathonSerializer.TryAddSerializedData(_retrievedMarathonData, false);

        BrainCloudManager.CreateNewMarathon(GetLeaderboardType, _serialized, OnLevelListUploaded);
    }

    protected string SerializeLevelArray(SO_Level[] allLevels)
    {
        // Null levels are skipped and the IDs are joined with '#', so IDs a, b and c give "a#b#c".
        var result = from a in allLevels where (a != null) select a.LevelUniqueID;
        string[] _allLevelsToUpload = result.ToArray();
        return string.Join("#", _allLevelsToUpload);
    }

    private void OnLevelListUploaded(BrainCloudManager.BCMarathonData obj)
    {
        Debug.Log("Successfully uploaded level list");

        // The record is updated under the seed the server returned, with this div's version.
        if (MarathonManager.OwnMarathonSerializer.TryUpdateSerializedData(obj.seed, GetLeaderboardVersion, obj, true))
        {
            MarathonSerializedData _new;
            MarathonManager.OwnMarathonSerializer.TryGetSerializedData(obj.seed, GetLeaderboardVersion, out _new);
            Debug.Log("Updated local marathon data => " + obj.seed);
        }
        else
        {
            Debug.LogError("Failed to update marathon data !");
        }
    }
    #endregion

    #endregion

    #region Marathon Runtime
    public virtual void SetActive(bool active)
    {
        if (active)
        {
            Open();
        }
        else
        {
            Close();
        }
    }
    #endregion

    #region ImageArray
    /// <summary>
    /// Slot i shows level i if it exists; a missing level hides the slot, and also its parent when
    /// i is a multiple of 3. With 9 slots and 4 levels, slots 0–3 show, 4–8 hide, and the parent of
    /// slot 6 is hidden.
    /// </summary>
    protected void PopulateImageArray(SO_Level[] levelArray)
    {
        bool _addState;
        for (int i = 0; i < _parentPanel.ImageArrayTitle.Length; i++)
        {
            _addState = i < levelArray.Length;

            _parentPanel.ImageArrayTitle[i].gameObject.SetActive(_addState);
            if (_addState)
            {
                _parentPanel.ImageArrayTitle[i].transform.parent.gameObject.SetActive(true);
                _parentPanel.ImageArrayTitle[i].sprite = levelArray[i].LevelDescSprite;
                _parentPanel.ImageArrayTitle[i].color = _parentPanel.ImageArrayTitle[i].color.SetAlpha(1);
            }
            else if (i % 3 == 0)
            {
                _parentPanel.ImageArrayTitle[i].transform.parent.gameObject.SetActive(false);
            }
        }
    }
    #endregion
}
