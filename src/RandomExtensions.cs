/*
 * Random helpers: a weighted pick from a dictionary of weights and a normally distributed sample.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RandomExtensions
{
    public static T GetRandomElementWeighted<T>(Dictionary<T, int> elements)
    {
        // Keys map running weight totals to elements; the first total above a draw in [0, total)
        // wins, so weights A=2, B=3 give bounds 2 and 5: draws 0–1 pick A, 2–4 pick B.
        Dictionary<int, T> helper = new Dictionary<int, T>();
        int total = 0;

        foreach (KeyValuePair<T, int> entry in elements)
        {
            total += entry.Value;
            helper.Add(total, entry.Key);
        }

        int randNum = UnityEngine.Random.Range(0, total);

        foreach (KeyValuePair<int, T> entry in helper)
        {
            if (randNum < entry.Key)
                return entry.Value;
        }

        return default(T);

    }

    public static float Gaussian(float mu = 0, float sigma = 1)
    {
        var rand1 = UnityEngine.Random.Range(0f, 1f);
        var rand2 = UnityEngine.Random.Range(0f, 1f);

        // Box–Muller transform of the two uniform draws.
        var gaussianRand = Math.Sqrt(-2.0 * Math.Log(rand1)) *
                              Math.Sin(2.0 * Math.PI * rand2);

        var randomValue = mu + sigma * gaussianRand;

        return (float)randomValue;
    }
}
