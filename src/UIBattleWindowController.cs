/// <summary>
/// Connects the battle window to the scene's network session and fight controller. ShowWindow finds
/// both, stores them on the model and subscribes. Each event is passed on to the matching model
/// callback if the view has set one, and CloseWindow detaches the same handlers. When the session
/// state becomes null, the window is swapped for a reconnection window. At a tournament battle end,
/// the window closes, the result is reported, the fight stops and the network session stops 1 s
/// later. The attack and block buttons call the player unit directly.
/// </summary>
public class UIBattleWindowController : IWWindowController
{
    public override IWWindowModel CreateModel()
    {
        return new UIBattleWindowModel();
    }

    public override void UpdateWindow(IWUIWindow window)
    {
        base.UpdateWindow(window);
    }

    public override void ShowWindow(IWUIWindow window, IWWindowModel windowModel)
    {
        base.ShowWindow(window, windowModel);

        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;

        // FindObjectOfType returns null when no NetworkSession exists, and the subscription below
        // would then throw.
        viewModel.ActiveNetworkSession = UnityEngine.Object.FindObjectOfType<NetworkSession>();
        viewModel.ActiveNetworkSession.OnSessionStateUpdateEvent += OnUpdateNetworkSessionState;
        viewModel.ActiveNetworkSession.OnSessionStateChanged += OnSessionStateChangedHandler;

        viewModel.CurrentFightController = UnityEngine.Object.FindObjectOfType<FightController>();
        viewModel.CurrentFightController.OnUpdateHealthEvent += OnUpdateUnitHealth;
        viewModel.CurrentFightController.OnUpdateUnitsIdsEvent += OnUpdateUnitsIdsEventHandler;
    }   

    /// <summary>
    /// Detaches from the objects stored in ShowWindow, so ShowWindow must have run before.
    /// </summary>
    public override void CloseWindow(IWUIWindow window)
    {
        base.CloseWindow(window);

        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        viewModel.ActiveNetworkSession.OnSessionStateUpdateEvent -= OnUpdateNetworkSessionState;
        viewModel.ActiveNetworkSession.OnSessionStateChanged -= OnSessionStateChangedHandler;

        viewModel.CurrentFightController.OnUpdateHealthEvent -= OnUpdateUnitHealth;
        viewModel.CurrentFightController.OnUpdateUnitsIdsEvent -= OnUpdateUnitsIdsEventHandler;
    }
    
    private void OnUpdateUnitsIdsEventHandler()
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        // The view may leave any model callback unset, so each is checked before it is called.
        if (viewModel.OnUpdateUnitsIdsEvent != null)
        {
            viewModel.OnUpdateUnitsIdsEvent();
        }        
    }

    private void OnUpdateUnitHealth(UnitController unitController)
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        if (viewModel.OnUpdateUnitHealth != null)
        {
            viewModel.OnUpdateUnitHealth(unitController);
        }
    }

    private void OnSessionStateChangedHandler()
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        // A null state is treated as a lost session.
        if (viewModel.ActiveNetworkSession.CurrentState == null)
        {
            IWUIManager.Instance.CloseWindow(Window);
            IWUIManager.Instance.ShowWindow("ReconnectionWindow");
        }
        else
        {            
            switch (viewModel.ActiveNetworkSession.CurrentState.SessionType)
            {
                case (int) SessionType.TournamentBattleEnd:
                    // For the TournamentBattleEnd type, the state is expected to implement
                    // IBattleEndState.
                    IBattleEndState battleEndState = viewModel.ActiveNetworkSession.CurrentState as IBattleEndState;
                    
                    IWUIManager.Instance.CloseWindow(Window);

                    // Reports whether the player won. The error callback discards the message.
                    IWService<TournamentsService, ITournamentsManager>.Instance.Manager.UpdateTournamentSessions(battleEndState.IsWinner, (string err) => { });
                    viewModel.CurrentFightController.StopSession();

                    // Stops the network session 1 s after the fight controller.
                    CoroutineRunner.Instance.ExecuteAfterDelay(viewModel.ActiveNetworkSession.StopSession, 1f);
                    break;
                default:
                    if (viewModel.OnNetworkSessionStateChanged != null)
                    {
                        viewModel.OnNetworkSessionStateChanged();
                    }                    
                    break;
            }
        }        
    }

    private void OnUpdateNetworkSessionState(INetworkSessionState sessionState)
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        if (viewModel.OnNetworkSessionStateUpdated != null)
        {
            viewModel.OnNetworkSessionStateUpdated(sessionState);
        }
    }
    
    public void OnAttackButtonEvent()
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        viewModel.CurrentFightController.PlayerUnit.Attack();
    }
    
    public void OnBlockButtonEvent()
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        viewModel.CurrentFightController.PlayerUnit.Block();
    }
    
    public void OnUseHealthPotion()
    {
    }
}
