// Stand-in for UnityEngine.ScriptableObject: a data object outside scenes; creating one runs its Awake and OnEnable.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Destroying calls OnDisable, then OnDestroy, then marks the object destroyed.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Enable();
            return so;
        }

        internal void Enable()
        {
            MagicMethods m = MagicMethods.For(GetType());
            MagicMethods.Call(this, m.Awake);
            MagicMethods.Call(this, m.OnEnable);
        }

        internal override void DestroyNow()
        {
            MagicMethods m = MagicMethods.For(GetType());
            MagicMethods.Call(this, m.OnDisable);
            MagicMethods.Call(this, m.OnDestroy);
            base.DestroyNow();
        }
    }
}
