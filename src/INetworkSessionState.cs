using System;

/// <summary>
/// One state of a NetworkSession; the session begins and ends it and listens to its updates.
/// </summary>
public interface INetworkSessionState
{
    Action<INetworkSessionState> OnSessionUpdate { get; set; }

    void BeginState(NetworkSession networkSession);

    void EndState();

    string GetDescription();

    int SessionType { get; }
}
