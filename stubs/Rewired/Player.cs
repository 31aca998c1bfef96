// Stand-in for Rewired.Player: reads the per-action input state that the host sets, else the keys and mouse buttons held in
// UnityEngine.Input that its enabled keyboard and mouse maps bind; its controller maps are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        class ActionState
        {
            public float value, previous, lastPress = float.MinValue;
            public Controller source;
        }

        public class ControllerHelper
        {
            public class MapHelper
            {
                internal readonly List<ControllerMap> AllMaps = new List<ControllerMap>();

                public void SetAllMapsEnabled(bool state)
                {
                    AllMaps.ForEach(m => m.enabled = state);
                }

                public void SetMapsEnabled(bool state, string categoryName)
                {
                    int category = ReInput.mapping.CategoryId(categoryName);
                    AllMaps.Where(m => m.categoryId == category).ToList().ForEach(m => m.enabled = state);
                }

                // Without a configuration a category's map is made empty the first time it is asked for.
                public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, string categoryName)
                {
                    int category = ReInput.mapping.CategoryId(categoryName);
                    ControllerMap map = AllMaps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == category);
                    if (map == null)
                    {
                        AllMaps.Add(map = new ControllerMap(controllerType, controllerId, category));
                    }
                    return map;
                }

                // Only the default layout exists.
                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    return GetFirstMapInCategory(controllerType, controllerId, categoryName);
                }

                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
                {
                    return AllMaps.Where(m => m.controllerType == controllerType);
                }

                public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName)
                {
                    int action = ReInput.mapping.GetAction(actionName).id;
                    return AllMaps.SelectMany(m => m.AllMaps).Where(e => e.actionId == action);
                }

                public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, string actionName)
                {
                    return ElementMapsWithAction(actionName).Where(e => e.controllerMap.controllerType == controllerType);
                }

                public bool RemoveMap(ControllerType controllerType, int controllerId, int categoryId)
                {
                    return AllMaps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId) > 0;
                }

                public void AddMap(Controller controller, ControllerMap map)
                {
                    map.controllerType = controller.type;
                    map.controllerId = controller.id;
                    AllMaps.Add(map);
                }
            }

            readonly List<Controller> _controllers = new List<Controller> { ReInput.controllers.Keyboard, ReInput.controllers.Mouse };
            Controller _lastActive;
            public readonly MapHelper maps = new MapHelper();

            public event Action<ControllerAssignmentChangedEventArgs> ControllerAddedEvent;

            public IEnumerable<Controller> Controllers => _controllers;

            public Controller GetLastActiveController()
            {
                return _lastActive;
            }

            // A gamepad is assigned to the player when it first gives input.
            internal void SetLastActive(Controller controller)
            {
                if (!_controllers.Contains(controller))
                {
                    _controllers.Add(controller);
                    ControllerAddedEvent?.Invoke(new ControllerAssignmentChangedEventArgs { controller = controller });
                }
                _lastActive = controller;
                ReInput.controllers.SetLastActive(controller);
            }
        }

        readonly Dictionary<string, ActionState> _actions = new Dictionary<string, ActionState>();
        readonly List<(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)> _delegates = new List<(Action<InputActionEventData>, UpdateLoopType, InputActionEventType)>();
        public readonly int id;
        public readonly string name;
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        // Set by the host or tests: a button is 1 while held, an axis -1..1; the value holds until set again.
        // The source is the controller the input comes from, the keyboard when left out.
        public void SetButton(string action, bool pressed, Controller source = null)
        {
            Set(action, pressed ? 1f : 0f, source);
        }

        public void SetAxis(string action, float value, Controller source = null)
        {
            ReInput.mapping.GetAction(action).type = InputActionType.Axis;
            Set(action, value, source);
        }

        void Set(string action, float value, Controller source)
        {
            if (!_actions.TryGetValue(action, out ActionState state))
            {
                _actions[action] = state = new ActionState();
            }
            state.value = value;
            state.source = source ?? ReInput.controllers.Keyboard;
            if (value != 0f)
            {
                controllers.SetLastActive(state.source);
            }
        }

        // The element maps of the enabled keyboard and mouse maps: keys and mouse buttons by their KeyCode.
        IEnumerable<ActionElementMap> KeyMaps => controllers.maps.AllMaps.Where(m => m.enabled && m.controllerType != ControllerType.Joystick).SelectMany(m => m.AllMaps);

        IEnumerable<string> Actions => _actions.Keys.Union(KeyMaps.Select(e => e.action.name)).ToArray();

        // What the host set, else the first key bound to the action that is held (this frame, or the frame before), by its pole.
        ActionState Get(string action)
        {
            ActionState set = _actions.TryGetValue(action, out ActionState state) ? state : new ActionState();
            int id = ReInput.mapping.GetAction(action).id;
            ActionElementMap[] keys = KeyMaps.Where(e => e.actionId == id).ToArray();
            ActionElementMap held = keys.FirstOrDefault(e => Input.GetKey((KeyCode)e.elementIdentifierId));
            ActionElementMap before = keys.FirstOrDefault(e => Input.GetKey((KeyCode)e.elementIdentifierId) && !Input.GetKeyDown((KeyCode)e.elementIdentifierId) || Input.GetKeyUp((KeyCode)e.elementIdentifierId));
            bool fromKeys = set.value == 0f && held != null;
            // A held key gives a full -1 or 1 at once in this stub, unlike Rewired, where digital
            // axis simulation ramps a key-driven axis by its gravity and sensitivity.
            return new ActionState
            {
                value = fromKeys ? (held.axisContribution == Pole.Negative ? -1f : 1f) : set.value,
                previous = set.previous == 0f && before != null ? (before.axisContribution == Pole.Negative ? -1f : 1f) : set.previous,
                lastPress = set.lastPress,
                source = !fromKeys ? set.source : held.controllerMap.controllerType == ControllerType.Mouse ? ReInput.controllers.Mouse : ReInput.controllers.Keyboard
            };
        }

        public bool GetButton(string action)
        {
            return Get(action).value > 0f;
        }

        public bool GetButtonDown(string action)
        {
            ActionState state = Get(action);
            return state.value > 0f && state.previous <= 0f;
        }

        public bool GetButtonUp(string action)
        {
            ActionState state = Get(action);
            return state.value <= 0f && state.previous > 0f;
        }

        public bool GetButtonDoublePressDown(string action, float speed)
        {
            return GetButtonDown(action) && Time.unscaledTime - Get(action).lastPress <= speed;
        }

        public bool GetAnyButtonDown()
        {
            return Actions.Select(Get).Any(s => s.value > 0f && s.previous <= 0f);
        }

        public bool GetAnyNegativeButtonDown()
        {
            return Actions.Select(Get).Any(s => s.value < 0f && s.previous >= 0f);
        }

        public float GetAxis(string action)
        {
            return Get(action).value;
        }

        /// <summary>
        /// In this stub this gives the same value as GetAxis, unlike Rewired, where the raw value
        /// skips the axis processing such as dead zone and sensitivity.
        /// </summary>
        public float GetAxisRaw(string action)
        {
            return Get(action).value;
        }

        /// <summary>
        /// The update loop is stored but never matched, so every delegate runs from ReInput.Tick
        /// when its event type fires; in Rewired a delegate runs in the update loop it was added
        /// for.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            _delegates.Add((callback, updateLoop, eventType));
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            _delegates.Remove((callback, updateLoop, eventType));
        }

        // Called by ReInput.Tick at the end of each frame.
        internal void EndFrame()
        {
            foreach (string action in Actions)
            {
                ActionState state = Get(action);
                bool held = state.value > 0f, wasHeld = state.previous > 0f;
                Send(action, state, InputActionEventType.ButtonJustPressed, held && !wasHeld);
                Send(action, state, InputActionEventType.ButtonPressed, held);
                Send(action, state, InputActionEventType.ButtonJustReleased, !held && wasHeld);
                Send(action, state, InputActionEventType.AxisActiveOrJustInactive, state.value != 0f || state.previous != 0f);
                if (!_actions.TryGetValue(action, out ActionState set))
                {
                    _actions[action] = set = new ActionState();
                }
                if (held && !wasHeld)
                {
                    set.lastPress = Time.unscaledTime;
                }
                set.previous = set.value;
            }
        }

        void Send(string action, ActionState state, InputActionEventType eventType, bool happened)
        {
            if (!happened)
            {
                return;
            }
            var data = new InputActionEventData(action, eventType, state.source);
            foreach (var d in _delegates.Where(d => d.eventType == eventType).ToArray())
            {
                try
                {
                    d.callback(data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public struct InputActionSourceData
    {
        public Controller controller;
    }

    public struct InputActionEventData
    {
        public readonly string actionName;
        public readonly InputActionEventType eventType;
        readonly Controller _source;

        internal InputActionEventData(string actionName, InputActionEventType eventType, Controller source)
        {
            this.actionName = actionName;
            this.eventType = eventType;
            _source = source;
        }

        /// <summary>
        /// This stub always gives Absolute, even for mouse input, unlike Rewired, which reports the
        /// mode of the input that drove the action.
        /// </summary>
        public AxisCoordinateMode GetAxisCoordinateMode()
        {
            return AxisCoordinateMode.Absolute;
        }

        public bool IsCurrentInputSource(ControllerType controllerType)
        {
            return _source != null && _source.type == controllerType;
        }

        public IList<InputActionSourceData> GetCurrentInputSources()
        {
            // This stub lists at most one source, the last controller to set the action, whereas
            // Rewired can list every controller contributing to it.
            return _source == null ? new InputActionSourceData[0] : new[] { new InputActionSourceData { controller = _source } };
        }
    }
}
