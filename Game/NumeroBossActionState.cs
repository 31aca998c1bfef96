/*
 * Picks which boss actions run on each turn and tracks them until they finish. Init sorts the
 * active actions into lists keyed by cost and builds an ascending array of their distinct costs.
 * ComputeActions then fills _currentActions in one of three ways: it drains a debug list, takes a
 * random group whose actions are all available, or spends a points budget on random costs and
 * random actions from the pool. SetupActions subscribes to each chosen action's events and
 * prepares it. When the last current action finishes, the next batch is computed, and a recovered
 * action goes back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumeroBossActionState : NumeroBossState
{
    #region Fields

    [SerializeField] private NumeroBossAction[] _actions;
    [SerializeField] private NumeroBossActionGroup[] _actionGroups;
    [SerializeField] private NumeroBossAction[] _debug_actions;
    [SerializeField] private bool debug_singleAction;
    [SerializeField] private bool _useActionGroups;

    [Space]
    [SerializeField, ReadOnly] List<NumeroBossAction> _currentActions;

    [SerializeField] private int _actionsPointsPerTurn;
    /// <summary>
    /// Remaining budget, carried over between turns unless _removePointsRest is set.
    /// </summary>
    [SerializeField, ReadOnly] private int _actionsPoints;
    /// <summary>
    /// When true, points left from the previous turn are dropped before this turn's points are
    /// added.
    /// </summary>
    [SerializeField] private bool _removePointsRest;

    Dictionary<int, List<NumeroBossAction>> _actionsCosts;
    /// <summary>
    /// Actions that can still be picked in points mode, keyed by cost; a picked action leaves its
    /// list and returns when it recovers.
    /// </summary>
    Dictionary<int, List<NumeroBossAction>> _actionsPool;
    List<NumeroBossAction> debug_actions;
    /// <summary>
    /// Actions not held by a running batch, checked by group selection; a group is usable only when
    /// all of its actions are in here.
    /// </summary>
    List<NumeroBossAction> _availableActions;
    /// <summary>
    /// Distinct costs of the active actions in ascending order, so index 0 holds the cheapest.
    /// </summary>
    int[] _costs;
    /// <summary>
    /// Position in the debug list used in single-action debug mode; it wraps at the length of the
    /// serialized debug array.
    /// </summary>
    private int _actionTestIndex;
    private NumeroBossControllerPhase3 _castedNumeroBossPhaseController;

    #endregion

    #region Constructors
    public NumeroBossActionState(ACharacterController targetController) : base(targetController)
    {

    }
    #endregion

    #region Properties
    /// <summary>
    /// Casts the target controller to the phase 3 type on first access and caches the result; an
    /// explicit cast to the wrong type throws.
    /// </summary>
    protected NumeroBossControllerPhase3 _NumeroBossPhaseController
    {
        get
        {
            if (_castedNumeroBossPhaseController == null)
            {
                _castedNumeroBossPhaseController = (NumeroBossControllerPhase3)_ControllerTarget;
            }
            return _castedNumeroBossPhaseController;
        }
    }
    #endregion

    #region Methods

    #region CHARACTER STATES

    public override void Init(ACharacterController targetController)
    {
        base.Init(targetController);

        _currentActions = new List<NumeroBossAction>();
        _availableActions = new List<NumeroBossAction>();
        _actionsCosts = new Dictionary<int, List<NumeroBossAction>>();
        _actionsPool = new Dictionary<int, List<NumeroBossAction>>();

        // Copies the debug array into a list so entries can be removed while in use and added back
        // when they recover.
        if (_debug_actions != null && _debug_actions.Length > 0)
        {
            debug_actions = new List<NumeroBossAction>();

            debug_actions.AddRange(_debug_actions);
        }

        List<int> allCosts = new List<int>();
        NumeroBossAction action;
        // Every action, even an inactive one, goes into _availableActions, but only active ones
        // are initialized, pooled and counted for costs.
        for (int i = 0; i < _actions.Length; i++)
        {
            action = _actions[i];
            _availableActions.Add(_actions[i]);
            if (action.gameObject.activeSelf)
            {
                action.Init(_NumeroBossPhaseController);

                TryAddAction(_actionsCosts, action);
                TryAddAction(_actionsPool, action);

                if (!allCosts.Contains(action.Cost))
                {
                    allCosts.Add(action.Cost);
                }
            }
        }
        _costs = new int[allCosts.Count];
        // Sorts ascending so ComputeActions can test availableCost[0] as the cheapest cost, e.g.
        // {3,1,2} becomes {1,2,3}; the comparer never returns 0, which works because duplicates
        // were filtered out above.
        allCosts.Sort((a, b) => a > b ? 1 : -1);
        allCosts.CopyTo(_costs);
    }

    /// <summary>
    /// Walks the actions in reverse. An action still in the current batch is unsubscribed, removed
    /// from the batch and returned to the pool and the available list. Every action is then reset,
    /// with hardReset passed through.
    /// </summary>
    public void ResetActions(bool hardReset = false)
    {
        for (int i = _actions.Length - 1; i >= 0; i--)
        {
            if (_currentActions.Contains(_actions[i]))
            {
                _actions[i].OnFinished -= NumeroBossActionState_OnActionFinished;
                _actions[i].OnRecovered -= NumeroBossActionState_OnActionRecovered;
                _currentActions.Remove(_actions[i]);
                TryAddAction(_actionsPool, _actions[i]);
                if (!_availableActions.Contains(_actions[i]))
                {
                    _availableActions.Add(_actions[i]);
                }
            }

            _actions[i].ResetAction(hardReset);
        }
    }

    public override void OnEnterState()
    {
        // Builds the first batch of the state; later batches come from
        // NumeroBossActionState_OnActionFinished.
        ComputeActions();
    }

    /// <summary>
    /// In single mode it takes only the entry at _actionTestIndex, if the list still has one there;
    /// otherwise it moves every remaining debug action into the batch.
    /// </summary>
    private void DebugComputeActions()
    {
        if (debug_singleAction)
        {
            for (int i = 0; i < debug_actions.Count; i++)
            {
                if (i == _actionTestIndex)
                {
                    _currentActions.Add(debug_actions[i]);
                    debug_actions.RemoveAt(i);
                }
            }
            // The index wraps on the serialized array length, not the list count, so a position
            // past the shrunken list gives nothing on that pass.
            _actionTestIndex++;
            if (_actionTestIndex >= _debug_actions.Length)
            {
                _actionTestIndex = 0;
            }
        }
        else
        {
            for (int i = debug_actions.Count - 1; i >= 0; i--)
            {
                _currentActions.Add(debug_actions[i]);
                debug_actions.RemoveAt(i);
            }
        }

        // If nothing was taken, for example because every debug action is still running, it tries
        // again 10 seconds later through Invoke by method name.
        if (_currentActions.Count == 0)
        {
            Invoke("DebugComputeActions", 10);
            return;
        }

        SetupActions();
    }

    private void ComputeActions()
    {
        // The debug list takes priority over groups, and groups take priority over the points
        // budget.
        if (_debug_actions != null && _debug_actions.Length > 0)
        {
            DebugComputeActions();
            return;
        }

        if (_useActionGroups)
        {
            ComputeActionsFromGroups();
            return;
        }

        // For example, with 5 points per turn and 2 left over, the budget becomes 7, or 5 when
        // _removePointsRest is set.
        _actionsPoints = (_removePointsRest ? 0 : _actionsPoints) + _actionsPointsPerTurn;

        List<NumeroBossAction> actionList = null;
        NumeroBossAction action;
        List<int> availableCost = new List<int>();
        // Working copy of the sorted costs; a cost is dropped when it can't be afforded or its
        // pool is empty.
        availableCost.AddRange(_costs);
        int iCost;
        int cost;

        int lastIndex = availableCost.Count - 1;
        int i = 0;

        // Keeps picking while any cost remains and the cheapest remaining one still fits the
        // budget.
        while (lastIndex >= 0 && _actionsPoints >= availableCost[0])
        {
            iCost = Random.Range(0, lastIndex + 1);

            // If the cost at iCost is affordable and has actions, it is kept. Otherwise that cost
            // is removed and the same index, clamped to the new end, is tried again, which moves
            // to the next higher cost or the last one. Example: costs [1,2,4] with 3 points and
            // index 2 drops 4, clamps to index 1 and picks cost 2.
            do
            {
                iCost = Mathf.Min(iCost, lastIndex);
                cost = availableCost[iCost];
                if (cost <= _actionsPoints && _actionsPool.TryGetValue(cost, out actionList) && actionList.Count != 0)
                {
                    break;
                }
                availableCost.RemoveAt(iCost);
                lastIndex--;
            } while (lastIndex >= 0);

            // A non-negative lastIndex means a usable cost was found, and actionList holds that
            // cost's pool.
            if (lastIndex >= 0)
            {
                action = actionList[Random.Range(0, actionList.Count)];
                _actionsPoints -= action.Cost;
                _currentActions.Add(action);
                actionList.Remove(action);
                // A drained cost leaves the working list so the loop doesn't pick it again.
                if (actionList.Count == 0)
                {
                    availableCost.RemoveAt(iCost);
                    lastIndex--;
                }
            }

            // Safety cap: after 51 passes it logs a warning and stops.
            i++;
            if (i > 50)
            {
                Debug.LogWarning("Too much loop");
                break;
            }
        }
        SetupActions();
    }

    /// <summary>
    /// Works on a clone of the serialized array and calls Shuffle on that clone, so groups are
    /// tried in the clone's order. The first group whose every action is available becomes the
    /// batch, and its actions leave _availableActions until they recover.
    /// </summary>
    private void ComputeActionsFromGroups()
    {
        NumeroBossActionGroup[] groups;
        groups = (NumeroBossActionGroup[])_actionGroups.Clone();
        int nbGroup = groups.Length;
        groups.Shuffle();

        for (int i = 0; i < nbGroup; i++)
        {
            NumeroBossActionGroup group = groups[i];
            int nb = group.actions.Length;

            // Breaks at the first unavailable action, and reaching the last index means the whole
            // group is free; a group with no actions is never chosen.
            for (int j = 0; j < nb; j++)
            {
                if (!_availableActions.Contains(group.actions[j]))
                {
                    break;
                }
                if (j == nb - 1)
                {
                    foreach (var item in group.actions)
                    {
                        _currentActions.Add(item);
                        _availableActions.Remove(item);
                    }

                    SetupActions();
                    return;
                }
            }
        }
        // When no group fits, it logs an error and tries again 2 seconds later, by which time
        // recovered actions may have freed a group.
        Debug.LogError("NoActionsFound");
        Invoke("ComputeActionsFromGroups", 2);
    }

    private void SetupActions()
    {
        for (int i = 0; i < _currentActions.Count; i++)
        {
            // Both handlers are attached before Prepare. Each handler removes itself when it
            // fires, so an action is subscribed only while it is in a batch.
            _currentActions[i].OnRecovered += NumeroBossActionState_OnActionRecovered;
            _currentActions[i].OnFinished += NumeroBossActionState_OnActionFinished;
            _currentActions[i].Prepare();
        }
    }

    /// <summary>
    /// Appends the action to the list for its cost and creates the list on first use; there is no
    /// duplicate check, so adding the same action twice lists it twice.
    /// </summary>
    private void TryAddAction(Dictionary<int, List<NumeroBossAction>> pool, NumeroBossAction action)
    {
        if (pool.TryGetValue(action.Cost, out var list))
        {
            list.Add(action);
        }
        else
        {
            pool.Add(action.Cost, new List<NumeroBossAction>() { action });
        }
    }

    /// <summary>
    /// Finishing only removes the action from the batch, and it returns to the pool only when it
    /// recovers. The next batch is computed only after the last current action finishes.
    /// </summary>
    private void NumeroBossActionState_OnActionFinished(NumeroBossAction action)
    {
        action.OnFinished -= NumeroBossActionState_OnActionFinished;
        _currentActions.Remove(action);
        if (_currentActions.Count == 0)
        {
            ComputeActions();
        }
    }

    /// <summary>
    /// Makes the action selectable again in each mode: it goes back to the cost pool, the available
    /// list and, when debug actions are set, the debug list.
    /// </summary>
    private void NumeroBossActionState_OnActionRecovered(NumeroBossAction action)
    {
        action.OnRecovered -= NumeroBossActionState_OnActionRecovered;

        TryAddAction(_actionsPool, action);
        if (!_availableActions.Contains(action))
        {
            _availableActions.Add(action);
        }
        if (_debug_actions != null && _debug_actions.Length > 0)
        {
            debug_actions.Add(action);
        }
    }

    public override void BulletHit(RayCastCollisionCustom colli)
    {
        // Every bullet hit while in this state is passed to the phase controller.
        _NumeroBossPhaseController.GetHit();
    }
    #endregion

    #endregion
}
