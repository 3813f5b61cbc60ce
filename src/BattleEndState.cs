using System;

/// <summary>
/// The finished battle, won or lost; the battle window ends the fight and the session on it. The
/// battle's room is no longer one to rejoin.
/// </summary>
public class BattleEndState : IBattleEndState
{
    public BattleEndState(bool isWinner)
    {
        IsWinner = isWinner;
    }

    public Action<INetworkSessionState> OnSessionUpdate { get; set; }

    public bool IsWinner { get; private set; }

    public int SessionType => (int)global::SessionType.TournamentBattleEnd;

    public void BeginState(NetworkSession networkSession)
    {
        var profile = IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile as KnightsUserProfile;
        if (profile != null) { profile.LastRoomId = null; }
    }

    public void EndState()
    {
    }

    public string GetDescription() => "BattleEnd - IsWinner=" + IsWinner;
}
