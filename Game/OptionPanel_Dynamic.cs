/*
 * Builds an options menu at runtime once the game manager, a Rewired player and the saved game
 * data are ready. It scans public GameData fields that carry OptionDynamicAttribute and
 * instantiates a matching field prefab for each one, grouped into sub-panels named by the first
 * segment of the attribute path. It then adds the designer-made custom panels and links controller
 * navigation. Fields edit a cloned TempGameData, and IsDirty is set from outside. Leaving a
 * sub-panel or the menu while IsDirty is true opens an apply prompt, and apply or cancel then runs
 * the stored callback. Cancel, submit and escape input go first to any field being edited.
 */
using FluffyUnderware.Curvy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OptionPanel_Dynamic : MenuPanel
{
    /// <summary>
    /// Localisation key format for each sub-panel button; the panel name is lowercased, so a panel
    /// named "Audio" gives option_button_audio.
    /// </summary>
    public const string OPTION_BUTTON_TITLE = "option_button_{0}";

    [Header("Static refs")]
    public Animator ApplyAnimator;
    public Button ReturnButton;
    public Button ApplyFirstSelected;
    /// <summary>
    /// While true, leaving a sub-panel or the menu first asks whether to apply; it is cleared after
    /// apply or cancel and on Open.
    /// </summary>
    private bool _isDirty;
    
    [Space]
    public Transform SubPanelParent;
    public Transform SubPanelButtonParent;
    public StringParser DescriptionTitle;
    public StringParser DescriptionText;
    [Space]
    public OptionSubPanel SubPanelPrefab;
    public OptionSubPanel_Button SubPanelButtonPrefab;
    public GameObject SpacePrefab;

    [Header("Fields")]
    public OptionFieldBase[] OptionFieldsAvailable;

    [Header("Custom Panels")]
    public OptionSubPanel[] CustomPanels;

    [Header("Dynamic Refs")]
    public Selectable OnCloseSelectable;

    
    /// <summary>
    /// Working copy that fields edit. It is replaced by a new clone when option data changes, when
    /// the menu opens and on cancel, so unapplied edits are lost at those points.
    /// </summary>
    private GameData _tempGameData = new GameData();
    public GameData TempGameData { get { return _tempGameData; } }
    private Dictionary<string, OptionFieldBase> _optionFieldDictionnary = new Dictionary<string, OptionFieldBase>();

    /// <summary>
    /// Creation order sets the vertical order of the sub-panel buttons in navigation, and index 0
    /// is the panel shown on Open.
    /// </summary>
    private List<OptionSubPanel> _subPanelsCreated = new List<OptionSubPanel>();
    /// <summary>
    /// Lookup by panel name, so every field that shares a path prefix lands in the same sub-panel.
    /// </summary>
    private Dictionary<string, OptionSubPanel> _subPanelCreatedDico = new Dictionary<string, OptionSubPanel>();

    private OptionSubPanel _subPanelActive;
    /// <summary>
    /// Non-null only while the apply prompt is waiting; Close uses it to detect that the prompt is
    /// showing.
    /// </summary>
    private Action _postApplyAction;

    public bool IsDirty { get { return _isDirty; } set { _isDirty = value; } }

    protected override void Awake()
    {
        base.Awake();
        // Setup runs in a coroutine because it needs managers and loaded data that may not exist
        // yet during Awake.
        StartCoroutine(WaitForRewired());
    }

    private void OnGamedataChange(GameData newData)
    {
        // Fields edit a clone, so the data object passed in stays unchanged.
        _tempGameData = newData.Clone();
        UpdateAllFields();
    }
    
    private IEnumerator WaitForRewired()
    {
        // The three waits run in sequence. The change subscription is added only after
        // InitializeOptions, so change events never reach a menu that has no fields yet.
        yield return new WaitForManager<GameManager>();
        yield return new WaitUntil(() => GameManager.ActiveRewiredPlayer != null);
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);
        _tempGameData = OptionManager.GameDataLoaded.Clone();
        InitializeOptions();
        OptionManager.OnOptionChanged += OnGamedataChange;
    }


    #region Init Process


    /// <summary>
    /// Order matters: prefabs must be indexed before the scan, custom panels are created after the
    /// scanned ones and so come later in the button order, and navigation needs every panel to
    /// exist.
    /// </summary>
    void InitializeOptions()
    {
        ClearDesc();

        PopulateFieldDico();
        ScanGameData();
        GenerateCustomPanels();

        ProcessButtonNavigation();

        // The first sub-panel's button becomes the menu's initial selection.
        if (_subPanelsCreated.Count != 0)
            FirstSelected = _subPanelsCreated[0].ParentButtonRef.TargetButton;

        _animator.ResetTrigger("Center Reload");
    }

    void PopulateFieldDico()
    {
        for (int i = 0; i < OptionFieldsAvailable.Length; i++)
        {
            if (OptionFieldsAvailable[i] == null)
            {
                Debug.LogError("option field is null! wat ?", this);
                continue;
            }

            if (OptionFieldsAvailable[i].TypeName == null)
            {
                Debug.LogError("option field typename is null! wat ?", this);
                continue;
            }

            // A duplicate TypeName is skipped, so the first prefab in the array for that type is
            // the one used.
            if (!_optionFieldDictionnary.ContainsKey(OptionFieldsAvailable[i].TypeName))
                _optionFieldDictionnary.Add(OptionFieldsAvailable[i].TypeName, OptionFieldsAvailable[i]);
            else
                Debug.Log("OptionField dictionnary already contains field with typename => " + OptionFieldsAvailable[i].TypeName);
        }

    }

    void ScanGameData()
    {
        // GetFields() returns the public fields of GameData. A field that has several
        // OptionDynamicAttribute instances produces one option per attribute.
        FieldInfo[] fields = typeof(GameData).GetFields();

        for (int i = 0; i < fields.Length; i++)
        {
            var customAttributes = fields[i].GetCustomAttributes<OptionDynamicAttribute>() as OptionDynamicAttribute[];
            for (int j = 0; j < customAttributes.Length; j++)
            {
                // An attribute whose ConsoleDependency is not valid for the current platform
                // produces no field.
                if (customAttributes[j] != null && OptionManager.CheckConsoleIsValid(customAttributes[j].ConsoleDependency))
                    CreateField(fields[i], customAttributes[j]);
            }
        }
    }

    void GenerateCustomPanels() 
    {
        // Custom
        for (int i = 0; i < CustomPanels.Length; i++)
        {
            // A skipped panel gets no button and no navigation entry.
            if (!OptionManager.CheckConsoleIsValid(CustomPanels[i].ConsoleDependency))
            {
                Debug.LogFormat("Skip panel {0}", CustomPanels[i].PanelName);
                continue;
            }

            // The custom panel prefab is instantiated, along with its own ParentButtonRef as the
            // button prefab.
            OptionSubPanel tempPanel = CreateSubPanel(CustomPanels[i], CustomPanels[i].ParentButtonRef, CustomPanels[i].PanelName);
            for (int j = 0; j < tempPanel.ChildOptionFields.Count; j++)
            {
                // Custom fields get only their owning panel, with no reflected field or attribute.
                tempPanel.ChildOptionFields[j].Init(tempPanel, null, null);
            }
        }

    }

    void CreateField(FieldInfo prop, OptionDynamicAttribute attribute) 
    {
        OptionFieldBase fieldToSpawn = null;

        // Enum fields have no prefab of their own; they reuse the prefab registered for int.
        if (prop.FieldType.IsEnum)
        {
            if (_optionFieldDictionnary.ContainsKey(typeof(int).ToString()))
            {
                fieldToSpawn = _optionFieldDictionnary[typeof(int).ToString()];
            }
            else
            {
                Debug.LogError("OptionFieldDictionnary doesn't contains a definition for Int, can't add Option Field for enum");
            }
        }
        else
        { 
            if (_optionFieldDictionnary.ContainsKey(prop.FieldType.ToString()))
            {
                fieldToSpawn = _optionFieldDictionnary[prop.FieldType.ToString()];
            }
            else
            {
                Debug.Log("Couldn't find any suitable type for prop " + prop.FieldType.ToString());
                return;
            }
        }

        if (!OptionManager.CheckConsoleIsValid(attribute.ConsoleDependency))
        {
            Debug.LogFormat("Skipping option \"{0}\" because it is not valid for the current console.", prop.Name);
            return;
        }

        // The sub-panel name is the text before the first slash, or the whole path if there is
        // none: "Video/Quality" gives "Video", and "Audio" gives "Audio".
        int slashPos = attribute.Path.IndexOf('/');
        string subPanelNeeded = attribute.Path.Substring(0, slashPos == -1? attribute.Path.Length : slashPos);

        OptionSubPanel reference = null;
        if (!_subPanelCreatedDico.TryGetValue(subPanelNeeded, out reference))         
        {
            // The first field that uses a new prefix creates its panel, so panels appear in the
            // order their first fields are scanned.
            reference = CreateSubPanel(SubPanelPrefab, SubPanelButtonPrefab, subPanelNeeded);
        }

        // create space
        if (prop.GetCustomAttribute<SpaceAttribute>() != null)
        {
            // Unity's SpaceAttribute on the GameData field adds a spacer object before the option
            // inside the panel.
            Instantiate(SpacePrefab, reference.Container);
        }

        // Create field
        OptionFieldBase newOption = Instantiate(fieldToSpawn, reference.Container);
        newOption.Init(reference, prop, attribute);
    }


    OptionSubPanel CreateSubPanel(OptionSubPanel panelPrefab, OptionSubPanel_Button buttonPrefab, string panelName)
    {
        // The check only logs a warning; the panel is still created.
        if (!OptionManager.CheckConsoleIsValid(panelPrefab.ConsoleDependency))
        {
            Debug.LogWarningFormat("Panel {0} is not valid for current console, creating anyway to avoid bugs.", panelName);
        }

        OptionSubPanel spawnedPanel = Instantiate(panelPrefab, SubPanelParent);

        spawnedPanel.PanelName = panelName;
        // The button is made before the panel is registered, so ParentButtonRef is already set
        // when navigation is built.
        CreateNewPanelButton(spawnedPanel, buttonPrefab);

        spawnedPanel.ParentPanel = this;

        _subPanelsCreated.Add(spawnedPanel);
        
        // A duplicate name still gets a button and an entry in _subPanelsCreated, but the
        // dictionary keeps the first panel, so later fields with that prefix go to the first one.
        if (!_subPanelCreatedDico.ContainsKey(spawnedPanel.PanelName))
            _subPanelCreatedDico.Add(spawnedPanel.PanelName, spawnedPanel);
        else
            Debug.LogErrorFormat("Panel \"{0}\" already exists, can't add to panel dico", spawnedPanel.PanelName);

        return spawnedPanel;
    }

    OptionSubPanel_Button CreateNewPanelButton(OptionSubPanel parentPanel, OptionSubPanel_Button prefabToSpawn)
    {
        var newButton = Instantiate(prefabToSpawn, SubPanelButtonParent);

        parentPanel.ParentButtonRef = newButton;

        newButton.ParentPanel = this;
        newButton.TargetSubPanel = parentPanel;

        newButton.TitleStringParser.ForceText(string.Format(OPTION_BUTTON_TITLE, parentPanel.PanelName.ToLower())); // little hack to have localization updated right after 
        newButton.TitleStringParser.SetLocalisationKey(string.Format(OPTION_BUTTON_TITLE, parentPanel.PanelName.ToLower()));

        // A click goes through the button's own handler, which checks for unapplied changes before
        // switching panels.
        newButton.TargetButton.onClick.AddListener(newButton.OnClickAction);

        return newButton;
    }
    #endregion

    #region Open / Close
    public override void SwitchTo(MenuPanel targetPanel)
    {
        // The target panel opens only after any apply prompt is resolved. ForceClose runs inside
        // that callback, so this menu closes even when no prompt was needed.
        Close(() =>
        {
            ForceClose();
            targetPanel.Open();
        });
    }

    public override void Open()
    {
        base.Open();

        // Reloads the working copy from saved data on every open, which drops earlier unapplied
        // edits. At least one sub-panel must exist for the next lines to work.
        OnGamedataChange(OptionManager.GameDataLoaded);
        _isDirty = false;
        SwitchToSubPanel(_subPanelsCreated[0]);

        OnMaskClose();
        // If the detail view is already marked open, a reload trigger replays its animation.
        if(_animator.GetBool("Detail IsOpen"))
            _animator.SetTrigger("Detail Reload");
        _animator.SetBool("Detail IsOpen", true);
    }

    public override void Close()
    {
        // A close request while the prompt is showing acts as cancel: edits are reverted and the
        // stored action runs through CancelModifications.
        if (_postApplyAction != null)
        {
            CancelModifications();
            return;
        }
        
        CheckIfNeedApply(ForceClose);
    }

    /// <summary>
    /// When a prompt is already open, the stored action runs first through CancelModifications and
    /// this callback runs after it. Otherwise the callback waits on the apply check.
    /// </summary>
    public void Close(Action callback)
    {
        if(_postApplyAction != null)
        {
            CancelModifications();
            
            if(callback != null)
                callback();

            return;
        }
        
        CheckIfNeedApply(callback);
    }

    void ForceClose()
    {
        // Cleared so that OnMaskClose does not reopen a sub-panel after the menu has closed.
        _subPanelActive = null;
        base.Close();

        _animator.ResetTrigger("Detail Reload");
        _animator.SetBool("Detail IsOpen", false);
    }
    #endregion

    public void SwitchToSubPanel(OptionSubPanel targetPanel)
    {
        _subPanelActive = targetPanel;
        // Rebuilt so that Right on the sub-panel buttons points at the newly active panel's first
        // field.
        ProcessButtonNavigation();

        _animator.ResetTrigger("Center Reload");
        _animator.SetTrigger("Center Reload");
    }   


    #region Apply / Cancel actions

    public void CheckIfNeedApply(Action callback)
    {
        if (_isDirty)
        {
            // The callback is stored, not run, and executes only when ApplyModification or
            // CancelModifications is chosen.
            AskForApply(callback);
        }
        else
        {
            if(callback != null)
                callback();
        }
    }

    public void AskForApply(Action callBack)
    {
        ApplyAnimator.SetBool("Apply Open", true);

        // WaitForSecondsRealtime ignores timeScale, so the apply button is still selected after
        // 0.1 s while the game is paused.
        StartCoroutine(SelectApplyButtonDelay());
        _postApplyAction = callBack;
    }

    IEnumerator SelectApplyButtonDelay()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        ApplyFirstSelected.Select();
    }


    public void ApplyModification()
    {
        // Data is saved only on apply; cancel re-applies the loaded data without saving.
        OptionManager.Instance.ApplyGameSettings(_tempGameData);
        OptionManager.SaveGameData();

        DoPostApplyCallBack();
    }

    public void CancelModifications()
    {
        // Reverting also re-applies the loaded data through ApplyGameSettings, so the active
        // settings match the saved ones again.
        _tempGameData = OptionManager.GameDataLoaded.Clone();
        OptionManager.Instance.ApplyGameSettings(_tempGameData);

        UpdateAllFields();
        DoPostApplyCallBack();
    }

    private void DoPostApplyCallBack()
    {
        _isDirty = false;
        ApplyAnimator.SetBool("Apply Open", false);
        
        // Cleared after it runs so the same action cannot fire twice, and so Close no longer sees
        // a pending prompt.
        _postApplyAction?.Invoke();        
        _postApplyAction = null;
    }
    #endregion

    /// <summary>
    /// Closes every open sub-panel and then reopens only the active one if this menu is open. When
    /// the menu is closed, selection moves to OnCloseSelectable.
    /// </summary>
    public override void OnMaskClose()
    {
        // set child panel state
        for (int i = 0; i < _subPanelsCreated.Count; i++)
        {
            if (_subPanelsCreated[i].IsOpen)
            {
                _subPanelsCreated[i].OnClose();
            }
        }

        if (IsOpen)
        {
            _subPanelActive?.OnOpen();
        }
        else 
            
        {
            OnCloseSelectable?.Select();
        }
    }

    void ProcessButtonNavigation()
    {
        if(_subPanelsCreated.Count == 0) 
            return;

        Selectable firstActivePanelSelectableElement = null;
        if (_subPanelActive != null && _subPanelActive.ChildOptionFields.Count != 0)
        {
            // Right from any sub-panel button jumps here; the value stays null when no panel is
            // active or the active panel has no fields.
            firstActivePanelSelectableElement = _subPanelActive.ChildOptionFields?[0].OwnSelectable;
        }
        
        // The return button's up goes to the last panel button and its down goes to the first,
        // which closes the vertical loop.
        ReturnButton.MakeNav(_subPanelsCreated[_subPanelsCreated.Count -1].ParentButtonRef.TargetButton, _subPanelsCreated[0].ParentButtonRef.TargetButton);
        
        // Link top one and bottom one (loop)
        for (int i = 0; i < _subPanelsCreated.Count; i++)
        {
            _subPanelsCreated[i].ParentButtonRef.TargetButton.MakeNav(
                i == 0? ReturnButton : _subPanelsCreated[i - 1].ParentButtonRef.TargetButton, // Up
                i == _subPanelsCreated.Count - 1? ReturnButton : _subPanelsCreated[i + 1].ParentButtonRef.TargetButton, // Down
                null // Left
                , firstActivePanelSelectableElement // Right
                , true);
        }

        // Each sub-panel then links its own fields.
        for (int i = 0; i < _subPanelsCreated.Count; i++)
        {
            _subPanelsCreated[i].ProcessNavigation();
        }
    }

    public void OnPressCancel()
    {
        if (!this.IsOpen)
            return;

        if (EventSystem.current == null) 
            return;

        if (EventSystem.current.currentSelectedGameObject == null) 
            return;

        if (_subPanelActive == null) 
            return;

        // For suboption end editing before any action
        for (int i = 0; i < _subPanelActive.ChildOptionFields.Count; i++)
        {
            // The first field found editing takes the cancel, and the rest of the handling is
            // skipped.
            if (_subPanelActive.ChildOptionFields[i].IsEditing)
            {
                _subPanelActive.ChildOptionFields[i].CancelUpdate();
                return;
            }
        }

        // Cancel from inside the active panel moves selection back to its button; from anywhere
        // else it fires the return button's click.
        if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(_subPanelActive.transform))
        {
            _subPanelActive.ParentButtonRef.TargetButton.Select();
        }
        else
        {
            ReturnButton.onClick?.Invoke();            
        }
    }

    public void OnPressSubmit()
    {
        if (!this.IsOpen)
            return;

        if (_subPanelActive == null)
            return;

        // For suboption end editing before any action
        for (int i = 0; i < _subPanelActive.ChildOptionFields.Count; i++)
        {
            if (_subPanelActive.ChildOptionFields[i].IsEditing)
            {
                // Submit acts only on a field that is editing; otherwise it does nothing here.
                _subPanelActive.ChildOptionFields[i].SubmitUpdate();
                return;
            }
        }
    }

    public void OnPressEscape()
    {
        if (!this.IsOpen)
            return;

        if (EventSystem.current == null)
            return;

        if (EventSystem.current.currentSelectedGameObject == null)
            return;

        if (_subPanelActive == null)
            return;

        // For suboption end editing before any action
        for (int i = 0; i < _subPanelActive.ChildOptionFields.Count; i++)
        {
            if (_subPanelActive.ChildOptionFields[i].IsEditing)
            {
                _subPanelActive.ChildOptionFields[i].CancelUpdate();
                return;
            }
        }

        // Unlike cancel, escape fires the return button wherever the selection is.
        ReturnButton.onClick?.Invoke();
    }

    public void UpdateAllFields()
    {
        for (int i = 0; i < _subPanelsCreated.Count; i++)
        {
            // Refreshes the displayed values on every sub-panel, closed ones included.
            _subPanelsCreated[i].UpdateFields();
        }
    }

    public void UpdateDesc(string titleKey, string descKey)
    {
        // The raw key is forced as text first and then set as the localisation key, the same way
        // the sub-panel button titles are handled.
        DescriptionTitle.ForceText(titleKey);
        DescriptionTitle.SetLocalisationKey(titleKey);

        DescriptionText.ForceText(descKey);
        DescriptionText.SetLocalisationKey(descKey);
    }

    public void ClearDesc()
    {
        // Only the text is cleared; the localisation keys are left unchanged.
        DescriptionTitle.ForceText("");

        DescriptionText.ForceText("");
    }

    protected override void OnDestroy()
    {
        // Removes the static subscription so a destroyed menu is not called. If the setup
        // coroutine never finished, nothing was subscribed and this removes nothing.
        OptionManager.OnOptionChanged -= OnGamedataChange;
        base.OnDestroy();
    }
}
