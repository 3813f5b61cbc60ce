#region Usings
using System;
#endregion

/// <summary>
/// State in which the client waits for an opponent: it joins a room that waits for a player, or opens
/// one, and moves on to the battle-ready state once the room holds two clients.
/// </summary>
public class MatchmakingState : INetworkSessionState
{
    private NetworkSession networkSession;

    #region INetworkSessionState implementation

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public void BeginState(NetworkSession networkSession)
    {
        this.networkSession = networkSession;

        if (OnSessionUpdate != null) { OnSessionUpdate(this); }

        if (networkSession.NetworkManager.IsConnected)
        {
            networkSession.NetworkManager.NetworkObserver.OnRoomUpdatedEvent += OnRoomUpdatedEventHandler;
            networkSession.NetworkManager.JoinRandomRoom();
        }
        else { networkSession.ToNetworkConnectionState(); }
    }

    public void EndState()
    {
        networkSession.NetworkManager.NetworkObserver.OnRoomUpdatedEvent -= OnRoomUpdatedEventHandler;
    }

    public string GetDescription() => $"Matchmaking - Players={networkSession.NetworkManager.GetClientsIdsInJoinedRoom().Count}";

    public int SessionType => NetworkSessionType.MATCHMAKING;

    #endregion

    private void OnRoomUpdatedEventHandler()
    {
        if (OnSessionUpdate != null) { OnSessionUpdate(this); }

        if (networkSession.NetworkManager.GetClientsIdsInJoinedRoom().Count == 2) { networkSession.ChangeState(new BattleReadyState()); }
    }
}
