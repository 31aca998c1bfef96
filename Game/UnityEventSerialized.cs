/*
 * Captures a UnityEvent's persistent listeners as plain records and replays them onto a live event
 * after a level is loaded. The constructor reads UnityEvent's private persistent-call list by
 * reflection to get each listener's mode and fixed argument, keeping the target only as an
 * instance ID. ToEvent looks each ID up in a LevelMap and adds a runtime listener that calls the
 * method by reflection with the stored argument. Persistent listeners aren't recreated.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventSerialized {

    [System.Serializable]
    struct EventTargetObject
    {
        public int TargetInstanceID;
        public string MethodName;
        public PersistentListenerMode Mode;
        public object Argument;
        public System.Type ArgumentType;


        public EventTargetObject(string methodName, UnityEngine.Object targetObject, object argument, PersistentListenerMode mode)
        {
            this.MethodName = methodName;
            // -1 marks a listener with no target; ToEvent skips such entries.
            this.TargetInstanceID = targetObject ==  null ? -1 : targetObject.GetInstanceID();
            this.Mode = mode;
            this.Argument = argument;
            // Null when there is no argument, as in Void or EventDefined mode.
            this.ArgumentType = Argument?.GetType();
        }

        public override string ToString() => $@"[{String.Join(",", new string[] {
            MethodName,
            $"{Argument}({ArgumentType})",
            $"objID => {TargetInstanceID}"
        })}]";

    }

    EventTargetObject[] AllEventPairs;

    const BindingFlags GetArgumentflags = BindingFlags.GetField | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    public UnityEventSerialized(UnityEvent targetEvent)
    {
        // m_PersistentCalls and its m_Calls list are private UnityEngine fields, read by name.
        var baseEvent = typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).GetValue(targetEvent);
        var calls = GetValueFromObject<object>(baseEvent, "m_Calls");

        AllEventPairs = new EventTargetObject[targetEvent.GetPersistentEventCount()];


        for (int i = 0; i < AllEventPairs.Length; i++)
        {
            // If m_Calls can't be read, each listener is recorded with no argument and
            // EventDefined mode. Otherwise get_Item fetches the i-th call by reflection.
            var (argument, mode) = calls != null ? GetArgumentForEvent(calls.GetType().GetMethod("get_Item").Invoke(calls, new object[] { i })) : (null, PersistentListenerMode.EventDefined);
            AllEventPairs[i] = new EventTargetObject(targetEvent.GetPersistentMethodName(i), targetEvent.GetPersistentTarget(i), argument, mode);
        }
    }

    /// <summary>
    /// Marked as an error for compiled callers, but reflection still finds it: CopyField converting
    /// UnityEventSerialized to UnityEvent calls it and stores null, which ToEvent later replaces
    /// with a new UnityEvent.
    /// </summary>
    [System.Obsolete("Please use ToEvent(LevelMap) instead of implicit cast",true)]
    public static implicit operator UnityEvent(UnityEventSerialized e) {
        return null;
    }

    public static implicit operator UnityEventSerialized(UnityEvent e) {
        return new UnityEventSerialized(e);
    }

    public void ToEvent(LevelMap map, ref UnityEvent eventToEdit) {
        // A null event is replaced through the ref parameter, so the caller's field receives the
        // new instance.
        if (eventToEdit == null) {
            eventToEdit = new UnityEvent();
        }

        for (int i = 0; i < AllEventPairs.Length; i++)
        {
            if (AllEventPairs[i].TargetInstanceID != -1)
            {
                var targetObject = map.FindObjectWithID(AllEventPairs[i].TargetInstanceID);

                // A missing target is logged and that listener skipped; the rest still link.
                if (targetObject == null)
                {
                    Debug.LogError($"Failed to create event with methodName => \"{AllEventPairs[i].MethodName}\" <color=red>(Object not found)</color>\nThis can happen when you link to an object that has not been serialized.");
                    continue;
                }


                // A failure while building or adding one listener is logged and doesn't stop the
                // loop.
                try {
                    if (targetObject.TargetObject != null) {
                        eventToEdit.AddListener(CreateAction(targetObject.TargetObject, AllEventPairs[i]));
                            
                        Debug.Log($"linked {AllEventPairs[i].MethodName} to {targetObject.TargetObject}", targetObject.TargetObject);
                    }
                } catch(Exception e) {
                    Debug.LogWarning($"Couldn't Link event \"{AllEventPairs[i].MethodName}\" to object \"{targetObject.name}\"\nError below:\n\n{e.Message}", targetObject.TargetObject);
                }

            }
        }
    }


    MethodInfo GetMethodInfoForEvent(UnityEngine.Object targetObject, EventTargetObject eventData) {
        MethodInfo toCall;
        if (eventData.Mode == PersistentListenerMode.Void)
        {
            // Void mode looks up a parameterless overload. Other modes look up an overload taking
            // exactly the stored argument's runtime type; Int mode with 5 looks for an overload
            // taking int.
            toCall = targetObject.GetType().GetMethod(eventData.MethodName, System.Type.EmptyTypes);
        }
        else
        {
            toCall = targetObject.GetType().GetMethod(eventData.MethodName, new System.Type[] { eventData.ArgumentType });
        }

        return toCall;
    }


    UnityAction<T> CreateAction<T>(UnityEngine.Object targetObject, EventTargetObject eventData)
    {
        var method = GetMethodInfoForEvent(targetObject, eventData);
        return new UnityAction<T>((x) => method.Invoke(targetObject, eventData.Mode == PersistentListenerMode.Void ? new object[0] : new object[] { x }));
    }

    UnityAction CreateAction(UnityEngine.Object targetObject, EventTargetObject eventData)  {
        var method = GetMethodInfoForEvent(targetObject, eventData);
        // Every invocation passes the same stored argument.
        return new UnityAction(() => method.Invoke(targetObject, eventData.Mode == PersistentListenerMode.Void ? new object[0] : new object[] { eventData.Argument }));
    }


    (object, PersistentListenerMode) GetArgumentForEvent(object target) {
        if (target == null) {
            return (null, PersistentListenerMode.EventDefined);
        }
        
        // Reads the private m_Mode and m_Arguments fields of one persistent call. The switch picks
        // the matching argument field, and modes without a fixed argument yield null.
        PersistentListenerMode mode = GetValueFromObject<PersistentListenerMode>(target, "m_Mode");
        var arguments = GetValueFromObject<object>(target, "m_Arguments");

        object result;
        switch (mode)
        {
            case PersistentListenerMode.Object:
                result = GetValueFromObject<UnityEngine.Object>(arguments, "m_ObjectArgument");
                break;
            case PersistentListenerMode.Int:
                result = GetValueFromObject<int>(arguments, "m_IntArgument");
                break;
            case PersistentListenerMode.Float:
                result = GetValueFromObject<float>(arguments, "m_FloatArgument");
                break;
            case PersistentListenerMode.String:
                result = GetValueFromObject<string>(arguments, "m_StringArgument");
                break;
            case PersistentListenerMode.Bool:
                result = GetValueFromObject<bool>(arguments, "m_BoolArgument");
                break;
            default:
                result = null;
                break;
        }

        return (result, mode);
    }

    T GetValueFromObject<T>(object target, string fieldName)
    {
        // A null target gives null for a reference-type T. The field is read with
        // GetArgumentflags, which covers public and non-public instance fields.
        return (T)target?.GetType().GetField(fieldName, UnityEventSerialized.GetArgumentflags).GetValue(target);
    }
}
