using UnityEngine;

/// <summary>
/// The trail behind a moving head (this object): a knot is added to the spline wherever the head moves.
/// Only the last maxLength units of the spline make the visible trail; nothing is drawn here.
/// </summary>
public class SplineTrailRenderer : MonoBehaviour
{
    public CatmullRomSpline spline = new CatmullRomSpline();
    public float maxLength = 500f;

    void Update()
    {
        Vector3 position = transform.position;
        if (spline.knots.Count == 0 || spline.knots[spline.knots.Count - 1].position != position)
        {
            spline.AddKnot(position);
        }
    }

    public void Clear()
    {
        spline.Clear();
    }
}
