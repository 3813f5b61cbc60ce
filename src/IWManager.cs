using UnityEngine;

/// <summary>
/// Base of a service's manager: a component on its own object, so that it can run coroutines.
/// </summary>
public class IWManager<T> : MonoBehaviour where T : IWManager<T>
{
}
