/// <summary>
/// The session state of a finished battle.
/// </summary>
public interface IBattleEndState : INetworkSessionState
{
    bool IsWinner { get; }
}
