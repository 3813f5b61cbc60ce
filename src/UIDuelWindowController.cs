/// <summary>
/// Controller of the PvP window (Resources/Windows/UIDuelWindow): finds the session when the window
/// opens and passes its state changes, and its updates as matchmaking info, to the model; its search,
/// cancel and ready buttons move the session through matchmaking.
/// </summary>
public class UIDuelWindowController : IWWindowController
{
    public override IWWindowModel CreateModel()
    {
        return new UIDuelWindowModel();
    }

    public override void ShowWindow(IWUIWindow window, IWWindowModel windowModel)
    {
        base.ShowWindow(window, windowModel);

        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.ActiveNetworkSession = UnityEngine.Object.FindObjectOfType<NetworkSession>();
        viewModel.ActiveNetworkSession.OnSessionStateChanged += OnSessionStateChangedHandler;
        viewModel.ActiveNetworkSession.OnSessionStateUpdateEvent += OnUpdateNetworkSessionState;

        OnSessionStateChangedHandler();
    }

    public override void CloseWindow(IWUIWindow window)
    {
        base.CloseWindow(window);

        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.ActiveNetworkSession.OnSessionStateChanged -= OnSessionStateChangedHandler;
        viewModel.ActiveNetworkSession.OnSessionStateUpdateEvent -= OnUpdateNetworkSessionState;
    }

    // The view reads the state's type, so a session without a state is not passed on.
    private void OnSessionStateChangedHandler()
    {
        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        if (viewModel.ActiveNetworkSession.CurrentState != null)
        {
            viewModel.OnNetworkSessionStateChanged.SafeInvoke();
        }
    }

    private void OnUpdateNetworkSessionState(INetworkSessionState sessionState)
    {
        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.OnUpdateMatchmakingInfo.SafeInvoke(sessionState.GetDescription());
    }

    public void OnSearchButtonEvent()
    {
        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.ActiveNetworkSession.ToMatchmakingState();
    }

    public void OnCancelSearchButtonEvent()
    {
        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.ActiveNetworkSession.ToReadyForMatchmakingState();
    }

    public void OnBattleReadyButtonEvent()
    {
        UIDuelWindowModel viewModel = Model as UIDuelWindowModel;
        viewModel.ActiveNetworkSession.NetworkManager.SetReady();
    }
}
