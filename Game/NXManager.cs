/*
 * Holds a static flag and leaves singleton initialisation empty.
 */
using UnityEngine;

public class NXManager : GenericSingleton<NXManager>
{
    public static bool IsInit;

    protected override void Init()
    {
    }
}
