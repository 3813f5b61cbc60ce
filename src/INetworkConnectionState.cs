/// <summary>
/// Marks the session state that brings the network connection up.
/// </summary>
public interface INetworkConnectionState
{
}
