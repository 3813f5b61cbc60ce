/*
 * View for a network duel window that mirrors the session state of a UIDuelWindowModel.
 * OnModelCreated subscribes to the model's matchmaking-info and session-state events. Each state
 * change selects one of four layouts, which toggle the close, search, cancel and ready controls,
 * the matchmaking loader and the waiting label. Matchmaking info updates set the status text and
 * the player ids. In the battle-ready state they also show the enemy id and the ready controls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIPvPview : IWUIWindowView
{
  
    #region UI components
  
    [SerializeField]
    private Text matchmakingLabel = null;
    [SerializeField]
    private Button searchButton = null;
    [SerializeField]
    private Button cancelSearchButton = null;
    [SerializeField]
    private Button battleReadyButton = null;
    [SerializeField]
    private Text waiingForPlayersReadyLabel = null;
    [SerializeField]
    private Image enemyAvatarImage = null;
    [SerializeField]
    private Text enemyIdLabel = null;
    [SerializeField]
    private Text playerIdLabel = null;
    [SerializeField]
    private Transform matchmakingLoader = null;
    #endregion

    #region UI model
    [SerializeField]
    private Button closeButton = null;
  #endregion

    /// <summary>
    /// Expects a UIDuelWindowModel; the handlers later read it back through Model.
    /// </summary>
    public override void OnModelCreated(IWWindowModel model)
    {
        UIDuelWindowModel duelModel = model as UIDuelWindowModel;
        duelModel.OnUpdateMatchmakingInfo += this.OnUpdateMatchmakingInfoEventHandler;
        duelModel.OnNetworkSessionStateChanged += this.OnNetworkSessionStateChangedHandler;
    }
    
    private void OnNetworkSessionStateChangedHandler()
    {
        UIDuelWindowModel duelModel = Model as UIDuelWindowModel;
        // With no active session, the controls stay as they are.
        if (duelModel.ActiveNetworkSession == null)
        {
            return;
        }
        switch (duelModel.ActiveNetworkSession.CurrentState.SessionType)
        {
            case NetworkSessionType.BATTLE_FOUND:
            {
                ToNetworkConnectionState();
                break;
            }
            case NetworkSessionType.IDLE:
            {
                ToReadyForMatchmaking();
                break;
            }
            case NetworkSessionType.MATCHMAKING:
            {
                ToMatchmaking();
                break;
            }
            case NetworkSessionType.BATTLE_READY:
            {
                ToBattleReady();
                break;
            }

            // Any other session type leaves the layout unchanged.
            default: 
            {
                break;
            }
        }
    }

    /// <summary>
    /// Battle-found layout: only the close button is shown, and every other control, the loader and
    /// the waiting label are hidden.
    /// </summary>
    private void ToNetworkConnectionState()
    {
        closeButton.gameObject.SetActive(true);
        matchmakingLoader.gameObject.SetActive(false);
        searchButton.gameObject.SetActive(false);
        cancelSearchButton.gameObject.SetActive(false);
        battleReadyButton.gameObject.SetActive(false);
        waiingForPlayersReadyLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Idle layout: close and search are shown.
    /// </summary>
    private void ToReadyForMatchmaking()
    {
        closeButton.gameObject.SetActive(true);
        matchmakingLoader.gameObject.SetActive(false);
        searchButton.gameObject.SetActive(true);
        cancelSearchButton.gameObject.SetActive(false);
        battleReadyButton.gameObject.SetActive(false);
        waiingForPlayersReadyLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Matchmaking layout: only the cancel button and the loader are shown, and close is hidden.
    /// </summary>
    private void ToMatchmaking()
    {
        closeButton.gameObject.SetActive(false);
        matchmakingLoader.gameObject.SetActive(true);
        searchButton.gameObject.SetActive(false);
        cancelSearchButton.gameObject.SetActive(true);
        battleReadyButton.gameObject.SetActive(false);
        waiingForPlayersReadyLabel.gameObject.SetActive(false);
    }

    private void ToBattleReady()
    {
        closeButton.gameObject.SetActive(false);
        matchmakingLoader.gameObject.SetActive(false);
        searchButton.gameObject.SetActive(false);
        cancelSearchButton.gameObject.SetActive(false);
        UIDuelWindowModel duelModel = Model as UIDuelWindowModel;
        // Casts the current state to IBattleReadyState. Once this player is ready, the ready
        // button gives way to the waiting label.
        IBattleReadyState state = duelModel.ActiveNetworkSession.CurrentState as IBattleReadyState;
        if (state.IsMeReady)
        {
            battleReadyButton.gameObject.SetActive(false);
            waiingForPlayersReadyLabel.gameObject.SetActive(true);
        }
        else
        {
            battleReadyButton.gameObject.SetActive(true);
            waiingForPlayersReadyLabel.gameObject.SetActive(false);
        }
    }

    private void OnUpdateMatchmakingInfoEventHandler(string matchmakingInfo)
    {
        this.matchmakingLabel.text = matchmakingInfo;
        UIDuelWindowModel duelModel = Model as UIDuelWindowModel;
        // The avatar is hidden first and shown only when the state is battle-ready.
        enemyAvatarImage.gameObject.SetActive(false);
        this.playerIdLabel.text = "id=" + duelModel.ActiveNetworkSession.NetworkManager.ClientId.ToString();
        if (duelModel.ActiveNetworkSession.CurrentState is IBattleReadyState)
        {
            IBattleReadyState state = duelModel.ActiveNetworkSession.CurrentState as IBattleReadyState;
            enemyAvatarImage.gameObject.SetActive(true);
            List<int> clients = duelModel.ActiveNetworkSession.NetworkManager.GetClientsIdsInJoinedRoom();
            // Stays -1 if the room holds no other client; with several other clients, the last one
            // wins. Clients 3 and 7 with an own id of 3 give 7.
            int enemyId = -1;
            foreach (int id in clients)
            {
                if (id != duelModel.ActiveNetworkSession.NetworkManager.ClientId)
                {
                    enemyId = id;
                }
            }
            this.enemyIdLabel.text = "id=" + enemyId.ToString();
            // Repeats the ready-button choice from ToBattleReady, so the controls also follow each
            // info update.
            if (state.IsMeReady)
            {
                battleReadyButton.gameObject.SetActive(false);
                waiingForPlayersReadyLabel.gameObject.SetActive(true);
            }
            else
            {
                battleReadyButton.gameObject.SetActive(true);
                waiingForPlayersReadyLabel.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Adds nothing to the base view.
    /// </summary>
    public override void UpdateView(IWWindowModel model)
    {
        base.UpdateView(model);
    }
}
