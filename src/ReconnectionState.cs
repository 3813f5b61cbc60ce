/*
 * Battle-time state that rejoins a known room after a connection loss. BeginState subscribes to
 * connection, lobby and room events, then reaches the room step by step: connect if needed, join
 * the lobby if not in it, then join the room by id. A successful join hands over to the battle
 * process state. A failed join clears the profile's saved room id and stops the session. A
 * disconnect starts a 30-second countdown; if it runs out, the player's health is set to zero and
 * both the fight and the session stop.
 */
#region Usings
using System;
using System.Collections;
using UnityEngine;
#endregion

public class ReconnectionState : INetworkSessionState, IBattleProcessState
{
    private NetworkSession networkSession;
    private MonoBehaviour coroutineHandler;
    private String targetRoomId;
    private bool m_isReconnecting;

    public ReconnectionState(String roomId)
    {
        this.targetRoomId = roomId;
    }

    #region INetworkSessionState implementation

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    /// <summary>
    /// Seconds left in the countdown, starting at 30 and falling each frame; meaningful only while
    /// IsReconnection is true.
    /// </summary>
    public float RemainingReconnectionTime { get; private set; }

    public bool IsReconnection => m_isReconnecting;

    public int SessionType => (int)global::SessionType.TournamentBattle;

    public void BeginState(NetworkSession networkSession)
    {
        this.networkSession = networkSession;

        networkSession.NetworkManager.NetworkObserver.OnConnectedEvent += OnConnectedEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnConnectionFailEvent += OnConnectionFailEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnDisconnectedEvent += OnDisconnectedEventHandler;

        networkSession.NetworkManager.NetworkObserver.OnJoinRoomEvent += OnJoinRoomEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnJoinRoomFailedEvent += OnJoinRoomFailedEventHandler;

        networkSession.NetworkManager.NetworkObserver.OnJoinedLobbyEvent += OnJoinedLobbyEventHandler;

        // Destroying this object in EndState is what stops a running countdown.
        coroutineHandler = new GameObject("network.state.handler").AddComponent<EmptyComponent>();

        if (networkSession.NetworkManager.IsConnected) { ConnectToRoom(); }
        else { ConnectToNetwork(); }

        if (OnSessionUpdate != null) { OnSessionUpdate(this); }
    }

    public void EndState()
    {
        networkSession.NetworkManager.NetworkObserver.OnConnectedEvent -= OnConnectedEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnConnectionFailEvent -= OnConnectionFailEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnDisconnectedEvent -= OnDisconnectedEventHandler;

        networkSession.NetworkManager.NetworkObserver.OnJoinRoomEvent -= OnJoinRoomEventHandler;
        networkSession.NetworkManager.NetworkObserver.OnJoinRoomFailedEvent -= OnJoinRoomFailedEventHandler;

        networkSession.NetworkManager.NetworkObserver.OnJoinedLobbyEvent -= OnJoinedLobbyEventHandler;

        UnityEngine.Object.Destroy(coroutineHandler.gameObject);
    }

    public string GetDescription()
    {
        return "Reconnection";
    }

    #endregion

    #region Connect methods

    private void ConnectToNetwork()
    {
        networkSession.NetworkManager.Connect();
    }

    private void OnConnectedEventHandler()
    {
        if (OnSessionUpdate != null) { OnSessionUpdate(this); }

        ConnectToRoom();
    }

    private void OnConnectionFailEventHandler(string error)
    {
    }

    private void OnDisconnectedEventHandler()
    {
        // Keeps repeated disconnects from stacking countdowns that would each end the fight.
        if(!m_isReconnecting)
            coroutineHandler.StartCoroutine(RetryConnectionCoroutine());
    }

    /// <summary>
    /// Gives 30 seconds in total and, while disconnected, retries Connect every 2 seconds, raising
    /// OnSessionUpdate every frame so the UI can show RemainingReconnectionTime.
    /// </summary>
    private IEnumerator RetryConnectionCoroutine()
    {
        m_isReconnecting = true;
        RemainingReconnectionTime = 30f;
        var timeToReconnectionAttempt = 2f;

        while (RemainingReconnectionTime > 0f)
        {
            RemainingReconnectionTime -= Time.deltaTime;
            timeToReconnectionAttempt -= Time.deltaTime;

            // Attempts fire roughly every 2 seconds and only while disconnected, so a full
            // countdown makes at most about 15 attempts.
            if (timeToReconnectionAttempt <= 0f && !networkSession.NetworkManager.IsConnected)
            {
                ConnectToNetwork();
                timeToReconnectionAttempt = 2f;
            }

            OnSessionUpdate.SafeInvoke(this);

            yield return null;
        }

        // The loop has no early exit, so reaching here means 30 s passed without EndState
        // destroying the handler; the player's unit is set to 0 health before both sessions stop.
        var fightControllerAdapter = networkSession.GamePlayerAdapter;
        fightControllerAdapter.SetHealthForUnit(fightControllerAdapter.PlayerUnitId, 0);
        fightControllerAdapter.StopSession();
        networkSession.StopSession();
        m_isReconnecting = false;
    }

    #endregion

    #region JoinRoom
    private void ConnectToRoom ()
    {
        // A room is joined by id only from the lobby; when not in it, OnJoinedLobbyEventHandler
        // finishes the join once the lobby is entered.
        if (networkSession.NetworkManager.IsInLobby)
            networkSession.NetworkManager.JoinRoom(targetRoomId);
        else
            networkSession.NetworkManager.JoinLobby();
    }

    private void OnJoinRoomEventHandler ()
    {
        networkSession.ToBattleProcessState();

        // After the switch CurrentState is the battle process state, so its listeners, not this
        // state's, get the update.
        if (networkSession.CurrentState.OnSessionUpdate != null)
            networkSession.CurrentState.OnSessionUpdate(networkSession.CurrentState);
    }

    private void OnJoinRoomFailedEventHandler()
    {
        // Clears the profile's saved room id before leaving the state with no successor and
        // stopping the session.
        var profile = IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile as KnightsUserProfile;
        profile.LastRoomId = null;

        networkSession.ChangeState(null);
        networkSession.StopSession();
    }

    private void OnJoinedLobbyEventHandler ()
    {
        networkSession.NetworkManager.JoinRoom(targetRoomId);
    }
    #endregion
}
