using System;

/// <summary>
/// The battle under way in its room, entered through NetworkSession.ToBattleProcessState (as when a
/// rejoin succeeds). Reconnecting is ReconnectionState's part, so this state never reports it.
/// </summary>
public class BattleProcessState : IBattleProcessState
{
    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public bool IsReconnection => false;

    public float RemainingReconnectionTime => 0f;

    public int SessionType => (int)global::SessionType.TournamentBattle;

    public void BeginState(NetworkSession networkSession)
    {
    }

    public void EndState()
    {
    }

    public string GetDescription() => "BattleProcess";
}
