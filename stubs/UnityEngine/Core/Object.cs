// Stand-in for UnityEngine.Object: the base of engine objects, with Unity's null semantics for destroyed objects, destruction and search.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Two destroyed objects compare equal here even when they are different objects, whereas
        /// Unity compares two non-null references by instance ID, so it keeps distinct destroyed
        /// objects apart.
        /// </summary>
        static int s_NextID;
        static readonly List<KeyValuePair<Object, float>> s_Doomed = new List<KeyValuePair<Object, float>>();
        int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => NameHolder.m_Name; set => NameHolder.m_Name = value; }
        internal virtual Object NameHolder => this;
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// IDs count up from 1 the first time they are asked for, so they follow call order; Unity
        /// gives each object its ID when the object is created.
        /// </summary>
        public int GetInstanceID() => m_InstanceID != 0 ? m_InstanceID : m_InstanceID = ++s_NextID;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.m_Destroyed, bn = ReferenceEquals(b, null) || b.m_Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => GetInstanceID();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj) s_Doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj)
                obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        // The frame loop destroys, at the end of each frame, what Destroy marked and is due.
        internal static void DestroyDue(bool all = false)
        {
            for (int i = 0; i < s_Doomed.Count; i++)
                if (all || s_Doomed[i].Value <= Time.time)
                {
                    Object o = s_Doomed[i].Key;
                    s_Doomed.RemoveAt(i--);
                    DestroyImmediate(o);
                }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go) return;
            if (go.transform.parent != null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else
                go.m_Scene = SceneManager.k_DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            return found.Length > 0 ? (T)found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

        /// <summary>
        /// Only GameObjects in s_All and their components are searched, so a ScriptableObject is
        /// never found, unlike Unity.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.s_All)
                if (go.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(go)) found.Add(go);
                    foreach (Component c in go.m_Components)
                        if (type.IsInstanceOfType(c)) found.Add(c);
                }
            return found.ToArray();
        }
    }
}
