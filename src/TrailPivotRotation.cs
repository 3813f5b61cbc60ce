/*
 * Spins the object about its local z axis, rotationSpeed degrees per second.
 */
using UnityEngine;

public class TrailPivotRotation : MonoBehaviour
{
    public float rotationSpeed = 1f;

    void Update()
    {
        transform.Rotate(0f, 0f, Time.deltaTime * rotationSpeed);
    }
}
