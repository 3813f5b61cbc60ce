/// <summary>
/// The session state of a battle under way, which may be reconnecting.
/// </summary>
public interface IBattleProcessState : INetworkSessionState
{
    bool IsReconnection { get; }

    float RemainingReconnectionTime { get; }
}
