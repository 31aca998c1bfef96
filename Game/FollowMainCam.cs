/*
 * Copies the main camera's position and rotation, each only when its flag is set. It refetches
 * Camera.main while the cached camera is missing or inactive, and a frame that refetches copies
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowMainCam : MonoBehaviour 
{
    public bool Position = true;
    public bool Rotation = true;

    private Camera targetCam;

    void Update()
    {
        if (targetCam == null)
        {
            targetCam = Camera.main;
        }
        else if (!targetCam.gameObject.activeInHierarchy)
        {
            targetCam = Camera.main;
        }
        else
        {
            if (Position)
            {
                transform.position = targetCam.transform.position;
            }

            if (Rotation)
            {
                transform.rotation = targetCam.transform.rotation;
            }
        }
    }
} 
