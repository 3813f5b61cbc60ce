/*
 * Serializable spline point holding a position, eleven sub-knot slots, and a distance from start
 * that Invalidate resets to its initial -1.
 */
using System;
using UnityEngine;

[Serializable]
public class Knot
{
    public Vector3 position;
    public float distanceFromStart = -1f;
    public CatmullRomSpline.SubKnot[] subKnots = new CatmullRomSpline.SubKnot[11];

    public Knot(Vector3 position)
    {
        this.position = position;
    }

    public void Invalidate()
    {
        this.distanceFromStart = -1f;
    }
}
