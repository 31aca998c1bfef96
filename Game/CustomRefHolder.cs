/*
 * Attaches one public, serialized SerializableDictionaryStringRef field to a GameObject.
 */
using UnityEngine;

public class CustomRefHolder : MonoBehaviour
{
	public SerializableDictionaryStringRef CustomRefs;
}
