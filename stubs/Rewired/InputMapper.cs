// Stand-in for Rewired's InputMapper: while listening it polls the keys held in UnityEngine.Input and binds the first one pressed into its context's map.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class InputMapper
    {
        public enum Status
        {
            Idle,
            Listening
        }

        public enum ConflictResponse
        {
            Replace,
            Swap,
            Discard
        }

        /// <summary>
        /// Only timeout, isElementAllowedCallback, checkForConflicts, checkForConflictsWithSelf and
        /// defaultActionWhenConflictFound are read here; the axis, button, modifier and mouse-axis
        /// options that Rewired honors have no effect.
        /// </summary>
        public class Options
        {
            public bool allowAxes, allowButtons, allowButtonsOnFullAxisAssignment, allowKeyboardModifierKeyAsPrimary, allowKeyboardKeysWithModifiers;
            public bool checkForConflicts, checkForConflictsWithSelf, ignoreMouseXAxis, ignoreMouseYAxis;
            public ConflictResponse defaultActionWhenConflictFound;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback;
            public float timeout;
        }

        public class Context
        {
            public string actionName;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;

            public Context Clone()
            {
                return (Context)MemberwiseClone();
            }
        }

        public class EventData
        {
            public InputMapper inputMapper;
        }

        public class InputMappedEventData : EventData
        {
            public ActionElementMap actionElementMap;
        }

        public class ConflictFoundEventData : EventData
        {
            public ElementAssignment assignment;
            public IList<ActionElementMap> conflicts;
            public Action<ConflictResponse> responseCallback;
        }

        public class ErrorEventData : EventData
        {
            public string message;
        }

        public class TimedOutEventData : EventData
        {
        }

        public class CanceledEventData : EventData
        {
        }

        public class StoppedEventData : EventData
        {
        }

        public class StartedEventData : EventData
        {
        }

        static readonly List<InputMapper> _listening = new List<InputMapper>();
        float _startTime;
        public Options options = new Options();
        public Status status { get; private set; }
        public Context mappingContext { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<ErrorEventData> ErrorEvent;
        public event Action<TimedOutEventData> TimedOutEvent;
        public event Action<CanceledEventData> CanceledEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<StartedEventData> StartedEvent;

        public bool Start(Context context)
        {
            Stop();
            if (context?.controllerMap == null)
            {
                ErrorEvent?.Invoke(new ErrorEventData { inputMapper = this, message = "The mapping context has no controller map." });
                return false;
            }
            mappingContext = context;
            status = Status.Listening;
            _startTime = Time.unscaledTime;
            _listening.Add(this);
            StartedEvent?.Invoke(new StartedEventData { inputMapper = this });
            return true;
        }

        public void Stop()
        {
            if (status == Status.Idle)
            {
                return;
            }
            status = Status.Idle;
            _listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
        }

        internal static void PollAll()
        {
            foreach (InputMapper mapper in _listening.ToArray())
            {
                mapper.Poll();
            }
        }

        // A keyboard map takes keys, a mouse map the mouse buttons (the KeyCodes named "Mouse...").
        void Poll()
        {
            if (status == Status.Idle)
            {
                return;
            }
            if (options.timeout > 0f && Time.unscaledTime - _startTime >= options.timeout)
            {
                TimedOutEvent?.Invoke(new TimedOutEventData { inputMapper = this });
                Stop();
                return;
            }
            bool mouse = mappingContext.controllerMap.controllerType == ControllerType.Mouse;
            // Only key and mouse-button presses are seen here; Rewired's mapper also detects
            // joystick elements and axis movement.
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                string keyName = key.ToString();
                if (keyName == "None" || keyName.StartsWith("Joystick") || keyName.StartsWith("Mouse") != mouse || !Input.GetKeyDown(key))
                {
                    continue;
                }
                if (options.isElementAllowedCallback == null || options.isElementAllowedCallback(new ControllerPollingInfo(key)))
                {
                    Assign((int)key);
                }
                return;
            }
        }

        void Assign(int element)
        {
            Context context = mappingContext;
            var assignment = new ElementAssignment(element, context.actionRange, ReInput.mapping.GetAction(context.actionName).id, context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive);
            List<ActionElementMap> conflicts = !options.checkForConflicts ? new List<ActionElementMap>() : ReInput.players.AllPlayers
                .SelectMany(p => p.controllers.maps.GetAllMaps(context.controllerMap.controllerType)).Where(m => m.controllerId == context.controllerMap.controllerId)
                .SelectMany(m => m.AllMaps).Where(e => e.elementIdentifierId == element && e != context.actionElementMapToReplace && (options.checkForConflictsWithSelf || e.actionId != assignment.actionId)).ToList();
            if (conflicts.Count == 0)
            {
                Apply(assignment, conflicts, ConflictResponse.Replace);
                return;
            }
            var data = new ConflictFoundEventData { inputMapper = this, assignment = assignment, conflicts = conflicts, responseCallback = r => Apply(assignment, conflicts, r) };
            if (ConflictFoundEvent == null)
            {
                data.responseCallback(options.defaultActionWhenConflictFound);
            }
            else
            {
                ConflictFoundEvent(data);
            }
        }

        // Replace drops the conflicting bindings, Swap hands them the element being replaced (or drops them), Discard keeps the maps as they were; the mapper then stops.
        void Apply(ElementAssignment assignment, List<ActionElementMap> conflicts, ConflictResponse response)
        {
            if (status == Status.Idle)
            {
                return;
            }
            if (response != ConflictResponse.Discard)
            {
                ActionElementMap replaced = mappingContext.actionElementMapToReplace;
                foreach (ActionElementMap conflict in conflicts)
                {
                    if (response == ConflictResponse.Swap && replaced != null)
                    {
                        conflict.elementIdentifierId = replaced.elementIdentifierId;
                    }
                    else
                    {
                        conflict.controllerMap.DeleteElementMap(conflict.id);
                    }
                }
                ControllerMap map = mappingContext.controllerMap;
                if (replaced != null && map.AllMaps.Contains(replaced))
                {
                    replaced.elementIdentifierId = assignment.elementIdentifierId;
                }
                else
                {
                    map.CreateElementMap(assignment);
                    replaced = map.AllMaps.Last();
                }
                InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = replaced });
            }
            Stop();
        }
    }
}
