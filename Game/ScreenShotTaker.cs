/*
 * Saves a PNG screenshot on F12 under the replay save root, named with the current date and time,
 * with slashes and colons swapped for dashes.
 */
using System;
using UnityEngine;

public class ScreenShotTaker : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F12))
        {
            ScreenCapture.CaptureScreenshot(SaveLoadManager.ReplaySaveRoot + "/CyberHook/CyberHook Screenshot # " + DateTime.Now.ToString("G").Replace('/', '-').Replace(':','-') + ".png", 1);
            Debug.Log("Capture done");
        }
    }
}
