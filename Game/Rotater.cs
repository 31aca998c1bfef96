/*
 * Spins about its local axes by RotationPerAxis degrees per second, so (0, 90, 0) is a quarter
 * turn per second. It steps in FixedUpdate when isFixedUpdate is set and in Update otherwise.
 */
using FMODUnity;
using UnityEngine;

public class Rotater : MonoBehaviour
{
    public Vector3 RotationPerAxis;
    public bool isFixedUpdate = false;

    private void Update()
    {
        if (isFixedUpdate) return;

        Turn(Time.deltaTime);
    }

    private void FixedUpdate()
    {
        if (!isFixedUpdate) return;

        Turn(Time.fixedDeltaTime);
    }

    private void Turn(float delta)
    {
        this.transform.localRotation *= Quaternion.Euler(RotationPerAxis * delta);
    }
}
