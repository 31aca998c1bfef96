#if UNITY_EDITOR

using UnityEditor;

#endif

using UnityEngine;


public class ReadOnlyAttribute : PropertyAttribute
{

}

public class BeginReadOnlyGroupAttribute : PropertyAttribute
{

}

public class EndReadOnlyGroupAttribute : PropertyAttribute
{

}
