/*
 * Session state that restores the network connection and then returns the session to its previous
 * state. BeginState subscribes to the observer's connection events and creates a helper GameObject
 * to host coroutines. EndState unsubscribes and destroys that object, which also stops any running
 * retry. While disconnected, Connect is called and a coroutine waits up to 5 seconds. It then
 * either returns to the previous state or calls Connect again, so attempts repeat every 5 seconds
 * until a connection appears.
 */
#region Usings
using System;
using System.Collections;
using UnityEngine;
#endregion

public class NetworkConnectionState : INetworkSessionState, INetworkConnectionState
{
    private NetworkSession networkSession;
    private MonoBehaviour coroutineHandler;
    private float retryConnectionTime = 5f;
    private bool m_isRetrying;

    #region INetworkSessionState implementation

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public void BeginState(NetworkSession networkSession)
    {
        this.networkSession = networkSession;

        networkSession.NetworkManager.NetworkObserver.OnConnectedEvent += OnConnectedEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnConnectionFailEvent += OnConnectionFailEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnDisconnectedEvent += OnDisconnectedEventHandler;

        // A plain class cannot run coroutines, so an EmptyComponent on a new object serves as
        // their host.
        coroutineHandler = new GameObject("network.state.handler").AddComponent<EmptyComponent>();

        if (networkSession.NetworkManager.IsConnected) { networkSession.ToPreviousState(); }
        else { ConnectToNetwork(); }

        if (OnSessionUpdate != null) { OnSessionUpdate(this); }
    }

    public void EndState()
    {
        networkSession.NetworkManager.NetworkObserver.OnConnectedEvent -= OnConnectedEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnConnectionFailEvent -= OnConnectionFailEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnDisconnectedEvent -= OnDisconnectedEventHandler;

        UnityEngine.Object.Destroy(coroutineHandler.gameObject);
    }

    public string GetDescription() => $"NetworkConnectionState - IsConnected={networkSession.NetworkManager.IsConnected}";

    public int SessionType => NetworkSessionType.BATTLE_FOUND;

    #endregion

    public void ConnectToNetwork()
    {
        if (networkSession.NetworkManager.IsConnected) { networkSession.ToPreviousState(); }
        else
        {
            networkSession.NetworkManager.Connect();
            coroutineHandler.StartCoroutine(RetryConnectionCoroutine());
        }
    }

    // Event handlers.

    private void OnConnectedEventHandler()
    {
        if (OnSessionUpdate != null) { OnSessionUpdate(this); }

        networkSession.ToPreviousState();
    }

    private void OnConnectionFailEventHandler(string error)
    {
    }

    /// <summary>
    /// A disconnect starts a retry loop unless one is already running.
    /// </summary>
    private void OnDisconnectedEventHandler()
    {
        if (!m_isRetrying) { coroutineHandler.StartCoroutine(RetryConnectionCoroutine()); }
    }

    #region Coroutine

    private IEnumerator RetryConnectionCoroutine()
    {
        m_isRetrying = true;
        var time = 0f;

        while (time < retryConnectionTime)
        {
            // Once connected, time is pushed to the limit so the loop ends this frame; e.g.
            // connected after 1.2 s, the wait ends then rather than at 5 s.
            if (networkSession.NetworkManager.IsConnected) { time = retryConnectionTime; }
            time += Time.deltaTime;
            // Yielding a value that is not a yield instruction makes Unity resume on the next
            // frame.
            yield return time;
        }

        // Cleared before ConnectToNetwork may start the next coroutine, so a later disconnect can
        // still start one.
        m_isRetrying = false;
        if (networkSession.NetworkManager.IsConnected) { networkSession.ToPreviousState(); }
        else { ConnectToNetwork(); }
    }

    #endregion
}
