/*
 * Holds one inspector field tagged with InspectorButtonAttribute for UserUploadToSteam.
 */
using UnityEngine;

public class WorkshopUploader : MonoBehaviour
{
    [InspectorButtonAttribute("UserUploadToSteam", 200)]
    public bool SendLevelToSteam;
}
