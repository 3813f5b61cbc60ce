/// <summary>
/// The session types that the PvP view switches on. They share the int space of
/// INetworkSessionState.SessionType with SessionType.
/// </summary>
public static class NetworkSessionType
{
    public const int IDLE = 1;
    public const int MATCHMAKING = 2;
    public const int BATTLE_READY = 3;
    // NetworkConnectionState's number: the view shows the connection buttons for it.
    public const int BATTLE_FOUND = 7;
}
