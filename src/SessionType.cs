/// <summary>
/// Session types of a tournament battle, compared as ints with INetworkSessionState.SessionType.
/// </summary>
public enum SessionType
{
    // ReconnectionState's number too, so the battle view shows its reconnection countdown.
    TournamentBattle = 8,
    TournamentBattleEnd = 9
}
