using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Catmull-Rom spline through its knots. Each knot keeps samples (sub-knots) of the segment that starts at
/// it, with their distance from the start, so positions and tangents can be found by distance.
/// </summary>
[Serializable]
public class CatmullRomSpline
{
    [Serializable]
    public struct SubKnot
    {
        public float distanceFromStart;
        public Vector3 position;
        public Vector3 tangent;
    }

    public List<Knot> knots = new List<Knot>();

    public void AddKnot(Vector3 position)
    {
        knots.Add(new Knot(position));
        // The segment before the last one used the old end as its outer control point.
        if (knots.Count >= 2)
        {
            knots[knots.Count - 2].Invalidate();
        }
    }

    public void Clear()
    {
        knots.Clear();
    }

    public float Length()
    {
        if (knots.Count < 2) return 0f;
        Refresh();
        return knots[knots.Count - 1].distanceFromStart;
    }

    public Vector3 FindPositionFromDistance(float distance)
    {
        if (knots.Count == 0) return Vector3.zero;
        if (knots.Count == 1) return knots[0].position;
        SubKnot from, to;
        float t = FindSubKnots(distance, out from, out to);
        return Vector3.Lerp(from.position, to.position, t);
    }

    /// <summary>
    /// The direction of the spline at the distance; zero while it has fewer than two knots.
    /// </summary>
    public Vector3 FindTangentFromDistance(float distance)
    {
        if (knots.Count < 2) return Vector3.zero;
        SubKnot from, to;
        float t = FindSubKnots(distance, out from, out to);
        return Vector3.Lerp(from.tangent, to.tangent, t).normalized;
    }

    private float FindSubKnots(float distance, out SubKnot from, out SubKnot to)
    {
        Refresh();
        int i = 0;
        while (i < knots.Count - 2 && knots[i + 1].distanceFromStart < distance) i++;
        SubKnot[] subKnots = knots[i].subKnots;
        int j = 0;
        while (j < subKnots.Length - 2 && subKnots[j + 1].distanceFromStart < distance) j++;
        from = subKnots[j];
        to = subKnots[j + 1];
        float length = to.distanceFromStart - from.distanceFromStart;
        return length > 0f ? (distance - from.distanceFromStart) / length : 0f;
    }

    // Samples again every segment from the first knot whose distance is stale.
    private void Refresh()
    {
        knots[0].distanceFromStart = 0f;
        int first = knots.FindIndex(k => k.distanceFromStart < 0f);
        if (first < 0) return;
        for (int i = first - 1; i < knots.Count - 1; i++)
        {
            Vector3 p0 = knots[Math.Max(i - 1, 0)].position;
            Vector3 p1 = knots[i].position;
            Vector3 p2 = knots[i + 1].position;
            Vector3 p3 = knots[Math.Min(i + 2, knots.Count - 1)].position;
            SubKnot[] subKnots = knots[i].subKnots;
            float distance = knots[i].distanceFromStart;
            for (int j = 0; j < subKnots.Length; j++)
            {
                float t = (float)j / (subKnots.Length - 1);
                Vector3 position = 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t)
                    + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
                if (j > 0) distance += Vector3.Distance(subKnots[j - 1].position, position);
                subKnots[j].distanceFromStart = distance;
                subKnots[j].position = position;
                subKnots[j].tangent = 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t)
                    + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t));
            }
            knots[i + 1].distanceFromStart = distance;
        }
    }
}
