// Part of the MonoBehaviour stand-in: finds a script's message methods (Awake, Update, ...) by name, as the engine does, and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MagicMethods
    {
        const BindingFlags k_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, MagicMethods> s_Cache = new Dictionary<Type, MagicMethods>();
        internal readonly MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        MagicMethods(Type t)
        {
            Awake = Find(t, "Awake");
            OnEnable = Find(t, "OnEnable");
            Start = Find(t, "Start");
            FixedUpdate = Find(t, "FixedUpdate");
            Update = Find(t, "Update");
            LateUpdate = Find(t, "LateUpdate");
            OnDisable = Find(t, "OnDisable");
            OnDestroy = Find(t, "OnDestroy");
            OnApplicationQuit = Find(t, "OnApplicationQuit");
        }

        internal static MagicMethods For(Type t)
        {
            if (!s_Cache.TryGetValue(t, out MagicMethods m)) s_Cache[t] = m = new MagicMethods(t);
            return m;
        }

        // The most derived method of that name taking the given parameters, private ones of base classes included.
        internal static MethodInfo Find(Type t, string name, params Type[] args)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, k_Flags, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static object Call(object target, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        // SendMessage: a method of that name taking the value, or no argument.
        internal static bool Send(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, value == null ? typeof(object) : value.GetType()) ?? Find(target.GetType(), name);
            if (m == null) return false;
            Call(target, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }
    }
}
