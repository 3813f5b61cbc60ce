using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts the camera at one of its points, numbered from 1.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController runtime;

    public List<Transform> points;

    private void Awake()
    {
        runtime = this;
    }

    public void SetPointByNum(int pointNumber)
    {
        transform.position = points[pointNumber - 1].position;
        Debug.Log("Camera at point " + pointNumber);
    }
}
