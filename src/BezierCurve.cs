/*
 * Evaluates a Bézier curve of any degree whose control points are scene Transforms, summing each
 * point's current position weighted by its Bernstein basis; with no points the result is
 * Vector3.zero.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BezierCurve
{
    [SerializeField]
    private List<Transform> m_points;

    public BezierCurve()
    {
        m_points = new List<Transform>();
    }

    public List<Transform> Points
    {
        get { return m_points; }
    }

    /// <summary>
    /// Returns position in point t, when 0 &lt;= t &lt;= 1
    /// </summary>
    public Vector3 GetPosition(float t)
    {
        Vector3 position = Vector3.zero;
        for (int i = 0; i < m_points.Count; i++)
        {
            position += m_points[i].position * GetBezierBasis(i, t);
        }
        return position;
    }

    private float GetBezierBasis(int i, float t)
    {
        int n = m_points.Count - 1;
        // Example with three points at t = 0.5: n = 2, so the weights are 1·0.25, 2·0.25 and
        // 1·0.25, giving 0.25, 0.5 and 0.25.
        return Factorial(n) / (Factorial(i) * Factorial(n - i)) * Mathf.Pow(t, i) * Mathf.Pow(1 - t, n - i);
    }

    private float Factorial(int number)
    {
        return number >= 1 ? Factorial(number - 1) * number : 1;
    }
}
