/*
 * Publishes this object's forward direction as the global shader vector _GlobalUILightDir every
 * frame, including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundLightDirection : MonoBehaviour
{
    void Awake()
    {
        Shader.SetGlobalVector("_GlobalUILightDir", transform.forward);
    }

    void Update()
    {
        Shader.SetGlobalVector("_GlobalUILightDir", transform.forward);
    }
}
