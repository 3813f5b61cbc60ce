using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points of the level's arena, found by name.
/// </summary>
public class LevelControllerNew : MonoBehaviour
{
    public static LevelControllerNew runtime;

    public List<Transform> points;

    private void Awake()
    {
        runtime = this;
    }

    /// <summary>
    /// -1 when no point has that name.
    /// </summary>
    public int PointIndexByName(string pointName)
    {
        return points.FindIndex(p => p.name == pointName);
    }
}
