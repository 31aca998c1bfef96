// Stand-in for UnityEngine.GameObject: an object in a scene holding components, with active state, tag and layer.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_Scene;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Scene = SceneManager.s_Active.handle;
            s_All.Add(this);
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted here, while Unity allows only layers 0 to 31 and reports an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;
        public Scene scene => new Scene(m_Transform.root.m_GameObject.m_Scene);
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // On a destroyed object this returns quietly, while Unity throws a
            // MissingReferenceException.
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Propagate(value);
        }

        // Awake/OnEnable or OnDisable down the part of the tree whose active state changed.
        internal void Propagate(bool active)
        {
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed && activeInHierarchy == active)
                {
                    if (active) b.Activate();
                    else b.Deactivate(true);
                }
            foreach (Transform t in m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_ActiveSelf) t.m_GameObject.Propagate(active);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            // DisallowMultipleComponent is not checked, so a second such script is added here,
            // while Unity refuses it and returns null.
            Component c = Attach(type);
            if (c is MonoBehaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        internal Component Attach(Type type)
        {
            // A script with no parameterless constructor is made as the engine makes it: the engine's part set up, the script's constructor not run.
            var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var c = (Component)(ctor?.Invoke(null) ?? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
            if (ctor == null)
            {
                Type engine = type;
                while (engine.Assembly != typeof(Object).Assembly) engine = engine.BaseType;
                engine.GetConstructor(Type.EmptyTypes).Invoke(c, null);
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b) MonoBehaviour.s_All.Add(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Found<T>(m_Components.FindAll(typeof(T).IsInstanceOfType));
        public T GetComponentInChildren<T>(bool includeInactive = false) => First<T>(InChildren(typeof(T), includeInactive, new List<Component>()));
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Found<T>(InChildren(typeof(T), includeInactive, new List<Component>()));
        public T GetComponentInParent<T>(bool includeInactive = false) => First<T>(InParent(typeof(T), includeInactive));
        public Component GetComponentInParent(Type type) => First<Component>(InParent(type, false));
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Found<T>(InParent(typeof(T), includeInactive));

        List<Component> InChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return found;
            found.AddRange(m_Components.FindAll(type.IsInstanceOfType));
            foreach (Transform t in m_Transform.m_Children) t.m_GameObject.InChildren(type, includeInactive, found);
            return found;
        }

        List<Component> InParent(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) found.AddRange(t.m_GameObject.m_Components.FindAll(type.IsInstanceOfType));
            return found;
        }

        static T First<T>(List<Component> found) => found.Count > 0 ? (T)(object)found[0] : default;
        static T[] Found<T>(List<Component> found) => found.ConvertAll(c => (T)(object)c).ToArray();

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed) received |= MagicMethods.Send(b, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        internal override void DestroyNow()
        {
            foreach (Transform t in m_Transform.m_Children.ToArray()) t.m_GameObject.DestroyNow();
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b) b.Deactivate(true);
            foreach (Component c in m_Components.ToArray()) c.DestroyNow();
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
            s_All.Remove(this);
            m_Destroyed = true;
        }
    }
}
