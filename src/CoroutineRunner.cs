using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs callbacks later for objects that cannot run coroutines themselves.
/// </summary>
public class CoroutineRunner : SingletonGameObject<CoroutineRunner>
{
    public void ExecuteAfterDelay(Action callback, float delay = 0f)
    {
        StartCoroutine(ExecuteAfterDelayRoutine(callback, delay));
    }

    private IEnumerator ExecuteAfterDelayRoutine(Action callback, float delay)
    {
        yield return new WaitForSeconds(delay);
        callback.SafeInvoke();
    }
}
