using System;
using Obvious.Soap;
using UnityEngine;

public abstract class BaseLevelObject : MonoBehaviour
{
    private static bool WaitForInitCallback;
    public static event Action LevelInitCallback;

    /// <summary>
    /// First method called when inheriting this class.
    /// Called when all objects awake on scene reset - then on End Awake.
    /// </summary>
    protected abstract void LevelInit();

    public static void WaitForLevelInit()
    {
        WaitForInitCallback = true;
    }

    /// <summary>
    /// Calls LevelInitCallback once, boradcasting to all subbed methods and prevent late subscribtion.
    /// </summary>
    public static void CallLevelInit()
    {
        WaitForInitCallback = false;
        LevelInitCallback?.Invoke();
        LevelInitCallback = null;
    }

    protected virtual void Awake()
    {
        if (WaitForInitCallback)
        {
            LevelInitCallback += LevelInit;
        }
        else
        {
            LevelInit();
        }
    }
}
