/*
 * Stores a position as three plain floats so it serializes, with conversions from float arrays and
 * an implicit conversion to Unity's Vector3.
 */
using System;
using UnityEngine;

[Serializable]
public class ArrayVector
{
	public float x;
	public float y;
	public float z;

	[NonSerialized] private Vector3 _cachedVector3;
	[NonSerialized] private bool _vector3IsCached;

	public ArrayVector(float nX, float nY, float nZ)
	{
		x = nX;
		y = nY;
		z = nZ;
	}
	public ArrayVector(float[] floatArray)
	{
		// The array needs at least three elements.
		x = floatArray[0];
		y = floatArray[1];
		z = floatArray[2];
	}

	public static ArrayVector[] FromFloatArray(float[][] floatArray)
	{
		ArrayVector[] retVal = new ArrayVector[floatArray.Length];
		for (int i = 0; i < retVal.Length; i++)
		{
			retVal[i] = new ArrayVector(floatArray[i]);
		}

		return retVal;
	}

	public float this[int i]
	{
		get
		{
			// Any index other than 0 or 1, such as -1 or 5, returns z.
			if (i == 0)
				return x;
			else if (i == 1)
				return y;
			else
				return z;
		}
	}

	public override string ToString()
	{
		return "[" + x + "," + y + "," + z + "]";
	}

	public static implicit operator Vector3(ArrayVector self)
	{
		// A null ArrayVector converts to the zero vector.
		if (self == null)
			return default;
		if (!self._vector3IsCached)
		{
			self._cachedVector3 = new Vector3(self.x, self.y, self.z);
		}

		return self._cachedVector3;
	}
}
