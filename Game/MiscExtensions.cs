/*
 * Extension helpers used across the game: typed and optional reads from LitJson data, gathering
 * every component of a type from a whole scene, array copying and logging, keyed dictionary
 * filling, explicit UI navigation wiring and reflection over fields and properties. The methods
 * keep no state and are independent of each other, apart from the MakeNav overloads, which all
 * forward to the six-argument form, and the logging helpers, which build on string.Join.
 */
using SimpleJSON;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Reflection;
using MapHelper = Rewired.Player.ControllerHelper.MapHelper;
using BrainCloud.LitJson;

public static class MiscExtensions
{
    public static int GetInt(this JsonData jsonData, string key)
    {
        // When the stored value is not flagged as an int, it is read as a long and then narrowed
        // to int.
        return (jsonData[key].IsInt) ? (int)jsonData[key] : (int)(long)jsonData[key];
    }

    public static long GetLong(this JsonData jsonData, string key)
    {
        // The reverse of GetInt: a value flagged as int is read as int and widened, so callers get
        // a long either way.
        if (jsonData[key].IsLong)
        {
            return (long)jsonData[key];
        } else
        {
            return (int)jsonData[key];
        }
    }

    public static JsonData TryGet(this JsonData jsonData, string key)
    {
        // A missing key gives null, so callers can test for an optional field before reading it.
        if (!jsonData.Keys.Contains(key))
        {
            return null;
        }

        return jsonData[key];
    }

    public static T[] GetAllInterfaces<T>(this Scene targetScene)
    {
        var targetSceneRootObjects = targetScene.GetRootGameObjects();

        var foundInterfaces = new List<T>(20);

        for (int i = 0; i < targetSceneRootObjects.Length; i++)
        {
            var rootObject = targetSceneRootObjects[i];

            // Passing true includes components on inactive objects, and searching from every root
            // object covers the whole scene hierarchy.
            T[] compnentsFromChildrenWithInterface = rootObject.GetComponentsInChildren<T>(true);
            foundInterfaces.AddRange(compnentsFromChildrenWithInterface);
        }

        return foundInterfaces.Where(a => a != null).ToArray();
    }

