// Stand-in for UnityEngine.Component: a part attached to a GameObject; its lookups go through the GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal override Object NameHolder => m_GameObject ?? (Object)this;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        /// <summary>
        /// A missing component gives plain null here, while in the Unity editor the generic lookup
        /// returns a placeholder object that equals null only through Unity's == operator.
        /// </summary>
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(System.Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(System.Type type) => m_GameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            m_GameObject.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }
}
