/*
 * Lets the player rebind one Rewired action for one axis pole from a primary and a secondary
 * button, each listening to keyboard and mouse at once through its own InputMapper. Mapper
 * contexts are built only once the Rewired player exists and are rebuilt before every listen, so
 * they point at the current element maps. Clicking a slot starts its keyboard and mouse mappers
 * together; whichever stops first stops its partner, re-enables both buttons and clears the
 * panel's waiting state. Conflicts are settled against the static allow and ignore groups, and the
 * labels are redrawn as sprite tags from the bindings.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using Rewired;

public class OptionField_Control : OptionFieldUI<Button>
{
    /// <summary>
    /// Button for the secondary binding slot; TargetSelectable from the base class is the primary
    /// slot.
    /// </summary>
    public Button SecondarySelectable = null;

    /// <summary>
    /// Labels for the two slots, filled by UpdateDisplayedValue with a sprite tag or left empty
    /// when the slot has no binding.
    /// </summary>
    [Space, SerializeField] private TextMeshProUGUI _textMeshPrimary = null;
    [SerializeField] private TextMeshProUGUI _textMeshSecondary = null;
    /// <summary>
    /// Plays the "Error" trigger set by ErrorBlink.
    /// </summary>
    [Space, SerializeField] private Animator _animator = null;
    [Header("Action")]
    public string ActionName;
    public string CategoryName;

    /// <summary>
    /// Copied into every mapping context as the action range to assign.
    /// </summary>
    public Rewired.AxisRange AxisRange = AxisRange.Full;

    [Header("Input")]
    public Rewired.Pole AxisContribution = Pole.Positive;

    /// <summary>
    /// Format for a TextMeshPro inline sprite; a name X becomes &lt;sprite name="X"&gt;.
    /// </summary>
    private const string IconText = "<sprite name=\"{0}\">";

    public override string TypeName => "Control";
    
    /// <summary>
    /// One mapper per slot and device; a slot's keyboard and mouse mappers always run as a pair.
    /// </summary>
    private InputMapper _inputMapperPrimaryKeyboard = new InputMapper();
    private InputMapper _inputMapperPrimaryMouse = new InputMapper();

    private InputMapper _inputMapperSecondaryKeyboard = new InputMapper();
    private InputMapper _inputMapperSecondaryMouse = new InputMapper();

    /// <summary>
    /// All four mappers, so stops, options and event hookups can be done in one loop.
    /// </summary>
    InputMapper[] _allMappers;

    InputMapper.Options _mapperOptions;

    /// <summary>
    /// Targets for the mappers, rebuilt by GenerateContext before each listen so each names the
    /// element map it will replace.
    /// </summary>
    InputMapper.Context _contextPrimaryKeyboard;
    InputMapper.Context _contextPrimaryMouse;
    InputMapper.Context _contextSecondaryKeyboard;
    InputMapper.Context _contextSecondaryMouse;

    InputAction _foundAction;

    /// <summary>
    /// Each entry is one comma-joined group; a conflict between two actions is accepted when both
    /// names occur in the same group. The test is a substring search on the joined string.
    /// </summary>
    public static readonly string[] AllowedConflicts = { "MenuNavigationBackward,MenuNavigationForward,MenuNavigationLeft,MenuNavigationRight,MenuSelect", "Movement,MenuNavigationUp,MenuNavigationDown,MenuNavigationLeft,MenuNavigationRight,MenuSelect" };
    
    /// <summary>
    /// If the conflicting action's name occurs as a substring of any group here, the conflict is
    /// not counted, whatever action is being rebound.
    /// </summary>
    public static readonly string[] IgnoredConflicts = { "Move Back,Move Forward,Move Left,Move Right,Power Ups,Select Character,Focus,Next Item,Previous Item,Toggle Minimap", "Rock,Paper,Scissor,Gesture_01,Gesture_02,Gesture_03" };

    /// <summary>
    /// Keys refused as new bindings by OnControllerInput. Escape and Backspace are caught before
    /// this check because they act as cancel and clear.
    /// </summary>
    public static readonly KeyCode[] KeyBlackList = new []
    {
        KeyCode.Return,
        KeyCode.KeypadEnter,
        KeyCode.Backspace,
        KeyCode.Escape,
        KeyCode.Numlock,
        KeyCode.CapsLock,
		
        KeyCode.DownControl,
        KeyCode.DownAlt,

        KeyCode.F1,
        KeyCode.F2,
        KeyCode.F3,
        KeyCode.F4,
        KeyCode.F5,
        KeyCode.F6,
        KeyCode.F7,
        KeyCode.F8,
        KeyCode.F9,
        KeyCode.F10,
        KeyCode.F11,
        KeyCode.F12,

        KeyCode.Menu,
        KeyCode.F13,
        KeyCode.F14,
        KeyCode.F15,
        KeyCode.F16,
        KeyCode.F17,
        KeyCode.F18,
        KeyCode.F19,
        KeyCode.F20,
        KeyCode.F21,
        KeyCode.F22,
        KeyCode.F23,
        KeyCode.F24,
        KeyCode.F25,
        KeyCode.F26,
        KeyCode.F27,
        KeyCode.F28,
        KeyCode.F29,
        KeyCode.F30,
        KeyCode.Insert,
        KeyCode.Home,
        KeyCode.PageUp,
        KeyCode.PageDown
    };

    public override void Init(OptionSubPanel parentPanel, System.Reflection.FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        
        // Must run before any mapper is touched; ConfigureMappers, StopAllMappers and
        // DefaultHandleStopListen all loop over this array.
        _allMappers = new[]{ _inputMapperPrimaryKeyboard, _inputMapperPrimaryMouse, _inputMapperSecondaryKeyboard, _inputMapperSecondaryMouse };
        // Resolved here because GetFieldName reads the action's type to decide on the pole suffix.
        _foundAction = ReInput.mapping.GetAction(ActionName);
        base.Init(parentPanel, fieldToUpdate, attribute);
        // Context building needs GameManager.ActiveRewiredPlayer, so it waits for this callback
        // instead of running in Init.
        GameManager.GetRewiredPlayerOrWait(OnRewiredPlayerFound);
    }

    private void OnRewiredPlayerFound(Player unused)
    {
        GenerateContext();
        ConfigureMappers();
    }

    /// <summary>
    /// Each option field control get 4 context, 4 mappers, one for each primary / secondary in keyboard / Mouse
    /// </summary>
    private void GenerateContext()
    {
        // Keyboard bindings of this action for the configured pole only, so the positive and
        // negative halves of an axis are handled by separate fields.
        ActionElementMap[] k = OptionManager.GetActionElementMapsForAction(ControllerType.Keyboard, ActionName).Where(a => a.axisContribution == AxisContribution).ToArray();

        // True only when exactly one binding exists. A copy of it is added to the category's first
        // keyboard map so the secondary slot also has an element map to replace.
        if (k.Length < 2 && k.Length != 0)
        {
            GameManager.ActiveRewiredPlayer.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, CategoryName).CreateElementMap(new ElementAssignment(k[0].elementIdentifierId, k[0].axisRange, k[0].actionId, k[0].axisContribution));
        }

        // Queried again so the array includes the map just created; with one original binding it
        // now holds two.
        k = OptionManager.GetActionElementMapsForAction(ControllerType.Keyboard, ActionName).Where(a => a.axisContribution == AxisContribution).ToArray();
        

        ActionElementMap[] mouseAndKeyboardMaps = GameManager.ActiveRewiredPlayer.controllers.maps.ElementMapsWithAction(ActionName).Where(a => a.controllerMap.controllerType is ControllerType.Mouse or ControllerType.Keyboard).ToArray();

        // Primary keyboard replaces the first matching binding; with none, a fresh assignment is
        // made.
        _contextPrimaryKeyboard = new InputMapper.Context
        {
            actionName = ActionName,
            controllerMap = GameManager.ActiveRewiredPlayer.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, CategoryName),
            actionRange = AxisRange,
            actionElementMapToReplace = k.Length > 0 ? k[0] : default
        };
        
        _contextSecondaryKeyboard = _contextPrimaryKeyboard.Clone();
        // With only one binding, the secondary slot has nothing to replace.
        _contextSecondaryKeyboard.actionElementMapToReplace = k.Length > 1 ? k[1] : null;
        
        // Mouse bindings are not filtered by pole, unlike the keyboard ones.
        var mouseMaps = OptionManager.GetActionElementMapsForAction(ControllerType.Mouse, ActionName).ToArray();

        _contextPrimaryMouse = _contextPrimaryKeyboard.Clone();
        _contextPrimaryMouse.controllerMap = GameManager.ActiveRewiredPlayer.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, CategoryName);
        _contextPrimaryMouse.actionElementMapToReplace = mouseMaps.Length > 0 ? mouseMaps[0] : null;

        _contextSecondaryMouse = _contextPrimaryMouse.Clone();
        // With a single mouse binding, both slots target it, so mapping either slot overwrites the
        // same mouse element.
        _contextSecondaryMouse.actionElementMapToReplace = mouseMaps.Length > 1 ? mouseMaps[1] : mouseMaps.Length > 0 ? mouseMaps[0] : null;
        
    }

    private void ConfigureMappers()
    {
        // Mouse X and Y movement are ignored so moving the cursor cannot be captured as a binding.
        // Keys combined with modifiers are refused, though a modifier key alone is accepted. Swap
        // is the default on conflicts, and OnMapperConflictFound picks the response case by case.
        _mapperOptions = new InputMapper.Options
        {
            allowAxes = true,
            allowButtons = true,
            allowButtonsOnFullAxisAssignment = true,
            allowKeyboardModifierKeyAsPrimary = true,
            allowKeyboardKeysWithModifiers = false,

            checkForConflicts = true,
            checkForConflictsWithSelf = true,
            defaultActionWhenConflictFound = InputMapper.ConflictResponse.Swap,
            ignoreMouseXAxis = true,
            ignoreMouseYAxis = true,
            isElementAllowedCallback = OnControllerInput,
            timeout = 5f
        };

        // Every mapper shares the one options object and the same handlers, so the handlers must
        // not assume which slot or device fired.
        for (int a = 0; a < _allMappers.Length; a++)
        {
            _allMappers[a].options = _mapperOptions;
            
            _allMappers[a].InputMappedEvent += OnInputMapped;
            _allMappers[a].ConflictFoundEvent += OnMapperConflictFound;
            _allMappers[a].ErrorEvent += OnMapperError;
            _allMappers[a].TimedOutEvent += OnMapperTimeOut;
            _allMappers[a].CanceledEvent += OnMapperCanceled;
            _allMappers[a].StoppedEvent += OnMapperStopped;
            _allMappers[a].StartedEvent += OnMapperStarted;
        }

        // Listeners are added only here, which runs once per Rewired-player callback.
        TargetSelectable.onClick.AddListener(OnPrimarySelect);
        SecondarySelectable.onClick.AddListener(OnSecondarySelect);
    }
    /// <summary>
    /// Set rules here on which input are accepted, based on which input types are allowed
    /// </summary>
    private bool OnControllerInput(ControllerPollingInfo info)
    {
        // Escape aborts the whole listen, both devices, and the key is not bound.
        if (info.keyboardKey is KeyCode.Escape)
        {
            StopAllMappers();
            return false;
        }
        
        // Backspace clears the slot: each running mapper that has a binding to replace has it
        // deleted from this category's "Default" layout map of its controller. Because the
        // keyboard and mouse mappers of a slot run together, both devices' bindings for that slot
        // go.
        if (info.keyboardKey == KeyCode.Backspace)
        {
            for (int i = 0; i < _allMappers.Length; i++)
            {
                
                if (_allMappers[i].status != InputMapper.Status.Idle)
                {
                    Debug.Log($"{_allMappers[i].mappingContext.controllerMap.controllerType}\n{_allMappers[i].mappingContext.controllerMap.controllerId}");
                    
                    if (_allMappers[i].mappingContext.actionElementMapToReplace != null)
                    {
                        Debug.Log($"Delete for => {_allMappers[i].mappingContext.controllerMap.controllerType}");

                        GameManager.ActiveRewiredPlayer.controllers.maps
                            .GetMap(_allMappers[i].mappingContext.controllerMap.controllerType,_allMappers[i].mappingContext.controllerMap.controllerId, CategoryName, "Default")
                            .DeleteElementMap(_allMappers[i].mappingContext.actionElementMapToReplace.id);
                    }
                }
                
            }

            StopAllMappers();
            UpdateDisplayedValue();
            return false;
        }
        
        // Checked last so Escape and Backspace keep their own meanings above.
        if (KeyBlackList.Contains(info.keyboardKey))
        {
            return false;
        }
        
        return true;
    }

    public void OnPrimarySelect()
    {
        // Rebuilt on every click because swaps made by other fields can change which element maps
        // exist.
        GenerateContext();
        Debug.Log("Start listening");
        // Both devices listen at once; the first to produce an input ends the pair through
        // DefaultHandleStopListen.
        _inputMapperPrimaryMouse.Start(_contextPrimaryMouse);
        _inputMapperPrimaryKeyboard.Start(_contextPrimaryKeyboard);

        // Stays disabled until DefaultHandleStopListen turns it back on.
        TargetSelectable.interactable = false;
    }
    
    public void OnSecondarySelect()
    {
        // Same sequence as OnPrimarySelect for the secondary pair.
        GenerateContext();
        Debug.Log("Start listening secondary");
        _inputMapperSecondaryMouse.Start(_contextSecondaryMouse);
        _inputMapperSecondaryKeyboard.Start(_contextSecondaryKeyboard);

        SecondarySelectable.interactable = false;
    }

    private void OnInputMapped(InputMapper.InputMappedEventData eventData)
    {
        Debug.Log($"input is good => {eventData.actionElementMap.elementIdentifierName} - {eventData.actionElementMap.axisContribution}");
        // The binding is already written by the mapper; only the labels need redrawing.
        UpdateDisplayedValue();
    }

    /// <summary>
    /// Where most of the conflicts are resolved
    /// </summary>
    private void OnMapperConflictFound(InputMapper.ConflictFoundEventData eventData)
    {
        // A conflict with this same action, such as taking a key from its other slot, is always
        // settled by replacing, before any group rules are checked.
        for (int i = 0; i < eventData.conflicts.Count; i++)
        {
            if (eventData.conflicts[i].action.name == eventData.assignment.action.name)
            {
                Debug.Log("same input, ok");
                eventData.responseCallback(InputMapper.ConflictResponse.Replace);
                return;
            }
        }
        
        // All conflicts must pass CheckForConflict to give Swap; the first failing one gives
        // Discard and falls through to the error blink below. Example: rebinding "Movement" onto a
        // key of "MenuSelect" passes, since both names are in the second allowed group.
        for (int i = 0; i < eventData.conflicts.Count; i++)
        {
            if (CheckForConflict(eventData.assignment.action.name, eventData.conflicts[i].action.name))
            {
                Debug.Log("Conflict ! " + eventData.assignment.action.name + " / " + eventData.conflicts[i].action.name);
                eventData.responseCallback(InputMapper.ConflictResponse.Discard);
                break;
            }
            else
            {
                Debug.LogFormat("You are allowed to pair these two actions => {0} / {1}", eventData.assignment.action.name, eventData.conflicts[i].action.name);
                // Swap is sent only after the last conflict has passed.
                if (i == eventData.conflicts.Count - 1)
                {
                    Debug.Log("All conflicts are allowed, validating input");
                    eventData.responseCallback(InputMapper.ConflictResponse.Swap);
                    return;
                }
            }
        }

        // Reached after a Discard, or at once when the conflict list is empty because both loops
        // are skipped.
        var actionListToErrorBlink = eventData.conflicts.Select(a => a.action.name).ToArray();

        // Every other control field in the same panel bound to a clashing action blinks too,
        // showing the player where the key is in use.
        for (int i = 0; i < ParentSubPanel.ChildOptionFields.Count; i++)
        {
            if (ParentSubPanel.ChildOptionFields[i] is OptionField_Control && actionListToErrorBlink.Contains(((OptionField_Control)ParentSubPanel.ChildOptionFields[i]).ActionName))
            {
                ((OptionField_Control)ParentSubPanel.ChildOptionFields[i]).ErrorBlink();
            }
        }

        // The responding mapper is not stopped here; DefaultHandleStopListen stops only the others
        // and restores the buttons.
        ErrorBlink();
        UpdateDisplayedValue();
        DefaultHandleStopListen(eventData);
    }

    /// <summary>
    /// Error, timeout and cancel only clear the editing flag; the button and panel state are
    /// restored by the stopped handler.
    /// </summary>
    private void OnMapperError(InputMapper.ErrorEventData eventData)
    {
        Debug.LogError("OptionField_control - Error ! " + eventData.message);
        ErrorBlink();
        _isEditing = false;
    }

    private void OnMapperTimeOut(InputMapper.TimedOutEventData eventData)
    {
        Debug.Log("OptionField_control - TimeOut");
        _isEditing = false;
    }

    private void OnMapperCanceled(InputMapper.CanceledEventData eventData)
    {
        Debug.Log("OptionField_control - Cancel");
        _isEditing = false;
    }

    private void OnMapperStopped(InputMapper.StoppedEventData eventData)
    {
        DefaultHandleStopListen(eventData);
    }

    /// <summary>
    /// Runs once per started mapper, so twice for each slot click.
    /// </summary>
    private void OnMapperStarted(InputMapper.StartedEventData eventData)
    {
        _isEditing = true;

        // The second argument is 5 divided by the timeout, or 1 when the timeout is 0; with the
        // configured 5-second timeout it is 1, and with 10 seconds it would be 0.5.
        if (ParentSubPanel is OptionSubPanel_Controls)
            ((OptionSubPanel_Controls) ParentSubPanel).SetWaitForInputState(true, eventData.inputMapper.options.timeout == 0f ? 1f : 5f / eventData.inputMapper.options.timeout);
    }

    private void DefaultHandleStopListen(InputMapper.EventData eventData)
    {
        if (ParentSubPanel is OptionSubPanel_Controls)
            ((OptionSubPanel_Controls) ParentSubPanel).SetWaitForInputState(false);
        
        // Stops the partner mapper of the pair, and any other still running, leaving the one that
        // raised the event alone.
        for (int i = 0; i < _allMappers.Length; i++)
        {
            if (_allMappers[i] != eventData.inputMapper && _allMappers[i].status != InputMapper.Status.Idle)
            {
                _allMappers[i].Stop();
            }
        }

        // Both buttons come back, whichever slot was listening.
        SecondarySelectable.interactable = true;
        TargetSelectable.interactable = true;
    }

    private void OnControllerChange()
    {
        Debug.Log("Need to setup controller change => context change");
    }

    public void ErrorBlink()
    {
        // Resetting first clears a trigger still pending from an earlier blink before setting it
        // again.
        _animator.ResetTrigger("Error");
        _animator.SetTrigger("Error");
    }

    public override void UpdateDisplayedValue()
    {
        // Index 0 reads the primary binding and index 1 the secondary one; a blank name or "None"
        // leaves the label empty.
        var combinedAction = OptionManager.GetImageNameFromAction(ActionName, AxisContribution, 0);
        _textMeshPrimary.text = string.IsNullOrWhiteSpace(combinedAction) || combinedAction == "None" ? "" : string.Format(IconText, combinedAction);

        combinedAction = OptionManager.GetImageNameFromAction(ActionName, AxisContribution, 1);
        _textMeshSecondary.text = string.IsNullOrWhiteSpace(combinedAction) || combinedAction == "None" ? "" : string.Format(IconText, combinedAction);
    }

    public void StopAllMappers()
    {
        for (int i = 0; i < _allMappers.Length; i++)
        {
            _allMappers[i].Stop();
        }
    }

    protected override string GetFieldName()
    {
        // Lower-cases the action name and turns spaces into underscores, then for axis actions
        // adds the pole. Example: "Move Forward" as an axis with Positive gives
        // "move_forward_positive"; a button action gives "move_forward".
        return ActionName.ToLower().Replace(' ', '_') + (_foundAction.type == InputActionType.Axis ? '_' + AxisContribution.ToString().ToLower() : string.Empty);
    }

    /// <summary>
    /// Discard rebinding of this action if it is in conflict with those actions (.Contains === works for multipleConflict)
    /// </summary>
    private static bool CheckForConflict(string actionName, string conflictingAction)
    {
        // Ignored groups are checked first and test only the conflicting action's name.
        for (int i = 0; i < IgnoredConflicts.Length; i++)
        {
            if (IgnoredConflicts[i].Contains(conflictingAction))
            {
                Debug.Log("Conflict ignored with => " + IgnoredConflicts[i]);
                return false;
            }
        }

        // Both names must be found in the same group; being in two different groups is not enough.
        for (int i = 0; i < AllowedConflicts.Length; i++)
        {
            if (AllowedConflicts[i].Contains(actionName) && AllowedConflicts[i].Contains(conflictingAction))
            {
                return false;
            }
        }

        Debug.Log("This should be a conflict => "+ actionName + " / " + conflictingAction);
        return true;
    }
}
