/*
 * Shows a reconnection overlay during tournament battles. It hides the overlay at start and
 * subscribes to session-state updates when the model is created. In the tournament battle state,
 * it sets a panel toggle on and shows the overlay with the whole seconds left only while a battle
 * process state reports a reconnection.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleWindowView : IWUIWindowView
{
    // Reconnect
    [SerializeField]
    private GameObject m_reconnectBackground;
    [SerializeField]
    private Text m_reconnectTimer;

    private void Awake()
    {
        this.m_reconnectBackground.gameObject.SetActive(false);
    }
    
    public override void UpdateView(IWWindowModel model)
    {
        base.UpdateView(model);
    }

    public override void InitView(IWWindowModel model)
    {
        base.InitView(model);
    }

    public override void OnModelCreated(IWWindowModel model)
    {
        base.OnModelCreated(model);
        this.m_reconnectBackground.gameObject.SetActive(false);

        UIBattleWindowModel viewModel = model as UIBattleWindowModel;
        // Adds to any handler already on the property rather than replacing it.
        viewModel.OnNetworkSessionStateUpdated += OnNetworkSessionStateUpdatedHandler;
    }

    private void OnNetworkSessionStateUpdatedHandler(INetworkSessionState sessionState)
    {
        UIBattleWindowModel viewModel = Model as UIBattleWindowModel;
        // Returns early until the controller has stored a session.
        if (viewModel.ActiveNetworkSession == null) { return; }

        // Expects CurrentState to be non-null whenever an update arrives.
        switch (viewModel.ActiveNetworkSession.CurrentState.SessionType)
        {
            case (int) SessionType.TournamentBattle:
                GameplayController.runtime.gpInterface.if_panelToggle.value = true;
                
                // Hidden on every update first, so the overlay disappears once a reconnection is
                // over.
                this.m_reconnectBackground.gameObject.SetActive(false);
                if (viewModel.ActiveNetworkSession.CurrentState is IBattleProcessState)
                {
                    IBattleProcessState battleProcessState = viewModel.ActiveNetworkSession.CurrentState as IBattleProcessState;
                    if (battleProcessState.IsReconnection)
                    {
                        this.m_reconnectBackground.gameObject.SetActive(true);
                        // The cast truncates, so 7.9 seconds shows as "7".
                        this.m_reconnectTimer.text = ((int)battleProcessState.RemainingReconnectionTime).ToString();
                    }                    
                }
                break;
        }
        
    }
}
