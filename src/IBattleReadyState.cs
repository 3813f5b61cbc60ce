/// <summary>
/// The session state in which both players are in the room and each says whether it is ready.
/// </summary>
public interface IBattleReadyState : INetworkSessionState
{
    bool IsMeReady { get; }
}