    public static bool Contains(this SerializationInfo info, string name)
    {
        var enumerator = info.GetEnumerator();

        // A linear scan of the stored entries by name, so an ISerializable constructor can test
        // for an optional value before asking for it.
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Name == name)
            {
                return true;
            }
        }

        return false;
    }

    public static Vector3 VectorSum(this ContactPoint[] contacts)
    {
        Vector3 outputVector = Vector3.zero;

        for (int i = 0; i < contacts.Length; i++)
        {
            // Adds the contact normals, not the contact points; the sum is not normalized and is
            // zero for an empty array.
            outputVector += contacts[i].normal;
        }

        return outputVector;
    }

    public static void SwitchToRewiredMap(this MapHelper targetMap, string newMap)
    {
        // Disabling everything first and then enabling newMap leaves only that map active; the
        // reverse order would switch newMap off too.
        targetMap.SetAllMapsEnabled(false);
        targetMap.SetMapsEnabled(true, newMap);
    }

    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        // Copies length items starting at index, e.g. index 2 and length 3 on a six-item array
        // give items 2, 3 and 4.
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    public static T[][] CopyArray<T>(this T[][] source)
    {
        int arrayLen = source.Length;
        T[][] output = new T[arrayLen][];
        for (int i = 0; i < arrayLen; i++)
        {
            var sourceI = source[i];

            // Null rows stay null in the copy; other rows get new arrays, but their elements are
            // copied as they stand, not deep-cloned.
            if (sourceI == null)
            {
                continue;
            }

            int subArrayLength = sourceI.Length;
            T[] newSubArray = new T[subArrayLength];
            Array.Copy(sourceI, newSubArray, subArrayLength);
            output[i] = newSubArray;
        }

        return output;
    }

    public static string DebugString<T>(this T[] array)
    {
        // For {1, 2, 3} this gives "[1,2,3]".
        return $"[{string.Join(",", array)}]";
    }

    public static void LogFormatted<T>(this T[] array)
    {
        Debug.Log(array.DebugString());
    }

    public static void LogAll(this IEnumerable enumerable)
    {
        Debug.Log(string.Join("\n", enumerable.Cast<object>()));
    }

    public static void LogAll<T>(this IEnumerable<T> enumerable)
    {
        Debug.Log(string.Join("\n", enumerable));
    }

    public static void LogAll<T>(this T[] array)
    {
        Debug.Log(string.Join("\n", array));
    }

    public static void LogAll<T>(this T[] array, Func<T, string> predicate)
    {
        Debug.Log(string.Join("\n", array.Select(predicate)));
    }

    public static void LogAll<T>(this T[] array, Func<T, int, string> predicate)
    {
        Debug.Log(string.Join("\n", array.Select(predicate)));
    }

    public static void PopulateFromArray<T1, T2>(this Dictionary<T1, T2> dico, T2[] array, Func<T2, T1> keyPredicate)
    {
        if (dico == null)
        {
            Debug.LogError($"Dico is null, can't populate from array");
            return;
        }

        for (int i = 0; i < array.Length; i++)
        {
            var key = keyPredicate.Invoke(array[i]);
            // The first element with a given key wins; later ones with the same key are logged and
            // skipped instead of being added.
            if (dico.ContainsKey(key))
            {
                Debug.LogFormat("Key \"{0}\" already present when populating dico", key);
                continue;
            }

            dico.Add(key, array[i]);
        }
    }

    public static void MakeNav(this Selectable target, Selectable onUp)
    {
        MakeNav(target, onUp, null, null, null, true);
    }

    public static void MakeNav(this Selectable target, Selectable onUp, Selectable onDown)
    {
        MakeNav(target, onUp, onDown, null, null, true);
    }

    public static void MakeNav(this Selectable target, Selectable onUp, Selectable onDown, Selectable onLeft)
    {
        MakeNav(target, onUp, onDown, onLeft, null, true);
    }

    public static void MakeNav(this Selectable target, Selectable onUp, Selectable onDown, Selectable onLeft, Selectable onRight, bool respectPrevious = true)
    {
        if (target == null)
        {
            return;
        }

        // Navigation is a struct, so it is edited as a copy and assigned back at the end; explicit
        // mode makes the four targets take effect.
        var navigation = target.navigation;
        navigation.mode = Navigation.Mode.Explicit;

        // With respectPrevious a null argument keeps the current target, so the shorter overloads
        // change only the directions they are given; without it, nulls clear the target.
        if (respectPrevious)
        {
            navigation.selectOnUp = onUp ?? navigation.selectOnUp;
            navigation.selectOnDown = onDown ?? navigation.selectOnDown;
            navigation.selectOnLeft = onLeft ?? navigation.selectOnLeft;
            navigation.selectOnRight = onRight ?? navigation.selectOnRight;
        }
        else
        {
            navigation.selectOnUp = onUp;
            navigation.selectOnDown = onDown;
            navigation.selectOnLeft = onLeft;
            navigation.selectOnRight = onRight;
        }

        target.navigation = navigation;
    }

    public static System.Type GetMemberType(this MemberInfo member)
    {
        switch (member.MemberType)
        {
            case MemberTypes.Field:
                return ((FieldInfo)member).FieldType;
            case MemberTypes.Property:
                return ((PropertyInfo)member).PropertyType;
            default:
                // Any other kind of member, such as a method, gives its declaring type.
                return member.DeclaringType;
        }
    }

    public static void SetMemberValue(this MemberInfo member, object target, object value)
    {
        if (member.MemberType == MemberTypes.Property)
        {
            // A property without a setter is left unchanged with no message; members that are
            // neither property nor field are logged.
            if (((PropertyInfo)member).CanWrite)
            {
                ((PropertyInfo)member).SetValue(target, value);
            }
        } else if (member.MemberType == MemberTypes.Field)
        {
            ((FieldInfo)member).SetValue(target, value);
        } else
        {
            Debug.Log("Can't set member value of " + member.Name + " it is not a field or property");
        }
    }

    public static object GetMemberValue(this MemberInfo member, object target)
    {
        switch (member.MemberType)
        {
            case MemberTypes.Field:
                return ((FieldInfo)member).GetValue(target);
            case MemberTypes.Property:
                if (((PropertyInfo)member).CanRead)
                { 
                    return ((PropertyInfo)member).GetValue(target);
                }
                // A write-only property falls through to return null, as do other member kinds
                // after logging.
                break;
            default:
                Debug.Log("Can't set member value of " + member.Name + " it is not a field or property");
                break;
        }
        return null;
    }

    public static bool GetMemberIsSerialized(this MemberInfo member)
    {
        // Only fields can count: a field is serialized unless marked NonSerialized, and properties
        // always give false.
        return member.MemberType == MemberTypes.Field && !((FieldInfo)member).IsNotSerialized;
    }

    public static bool HasMember(this MemberInfo member, string memberName)
    {
        // Searches the type that declares this member, not the member's own type, for public
        // instance or static members, including inherited statics.
        return member.DeclaringType.GetMember(memberName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty).Length > 0;
    }

    public static string GetAfterLast(this string source, string lastCharacter)
    {
        // The +1 steps one character past the last match, e.g. "a/b/c" with "/" gives "c"; with no
        // match LastIndexOf gives -1 and the whole string is returned.
        return source.Substring(source.LastIndexOf(lastCharacter) + 1);
    }
}
