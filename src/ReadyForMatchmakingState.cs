/*
 * Idle session state that notifies listeners on entry, then leaves any current room when
 * connected, or hands the session to the connection state when not. It holds no resources, so
 * EndState has nothing to undo.
 */
#region Usings
using System;
using UnityEngine;
#endregion

public class ReadyForMatchmakingState : INetworkSessionState
{
    #region INetworkSessionState implementation

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public void BeginState(NetworkSession networkSession)
    {
        if (OnSessionUpdate != null) { OnSessionUpdate(this); }

        if (networkSession.NetworkManager.IsConnected)
        {
            if (networkSession.NetworkManager.IsInRoom) { networkSession.NetworkManager.LeaveRoom(); }
        }
        else { networkSession.ToNetworkConnectionState(); }
    }

    public void EndState()
    {
    }

    public string GetDescription()
    {
        return "ReadyForMatchmaking";
    }

    public int SessionType => NetworkSessionType.IDLE;

    #endregion
}
