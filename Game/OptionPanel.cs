/*
 * Options menu that edits a cloned copy of the saved GameData and writes it back when the panel
 * closes dirty or SaveChanges is called. Each setter marks the copy dirty. Resolution, full screen
 * and the three FMOD volume buses take effect immediately; the other settings reach OptionManager
 * only through SaveChanges. DiscardChanges restores the saved copy and reapplies its live
 * settings, and a changed display name is sent through GameSparks before saving.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class OptionPanel : MenuPanel {

    [SerializeField] PostProcessProfile _worldPostProcessProfile, _generalPostProcessProfile, _introCamPostProcessProfile;
    OptionDiv[] _childrenOptionDiv;
    bool _isDirty;

    /// <summary>
    /// Working copy edited by the setters; Open and DiscardChanges replace it with a fresh clone.
    /// </summary>
    GameData _tempGameData = new GameData();

    #region Monobehaviour Methods

    protected override void Awake() {
        base.Awake();
        _childrenOptionDiv = GetComponentsInChildren<OptionDiv>(true);

        // Activating every section lets each OptionDiv run Start and cache its panel and animator
        // before it is opened or closed.
        for (int i = 0; i < _childrenOptionDiv.Length; i++) _childrenOptionDiv[i].gameObject.SetActive(true);

        StartCoroutine(WaitForSaveLoadManager());
    }

    System.Collections.IEnumerator WaitForSaveLoadManager() {
        // Waits for SaveLoadManager before touching the saved GameData, and loads the data here if
        // it is not loaded yet.
        yield return new WaitForManager<SaveLoadManager>();

        if (!OptionManager.GameDataIsLoaded) {
            Debug.LogWarning("Option panel forced load GameData");
            OptionManager.LoadGameData();
        }

        UpdateFieldValue();
    }

    void UpdateFieldValue() {
        var array = GetComponentsInChildren<OptionInteractable>(true);
    }
    #endregion

    public override void Open() {
        base.Open();

        _childrenOptionDiv[0]?.Open();
        // Edits start from a clone, so the saved data changes only on save.
        _tempGameData = OptionManager.GameDataLoaded.Clone();
        _isDirty = false;
    }

    public override void Close() {

        // A dirty copy is saved only when the panel goes from open to closed.
        if (!IsOpen) {
            Debug.Log("Prevent close save if not open");
            return;
        }

        base.Close();

        // Closing with unsaved edits saves them rather than discarding them.
        if (_isDirty) {
            Debug.Log("Prompt save changes on option close if isdirty.");
            SaveChanges();
        }
    }

    public void CloseAllGameDivs() {
        for (int i = 0; i < _childrenOptionDiv.Length; i++) _childrenOptionDiv[i].Close();
    }

    #region CALLED BY OPTION VIEW
    public void SaveChanges() {
        Debug.Log("Saving changes.");
        _isDirty = false;
        // Settings are applied first. The name check below still compares against the loaded data,
        // which stays unchanged until SaveTempDataObj.
        GenericSingleton<OptionManager>.Instance.ApplyGameSettings(_tempGameData);

        // A clone is sent, so the name request carries the values as they are at this moment.
        if (_tempGameData.DisplayedName != OptionManager.GameDataLoaded.DisplayedName)
            UpdatePlayerName(_tempGameData.Clone());
        else SaveTempDataObj(_tempGameData);
    }

    void SaveTempDataObj(GameData targetObjectDataToSave) {
        _tempGameData = targetObjectDataToSave;

        // From here on, the working copy and OptionManager.GameDataLoaded are one object until
        // Open or DiscardChanges clones again.
        OptionManager.GameDataLoaded = _tempGameData;
        OptionManager.SaveGameData();
        Debug.Log("Changes Saved.");

        UpdateFieldValue();
    }

    void UpdatePlayerName(GameData targetGameDataToSave) {
        Debug.Log("Waiting for name upload");
        // The local save runs in the callback whether or not the server reported an error.
        new GameSparks.Api.Requests.ChangeUserDetailsRequest().SetDisplayName(targetGameDataToSave.DisplayedName).Send((response) => {

            if (response.HasErrors) Debug.LogError("Error updating displayName => " + response.JSONString);
            else Debug.Log("Display name updated to => " + targetGameDataToSave.DisplayedName);

            SaveTempDataObj(targetGameDataToSave);
        });
    }

    public void DiscardChanges() {
        _tempGameData = OptionManager.GameDataLoaded.Clone();
        _isDirty = false;
        // Height is width times 0.5625, a 16:9 ratio, so 1920 gives 1080. An out-of-range index
        // leaves the resolution as it is.
        if (_tempGameData.Resolution < GameData.AvailableResolutions.Length)
            Screen.SetResolution(GameData.AvailableResolutions[_tempGameData.Resolution], Mathf.FloorToInt(GameData.AvailableResolutions[_tempGameData.Resolution] * .5625f), _tempGameData.FullScreen);
        // Volumes are stored on a 0 to 100 scale and divided for the VCA, so 75 becomes 0.75.
        FMODUnity.RuntimeManager.GetVCA("vca:/Master").setVolume(_tempGameData.MasterVolume / 100);
        FMODUnity.RuntimeManager.GetVCA("vca:/Music").setVolume(_tempGameData.MusicVolume / 100);
        FMODUnity.RuntimeManager.GetVCA("vca:/SFX").setVolume(_tempGameData.SFXVolume / 100);
    }
    #endregion

    #region Personalization

    public void SetGlobalPlayerName(string newName) {
        // Strips every character outside letters, digits, space and the symbols < / # > _ . = -,
        // then caps the name at 500 characters. For example, "Bob!!" becomes "Bob".
        newName = new System.Text.RegularExpressions.Regex("([^a-z0-9A-Z</#> _.=-])+").Replace(newName, "");
        string professionalName = newName.Substring(0, Mathf.Min(newName.Length, 500));

        _tempGameData.DisplayedName = professionalName;
        _isDirty = true;
    }

    public void ClearAllReplayData() => SaveLoadManager.RemoveAllReplays();

    #endregion

    #region Video

    public void SetResolution(int optionSelected) {
        // An index past the table is ignored, but the panel is still marked dirty.
        if (GameData.AvailableResolutions.Length > optionSelected) {
            _tempGameData.Resolution = optionSelected;
            Screen.SetResolution(GameData.AvailableResolutions[_tempGameData.Resolution], Mathf.FloorToInt(GameData.AvailableResolutions[_tempGameData.Resolution] * .5625f), _tempGameData.FullScreen);
            Debug.Log("Should add a timeout popup to ask if resolution is fine.");
        }
        _isDirty = true;
    }

    public void SetFullScreen(bool newValue) {
        _tempGameData.FullScreen = newValue;
        _isDirty = true;
        // Reapplies the current resolution with the new window mode.
        Screen.SetResolution(GameData.AvailableResolutions[_tempGameData.Resolution], Mathf.FloorToInt(GameData.AvailableResolutions[_tempGameData.Resolution] * .5625f), _tempGameData.FullScreen);
    }

    public void SetAntiAliasing(bool newValue) {
        _tempGameData.AntiAliasing = newValue;
        _isDirty = true;
    }

    public void SetMotionBlur(bool newValue) {
        _tempGameData.MotionBlur = newValue;
        _isDirty = true;
    }

    public void SetScreenSpaceReflexion(bool newValue) {
    }

    public void SetVsync(int newValue) {
        _tempGameData.Vsync = newValue;
        _isDirty = true;
    }

    public void SetMaxFPS(int newValue) {
        _isDirty = true;
        _tempGameData.MaxFps = newValue;
    }

    #endregion

    #region Control
    public void SetLookYInversion(bool newValue) {
        _tempGameData.LookYInversion = newValue;
        _isDirty = true;
    }

    public void SetXSensitivity(float newValue) {
        _tempGameData.XSensitivity = newValue;
        _isDirty = true;
    }

    public void SetYSensitivity(float newValue) {
        _tempGameData.YSensitivity = newValue;
        _isDirty = true;
    }
    #endregion

    #region Audio
    public void SetMasterVolume(float newValue) {
        _tempGameData.MasterVolume = newValue;
        _isDirty = true;
        FMODUnity.RuntimeManager.GetVCA("vca:/Master").setVolume(_tempGameData.MasterVolume / 100);
    }

    public void SetMusicVolume(float newValue) {
        _tempGameData.MusicVolume = newValue;
        _isDirty = true;
        FMODUnity.RuntimeManager.GetVCA("vca:/Music").setVolume(_tempGameData.MusicVolume / 100);
    }

    public void SetSFXVolume(float newValue) {
        _tempGameData.SFXVolume = newValue;
        _isDirty = true;
        FMODUnity.RuntimeManager.GetVCA("vca:/SFX").setVolume(_tempGameData.SFXVolume / 100);
    }
    #endregion
}
