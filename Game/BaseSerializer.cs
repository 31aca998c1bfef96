/*
 * Implements ISerializable by reflection. Writing and reading both walk the instance fields and
 * properties of the runtime type, skip members marked NonSerialized, and key each value by its
 * member name. Writing runs through GetObjectData and ReflectionSerialize. Reading runs through
 * the SerializationInfo constructor and ReflectionParse, which fills only fields. The same member
 * walk drives CopyField, which copies a same-named member between a serializer and a live object
 * and converts mismatched types through a public static method found by reflection, such as an
 * implicit operator.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class BaseSerializer : ISerializable
{

    /// <summary>
    /// Create a serializable blank object from data
    /// </summary>
    public BaseSerializer()
    {

    }

    /// <summary>
    /// Constructor used by the serialize funtion to retrieve data from file
    /// </summary>
    public BaseSerializer(SerializationInfo info, StreamingContext context)
    {
        // This runs inside base construction, after derived field initializers, so stored values
        // replace those initial values.
        EnumerateValidFields(info, ReflectionParse);
    }



    /// <summary>
    /// Executed by serializer
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        EnumerateValidFields(info, ReflectionSerialize);
    }

    /// <summary>
    /// Determine if ToSerialize
    /// </summary>
    protected virtual void EnumerateValidFields<T>(T info, System.Action<T, MemberInfo> actionToPerform)
    {
        // Members come from the runtime serializer type, not from T, so the serializer's own
        // member names decide what is visited even when info is a live component. Only instance
        // members are listed, fields first: static priorities and callbacks are never stored, and
        // private fields declared in base classes aren't returned.
        MemberInfo[] members = GetAllFields(GetType()).Cast<MemberInfo>().Concat(GetAllProperties(GetType())).ToArray();

        for (int i = 0; i < members.Length; i++)
        {
            if (members[i].GetCustomAttribute<System.NonSerializedAttribute>() != null)
            {
                continue;
            }

            actionToPerform(info, members[i]);
        }

    }

    protected virtual void ReflectionParse(SerializationInfo info, MemberInfo field)
    {
        // Properties are skipped on reading, so only fields are restored from the stream.
        if (field.MemberType == MemberTypes.Property) return;

        field.SetMemberValue(this, info.GetValue(field.Name, field.GetMemberType()));
    }

    protected virtual void ReflectionSerialize(SerializationInfo info, MemberInfo field)
    {
        if (field.GetMemberIsSerialized())
        {
            info.AddValue(field.Name, field.GetMemberValue(this));
        }
    }


    protected FieldInfo[] GetAllFields(System.Type targetType)
    {
        return targetType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
    }


    protected PropertyInfo[] GetAllProperties(System.Type targetType)
    {
        return targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
    }


    protected static MemberInfo GetMember(System.Type targetType, string name)
    {
        var memberFound = targetType.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        if(memberFound.Length > 0) {
            return memberFound[0];
        }
        return null;
    }

    //here we gather our fields in an actual object
    protected void GatherFieldOfObject<T>(T obj, MemberInfo info) {
        CopyField(obj, this, info.Name);
    }
    //here we use our data to feed into an actual object
    protected void ApplyFieldToObject<T>(T obj, MemberInfo info) {
        CopyField(this, obj, info.Name);
    }

    protected static void CopyField<T1,T2>(T1 from, T2 to, string fieldName) {
        MemberInfo fromField = GetMember(from.GetType(), fieldName);
        if (fromField == null) {
            //required since if we use a version of the struct where the value doesn't exist, the deserializer wont fallback as expected
            return;
        }

        // The destination is looked up by the name the source reported, so a member missing on
        // either side leaves the destination unchanged.
        MemberInfo toField = GetMember(to.GetType(), fromField.Name);
        if (toField == null) {
            return;
        }


        object fromValue = fromField.GetMemberValue(from);

        //if the fields arent identical, we need to convert it
        if (toField.GetMemberType() != fromField.GetMemberType()) {
            // Arrays are converted element by element: a new array of the destination type and the
            // same length is filled with the converter's result for each source element.
            if(fromField.GetMemberType().IsArray && toField.GetMemberType().IsArray) {
                var fromArray = (System.Array) fromField.GetMemberValue(from);
                if (fromArray == null) {
                    Debug.Log(fromField.Name);
                    return;
                }

                System.Array toSave = (System.Array)System.Activator.CreateInstance(toField.GetMemberType(), fromArray.Length);

                //first we get the actual convertor for our types

                if (!GetConvertor(fromField.GetMemberType().GetElementType(), toField.GetMemberType().GetElementType(), out var convertorArray)) {
                    
                    return;
                }

                for(int i = 0; i < fromArray.Length; i++) {
                    toSave.SetValue(convertorArray.Invoke(null, new object[] { fromArray.GetValue(i) }), i);
                }

                fromValue = toSave;
            }
            else {
                // With no converter the destination keeps its current value; GetConvertor logs the
                // warning.
                if (!GetConvertor(fromField.GetMemberType(), toField.GetMemberType(), out var convertor)) {
                    return;
                }

                fromValue = convertor.Invoke(null, new object[] { fromValue });
            }
        }

        toField.SetMemberValue(to,fromValue);
    }


    protected static bool GetConvertor(System.Type sourceType, System.Type targetType, out MethodInfo convertor) {
        convertor = GetBestImplicitCast(sourceType, targetType);

        if (convertor == null) {
            Debug.LogWarning($"No conversion method found for {sourceType} ===> {targetType}");
            return false;
        }
        return true;
    }

    protected static MethodInfo GetBestImplicitCast(System.Type sourceType, System.Type targetType) {
        // The source type is scanned first, then the target type. ColorSerialized to Color is
        // found on ColorSerialized. Color to ColorSerialized finds nothing on Color, then finds
        // ColorSerialized's implicit operator taking Color.
        var toConvertImplicit = FindMatchingCast(sourceType, targetType);
        if(toConvertImplicit == null) {
            toConvertImplicit = FindMatchingCast(sourceType, targetType, targetType);
        }

        return toConvertImplicit;
    }

    protected static MethodInfo FindMatchingCast(System.Type from, System.Type to, System.Type typeScanned = null) {
        typeScanned = typeScanned ?? from;

        MethodInfo[] convertorCandidates = typeScanned.GetMethods(BindingFlags.Static | BindingFlags.Public);
        for (int i = 0; i < convertorCandidates.Length; i++) {
            // Only the return type and the first parameter are compared, methods with no
            // parameters are skipped, and the first match in GetMethods order wins.
            if (convertorCandidates[i].ReturnType == to) {
                var arguments = convertorCandidates[i].GetParameters();
                if(arguments.Length == 0) continue;


                if (arguments[0].ParameterType == from) {
                    return convertorCandidates[i];
                }

            }
        }

        return null;
    }
}
