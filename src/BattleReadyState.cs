#region Usings
using System;
#endregion

/// <summary>
/// State in which both players are in the room and each says it is ready; when both are, the battle
/// begins in this room, whose id the profile keeps so that a lost connection can rejoin it.
/// </summary>
public class BattleReadyState : IBattleReadyState
{
    private NetworkSession networkSession;

    #region INetworkSessionState implementation

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public bool IsMeReady { get; private set; }

    public void BeginState(NetworkSession networkSession)
    {
        this.networkSession = networkSession;

        networkSession.NetworkManager.NetworkObserver.OnRoomUpdatedEvent += OnRoomUpdatedEventHandler;

        if (OnSessionUpdate != null) { OnSessionUpdate(this); }
    }

    public void EndState()
    {
        networkSession.NetworkManager.NetworkObserver.OnRoomUpdatedEvent -= OnRoomUpdatedEventHandler;
    }

    public string GetDescription() => $"BattleReady - IsMeReady={IsMeReady}";

    public int SessionType => NetworkSessionType.BATTLE_READY;

    #endregion

    private void OnRoomUpdatedEventHandler()
    {
        var networkManager = networkSession.NetworkManager;
        var clients = networkManager.GetClientsIdsInJoinedRoom();
        IsMeReady = networkManager.IsReady(networkManager.ClientId);

        if (clients.Count == 2 && clients.TrueForAll(networkManager.IsReady))
        {
            var profile = IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile as KnightsUserProfile;
            if (profile != null) { profile.LastRoomId = networkManager.RoomId; }

            networkSession.ToBattleProcessState();
        }
        else if (OnSessionUpdate != null) { OnSessionUpdate(this); }
    }
}
