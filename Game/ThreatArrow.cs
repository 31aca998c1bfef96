/*
 * Defines a component whose Start and Update are empty.
 */
using UnityEngine;

public class ThreatArrow : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
