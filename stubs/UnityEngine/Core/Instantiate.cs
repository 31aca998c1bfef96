// Stand-in for UnityEngine.Object.Instantiate: copies an object, or a GameObject's whole tree, by its serialized fields, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        const BindingFlags k_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // Their state is the object's identity and place, which the copy gets anew.
        static readonly Type[] s_CopyBases = { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, Tuple.Create(position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, Tuple.Create(position, rotation));

        static T Clone<T>(T original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> pose) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.Enable();
                return (T)copy;
            }
            // Built inactive, so that no message runs before the whole tree and its fields are copied.
            GameObject go = CopyTree(source, null, map);
            go.name = source.name + "(Clone)";
            // A script that implements ISerializationCallbackReceiver gets no callbacks for its
            // own copy here, only for nested field values, while Unity calls OnBeforeSerialize on
            // the original and OnAfterDeserialize on the clone.
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            Transform t = go.transform, st = source.transform;
            t.SetParent(parent, false);
            if (pose != null || worldPositionStays)
            {
                t.position = pose?.Item1 ?? st.position;
                t.rotation = pose?.Item2 ?? st.rotation;
            }
            go.SetActive(source.m_ActiveSelf);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag, layer = source.layer };
            go.m_ActiveSelf = parent != null && source.m_ActiveSelf;
            map[source] = go;
            Transform t = go.transform, st = source.transform;
            map[st] = t;
            CopyFields(st, t, map);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            foreach (Component c in source.m_Components)
                if (!(c is Transform))
                {
                    Component copy = go.Attach(c.GetType());
                    if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                    map[c] = copy;
                }
            foreach (Transform child in st.m_Children) CopyTree(child.m_GameObject, t, map);
            return go;
        }

        // A new object of the type, through its parameterless constructor when it has one.
        static object New(Type type) => type.GetConstructor(k_Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)?.Invoke(null) ?? RuntimeHelpers.GetUninitializedObject(type);

        // The game's scripts copy their serialized fields; the engine's own stand-ins keep all their state, as the engine copies it natively.
        static void CopyFields(object source, object copy, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); Array.IndexOf(s_CopyBases, t) < 0; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(k_Fields))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (engine ? IsSerializable(f.FieldType) : IsSerialized(f)))
                        f.SetValue(copy, CopyValue(f.GetValue(source), map));
            }
        }

        static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType);

        static bool IsSerializable(Type t)
        {
            // Arrays of arrays and lists of lists pass this check, so they are copied here, while
            // Unity does not serialize nested collections and would not copy them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field of a serializable class stays null in the copy here, while Unity's
                // serializer gives such a field a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(CopyValue(item, map));
                    return list;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType && type.Assembly == typeof(Object).Assembly) return value;
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            object copy = type.IsValueType ? value : New(type);
            CopyFields(value, copy, map);
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }
    }
}
