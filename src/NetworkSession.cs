using System;
using UnityEngine;

/// <summary>
/// A PvP session over the multiplayer network manager: runs one session state at a time and tells
/// listeners when the state changes and when it reports an update.
/// </summary>
public class NetworkSession : MonoBehaviour
{
    private INetworkSessionState m_previousState;

    public Action<INetworkSessionState> OnSessionStateUpdateEvent;
    public Action OnSessionStateChanged;

    public NetworkManager NetworkManager { get; private set; }

    public GamePlayerAdapter GamePlayerAdapter { get; private set; }

    public INetworkSessionState CurrentState { get; private set; }

    private void Awake()
    {
        NetworkManager = gameObject.AddComponent<NetworkManager>();
        GamePlayerAdapter = new GamePlayerAdapter(this);
    }

    /// <summary>
    /// A session starts by rejoining the room the profile last played in, if any, else ready for
    /// matchmaking.
    /// </summary>
    private void Start()
    {
        var profile = IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile as KnightsUserProfile;
        if (profile != null && !string.IsNullOrEmpty(profile.LastRoomId)) { ChangeState(new ReconnectionState(profile.LastRoomId)); }
        else { ChangeState(new ReadyForMatchmakingState()); }
    }

    /// <summary>
    /// Ends the current state, then announces the new one before beginning it, so that a state which
    /// moves on at once from BeginState is announced after it.
    /// </summary>
    public void ChangeState(INetworkSessionState state)
    {
        if (CurrentState != null)
        {
            CurrentState.OnSessionUpdate -= OnSessionUpdateHandler;
            CurrentState.EndState();
        }

        m_previousState = CurrentState;
        CurrentState = state;
        Debug.Log(name + ": " + (state == null ? "no state" : state.GetType().Name));
        OnSessionStateChanged.SafeInvoke();

        if (state != null)
        {
            state.OnSessionUpdate += OnSessionUpdateHandler;
            state.BeginState(this);
        }
    }

    public void ToPreviousState()
    {
        ChangeState(m_previousState);
    }

    public void ToNetworkConnectionState()
    {
        ChangeState(new NetworkConnectionState());
    }

    public void ToReadyForMatchmakingState()
    {
        ChangeState(new ReadyForMatchmakingState());
    }

    public void ToMatchmakingState()
    {
        ChangeState(new MatchmakingState());
    }

    public void ToBattleProcessState()
    {
        ChangeState(new BattleProcessState());
    }

    /// <summary>
    /// Ends the current state, announces the session's end as a change to no state (as ChangeState does), and
    /// destroys the session with its connection.
    /// </summary>
    public void StopSession()
    {
        if (CurrentState != null)
        {
            CurrentState.OnSessionUpdate -= OnSessionUpdateHandler;
            CurrentState.EndState();
            CurrentState = null;
            OnSessionStateChanged.SafeInvoke();
        }

        Debug.Log(name + ": stopped");
        Destroy(gameObject);
    }

    private void OnSessionUpdateHandler(INetworkSessionState state)
    {
        OnSessionStateUpdateEvent.SafeInvoke(state);
    }
}
