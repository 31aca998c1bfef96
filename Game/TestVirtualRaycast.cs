/*
 * Each frame casts a ray from trackedObject along its forward axis against colliders on the UI
 * layer; on a hit, it turns the hit point into a screen position and runs the event system's UI
 * raycast from there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

[RequireComponent(typeof(Canvas))]
public class TestVirtualRaycast : MonoBehaviour
{
    public Transform trackedObject;

    private Camera _cameraCached;
    // Start is called before the first frame update
    void Start()
    {
        _cameraCached = GetComponent<Camera>();
        var c = GetComponent<Canvas>();
        // The camera falls back from this object's own Camera to the canvas's world camera, then
        // to Camera.main.
        if (_cameraCached == null) _cameraCached = c.worldCamera != null ? c.worldCamera : Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        SendDataToUI();
    }

    private List<UnityEngine.EventSystems.RaycastResult> _resultList = new List<UnityEngine.EventSystems.RaycastResult>();
    private void SendDataToUI()
    {
        Vector3 origin = trackedObject.position;
        Vector3 direction = trackedObject.forward;

        Debug.DrawRay(origin, direction * 100, Color.red);

        if (Physics.Raycast(origin, direction, out RaycastHit hit, 100, 1 << LayerMask.NameToLayer("UI")))
        {
            UnityEngine.EventSystems.PointerEventData pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                position = _cameraCached.WorldToScreenPoint(hit.point)
            };

            UnityEngine.EventSystems.EventSystem.current?.RaycastAll(pointerEventData, _resultList);

            Utils.DrawSphere(hit.point, 0.5F, Color.red);
        }
    }
}
