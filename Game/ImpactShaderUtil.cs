/*
 * Keeps recent impact points in a queue and publishes them to shaders as the global vector array
 * "_ImpactArray". Each entry holds the position in xyz and the shader time of the impact in w. The
 * static constructor creates the queue before first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ImpactShaderUtil
{
    static ImpactShaderUtil()
    {
        ClearImpacts();
    }

    private static Queue<Vector4> _ImpactQueue;
    private static Vector4[] _tempImpactArray = new Vector4[10];

    public static void AddImpact(Vector3 impactPoint)
    {
        Utils.DrawCross(impactPoint, 0.1f, Color.red, 5);

        if (_ImpactQueue.Count >= _tempImpactArray.Length)
        {
            _ImpactQueue.Dequeue();
        }

        // The w component stores the y of the global _Time shader vector at the moment of impact.
        _ImpactQueue.Enqueue(new Vector4(impactPoint.x, impactPoint.y, impactPoint.z, Shader.GetGlobalVector("_Time").y));


        SendUploadToGPU();
    }

    public static void ClearImpacts()
    {
        _ImpactQueue = new Queue<Vector4>(10);
        SendUploadToGPU();
    }

    public static void SendUploadToGPU()
    {
        _ImpactQueue.CopyTo(_tempImpactArray, 0);

        Shader.SetGlobalVectorArray("_ImpactArray", _tempImpactArray);
    }
}
