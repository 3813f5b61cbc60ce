using UnityEngine;

/// <summary>
/// A component without behaviour, added to an object only to run coroutines on it.
/// </summary>
public class EmptyComponent : MonoBehaviour
{
}
