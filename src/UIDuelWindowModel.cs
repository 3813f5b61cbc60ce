using System;

/// <summary>
/// Shared by the PvP window's controller and its view (UIPvPview): the controller sets the session and
/// invokes the actions, and the view subscribes to them.
/// </summary>
public class UIDuelWindowModel : IWWindowModel
{
    public Action<string> OnUpdateMatchmakingInfo { get; set; }
    public Action OnNetworkSessionStateChanged { get; set; }
    public NetworkSession ActiveNetworkSession { get; set; }
}
