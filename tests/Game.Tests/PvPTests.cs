using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PvPTests : EngineTest
{
    /// <summary>A state of the missing matchmaking code, reporting a given session type.</summary>
    private class TestState : IBattleReadyState
    {
        public int Type;
        public bool IsMeReady { get; set; }
        public Action<INetworkSessionState> OnSessionUpdate { get; set; }
        public int SessionType => Type;
        public void BeginState(NetworkSession networkSession) { }
        public void EndState() { }
        public string GetDescription() => "test state";
    }

    private static int Count(string text)
    {
        return Engine.Output.Count(line => line.Contains(text));
    }

    private static KnightsUserProfile Profile()
    {
        return (KnightsUserProfile)IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile;
    }

    private static NetworkSession StartSessionWithLastRoom(string roomId)
    {
        ((UserSessionManager)IWService<UserSessionService, IUserSessionManager>.Instance.Manager).CurrentUserProfile = new KnightsUserProfile { LastRoomId = roomId };
        return Add<NetworkSession>();
    }

    private static NetworkManager ClientThatLeftRoom(string roomId, bool leave)
    {
        var client = Add<NetworkManager>();
        client.Connect();
        Engine.Step();
        client.JoinRoom(roomId);
        Engine.Step();
        if (leave) { client.LeaveRoom(); }
        return client;
    }

    [Fact]
    public void NetworkConnectionStateRetriesEveryFiveSecondsAndReturnsToThePreviousState()
    {
        var session = Add<NetworkSession>();
        session.NetworkManager.Offline = true;
        Engine.Run(11f);
        Assert.IsType<NetworkConnectionState>(session.CurrentState);
        Assert.Equal(3, Count("connecting failed"));

        session.NetworkManager.Offline = false;
        Engine.Run(5f);
        Assert.IsType<ReadyForMatchmakingState>(session.CurrentState);

        session.ToNetworkConnectionState();
        Assert.IsType<ReadyForMatchmakingState>(session.CurrentState);
    }

    [Fact]
    public void ReadyForMatchmakingStateLeavesARoomLeftOverFromAMatch()
    {
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        session.NetworkManager.JoinRoom("left-over");
        Engine.Step();
        Assert.True(session.NetworkManager.IsInRoom);

        session.ChangeState(new ReadyForMatchmakingState());
        Assert.False(session.NetworkManager.IsInRoom);
    }

    [Fact]
    public void ReconnectionStateConnectsAndRejoinsItsRoomThroughTheLobby()
    {
        var other = ClientThatLeftRoom("rejoin", false);
        var session = StartSessionWithLastRoom("rejoin");
        Engine.RunFrames(10);

        Assert.IsType<BattleProcessState>(session.CurrentState);
        Assert.True(Printed("joined the lobby"));
        Assert.Equal(new[] { other.ClientId, session.NetworkManager.ClientId }, session.NetworkManager.GetClientsIdsInJoinedRoom());
    }

    [Fact]
    public void ReconnectionStateRetriesForThirtySecondsThenKillsThePlayersUnitAndStopsFightAndSession()
    {
        var fight = Add<FightController>();
        fight.PlayerUnit.Health = 100;
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        session.NetworkManager.Offline = true;
        session.ChangeState(new ReconnectionState("timeout"));

        Engine.Run(29f);
        Assert.Equal(14, Count("connecting failed"));
        Assert.False(session == null);

        Engine.Run(1.5f);
        Assert.Equal(0, fight.PlayerUnit.Health);
        Assert.True(fight == null);
        Assert.True(session == null);
    }

    [Fact]
    public void FailedRejoinClearsTheLastRoomIdAndStopsTheSession()
    {
        ClientThatLeftRoom("closed", true);
        var session = StartSessionWithLastRoom("closed");
        Engine.RunFrames(10);

        Assert.Null(Profile().LastRoomId);
        Assert.True(session == null);
    }

    [Fact]
    public void UIPvPviewShowsTheButtonsOfEachStateAndBothIds()
    {
        var session = Add<NetworkSession>();
        session.NetworkManager.Offline = true;
        Engine.RunFrames(3);
        IWUIWindowView view = IWUIManager.Instance.ShowWindow("UIDuelWindow").View;
        GameObject close = Field<Button>(view, "closeButton").gameObject, search = Field<Button>(view, "searchButton").gameObject,
            cancel = Field<Button>(view, "cancelSearchButton").gameObject, ready = Field<Button>(view, "battleReadyButton").gameObject,
            waiting = Field<Text>(view, "waiingForPlayersReadyLabel").gameObject;
        Assert.True(close.activeSelf && !search.activeSelf && !cancel.activeSelf);

        session.NetworkManager.Offline = false;
        Engine.Run(5f);
        Assert.True(close.activeSelf && search.activeSelf);

        session.ChangeState(new TestState { Type = NetworkSessionType.MATIMG });
        Assert.True(!close.activeSelf && !search.activeSelf && cancel.activeSelf);

        var other = ClientThatLeftRoom("duel", false);
        session.NetworkManager.JoinRoom("duel");
        Engine.Step();
        var battleReady = new TestState { Type = NetworkSessionType.BETTLE_READY };
        session.ChangeState(battleReady);
        Assert.True(!cancel.activeSelf && ready.activeSelf && !waiting.activeSelf);

        battleReady.IsMeReady = true;
        battleReady.OnSessionUpdate(battleReady);
        Assert.True(!ready.activeSelf && waiting.activeSelf);
        Assert.Equal("id=" + session.NetworkManager.ClientId, Field<Text>(view, "playerIdLabel").text);
        Assert.Equal("id=" + other.ClientId, Field<Text>(view, "enemyIdLabel").text);
    }

    [Fact]
    public void UIBattleWindowControllerPassesUpdatesReachesThePlayersUnitAndClosesOnALostSession()
    {
        var fight = Add<FightController>();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIBattleWindow");
        var controller = (UIBattleWindowController)window.Controller;
        var model = (UIBattleWindowModel)controller.Model;
        UnitController updated = null;
        bool idsUpdated = false;
        model.OnUpdateUnitHealth += unit => updated = unit;
        model.OnUpdateUnitsIdsEvent += () => idsUpdated = true;

        session.GamePlayerAdapter.SetHealthForUnit(session.GamePlayerAdapter.PlayerUnitId, 40);
        fight.OnUpdateUnitsIdsEvent();
        controller.OnAttackButtonEvent();
        controller.OnBlockButtonEvent();
        Assert.Same(fight.PlayerUnit, updated);
        Assert.Equal(40, updated.Health);
        Assert.True(idsUpdated);
        Assert.True(Printed("UnitController: attack") && Printed("UnitController: block"));

        session.ChangeState(null);
        Engine.Step();
        Assert.True(window == null);
        Assert.Contains(IWUIManager.Instance.GetComponentsInChildren<IWUIWindow>(), w => w.name == "ReconnectionWindow");
    }

    [Fact]
    public void BattleEndUpdatesTheTournamentStopsTheFightAndASecondLaterTheSession()
    {
        var fight = Add<FightController>();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIBattleWindow");

        fight.Surrender();
        Engine.Step();
        Assert.True(Printed("Tournament battle lost"));
        Assert.True(window == null && fight == null);
        Assert.False(session == null);

        Engine.Run(1f);
        Assert.True(session == null);
    }

    [Fact]
    public void UIBattleWindowViewShowsTheReconnectOverlayWithTheRemainingSeconds()
    {
        Add<GameplayController>();
        Add<FightController>();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindowView view = IWUIManager.Instance.ShowWindow("UIBattleWindow").View;
        GameObject overlay = Field<GameObject>(view, "m_reconnectBackground");
        session.NetworkManager.Offline = true;
        session.ChangeState(new ReconnectionState("overlay"));

        Engine.Run(3.5f);
        Assert.True(overlay.activeSelf);
        Assert.Equal("26", Field<Text>(view, "m_reconnectTimer").text);

        session.NetworkManager.Offline = false;
        Engine.Run(2f);
        Assert.IsType<BattleProcessState>(session.CurrentState);
        Assert.False(overlay.activeSelf);
    }
}
