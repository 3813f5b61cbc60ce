/*
 * Tests cover the PvP NetworkSession state machine and the duel and battle windows built on it,
 * using the engine's network. The session moves through connection, matchmaking, battle-ready,
 * battle, reconnection and end states. Tests cut the connection with NetworkManager.Offline and
 * advance time with Engine.Run or RunFrames so that retries and timers fire. Windows come from
 * IWUIManager and are read through their controller, model and view. A destroyed Unity object
 * compares equal to null, which is how a stopped session, fight or window is detected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PvPTests : EngineTest
{
    /// <summary>
    /// Counts output lines that contain the text, so repeated retry messages can be counted.
    /// </summary>
    private static int Count(string text)
    {
        return Engine.Output.Count(line => line.Contains(text));
    }

    /// <summary>
    /// The cast throws if the current profile is not a KnightsUserProfile.
    /// </summary>
    private static KnightsUserProfile Profile()
    {
        return (KnightsUserProfile)IWService<UserSessionService, IUserSessionManager>.Instance.Manager.CurrentUserProfile;
    }

    private static NetworkSession StartSessionWithLastRoom(string roomId)
    {
        ((UserSessionManager)IWService<UserSessionService, IUserSessionManager>.Instance.Manager).CurrentUserProfile = new KnightsUserProfile { LastRoomId = roomId };
        return Add<NetworkSession>();
    }

    /// <summary>The fight scene with its fight under way, and the network battle's fight controller.</summary>
    private static FightController StartFight()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        Add<UIController>();
        Add<GameplayController>();
        var fight = Add<FightController>();
        // Level 1 is started and the countdown's end is raised directly. The 1.1 seconds let the
        // fight get under way before the caller goes on.
        FightTestEditor.runtime.levelIndex = 1;
        FightTestEditor.runtime.StartGP();
        Object.FindObjectOfType<FightView>().AfterCountDownEvent();
        Engine.Run(1.1f);
        return fight;
    }

    private static bool Shown(IWUIWindow window, string field)
    {
        // Reads the field's own active flag, ignoring whether its parents are active.
        return Field<Component>(window.View, field).gameObject.activeSelf;
    }

    private static bool ReconnectionWindowShown()
    {
        // GetComponentsInChildren skips inactive windows here, so only a shown reconnection window
        // counts.
        return IWUIManager.Instance.GetComponentsInChildren<IWUIWindow>().Any(w => w.name == "ReconnectionWindow");
    }

    private static UIDuelWindowController Duel(IWUIWindow window)
    {
        return (UIDuelWindowController)window.Controller;
    }

    private static NetworkSession Session(IWUIWindow window)
    {
        return ((UIDuelWindowModel)window.Controller.Model).ActiveNetworkSession;
    }

    /// <summary>Two clients with their PvP windows, both searching. A window takes the first live session, so the
    /// second client sits under a root made before the first one.</summary>
    private static IWUIWindow[] TwoClientsSearching()
    {
        var earlierRoot = new GameObject("earlier root");
        Add<NetworkSession>();
        IWUIWindow first = IWUIManager.Instance.ShowWindow("UIDuelWindow");
        Wiring.Add<NetworkSession>(earlierRoot.transform);
        IWUIWindow[] windows = { first, IWUIManager.Instance.ShowWindow("UIDuelWindow") };
        // Three frames let both windows settle, and each search gets two frames before the next
        // starts.
        Engine.RunFrames(3);
        foreach (IWUIWindow window in windows)
        {
            Duel(window).OnSearchButtonEvent();
            Engine.RunFrames(2);
        }
        return windows;
    }

    private static NetworkManager ClientThatLeftRoom(string roomId, bool leave)
    {
        var client = Add<NetworkManager>();
        client.Connect();
        Engine.Step();
        client.JoinRoom(roomId);
        Engine.Step();
        // With leave set, the client leaves the room it joined, so that room is no longer held by
        // it.
        if (leave) { client.LeaveRoom(); }
        return client;
    }

    [Fact]
    public void NetworkConnectionStateRetriesEveryFiveSecondsAndReturnsToThePreviousState()
    {
        // Offline for 11 seconds, with retries every five seconds, gives failed attempts at 0, 5
        // and 10 seconds: three lines. Once online, the next retry succeeds and returns to
        // ReadyForMatchmakingState.
        var session = Add<NetworkSession>();
        session.NetworkManager.Offline = true;
        Engine.Run(11f);
        Assert.IsType<NetworkConnectionState>(session.CurrentState);
        Assert.Equal(3, Count("connecting failed"));

        session.NetworkManager.Offline = false;
        Engine.Run(5f);
        Assert.IsType<ReadyForMatchmakingState>(session.CurrentState);

        // Asking for the connection state while already connected leaves the session where it is.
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

        // Entering ReadyForMatchmakingState again leaves the room that was joined directly.
        session.ChangeState(new ReadyForMatchmakingState());
        Assert.False(session.NetworkManager.IsInRoom);
    }

    [Fact]
    public void ReconnectionStateConnectsAndRejoinsItsRoomThroughTheLobby()
    {
        // The other client stays in room rejoin. The session with that LastRoomId connects, joins
        // the lobby and rejoins, so the room lists the other client first and then this one, and
        // the session reaches BattleProcessState.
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
        var fight = StartFight();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIBattleWindow");
        session.NetworkManager.Offline = true;
        // Offline in ReconnectionState, 29 seconds give 14 failed attempts and the session is
        // still alive. Past 30 seconds the player's fighter drops to zero health and the fight is
        // lost. The fight, session and battle window are destroyed, and the reconnection window is
        // shown.
        session.ChangeState(new ReconnectionState("timeout"));

        Engine.Run(29f);
        Assert.Equal(14, Count("connecting failed"));
        Assert.False(session == null);

        Engine.Run(1.5f);
        Assert.True(Printed("Fight lost"));
        Assert.Equal(0, GameplayController.runtime.fighters.profileFighter.health);
        Assert.True(fight == null);
        Assert.True(session == null);
        Assert.True(window == null);
        Assert.True(ReconnectionWindowShown());
    }

    [Fact]
    public void FailedRejoinClearsTheLastRoomIdAndStopsTheSession()
    {
        // The other client has left room closed, so the rejoin fails: LastRoomId is cleared and
        // the session is destroyed.
        ClientThatLeftRoom("closed", true);
        var session = StartSessionWithLastRoom("closed");
        Engine.RunFrames(10);

        Assert.Null(Profile().LastRoomId);
        Assert.True(session == null);
    }

    [Fact]
    public void SearchShowsTheMatchmakingLabelAndLoaderAndCancelGoesBackToTheSearchButton()
    {
        var session = Add<NetworkSession>();
        session.NetworkManager.Offline = true;
        // While offline, the duel window shows the close button and hides search. Once connected,
        // searching shows the one-player matchmaking label, the loader and the cancel button.
        Engine.RunFrames(3);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIDuelWindow");
        Assert.True(Shown(window, "closeButton") && !Shown(window, "searchButton"));

        session.NetworkManager.Offline = false;
        Engine.Run(5f);
        Duel(window).OnSearchButtonEvent();
        Engine.RunFrames(2);
        Assert.Equal("Matchmaking - Players=1", Field<Text>(window.View, "matchmakingLabel").text);
        Assert.True(Shown(window, "matchmakingLoader") && Shown(window, "cancelSearchButton") && !Shown(window, "searchButton"));

        // Cancelling brings back the search button, hides the loader and leaves the matchmaking
        // room.
        Duel(window).OnCancelSearchButtonEvent();
        Assert.True(Shown(window, "searchButton") && !Shown(window, "matchmakingLoader"));
        Assert.False(session.NetworkManager.IsInRoom);
    }

    [Fact]
    public void ASecondClientSearchingMakesBothBattleReadyShowingTheOthersId()
    {
        IWUIWindow[] windows = TwoClientsSearching();
        for (int i = 0; i < 2; i++)
        {
            // Both sessions reach BattleReadyState, and each window shows the other client's id
            // after "id=".
            Assert.IsType<BattleReadyState>(Session(windows[i]).CurrentState);
            Assert.True(Shown(windows[i], "battleReadyButton") && !Shown(windows[i], "cancelSearchButton"));
            Assert.Equal("id=" + Session(windows[1 - i]).NetworkManager.ClientId, Field<Text>(windows[i].View, "enemyIdLabel").text);
        }
    }

    [Fact]
    public void OneReadyClientShowsTheWaitingLabelOnItsOwnWindowOnly()
    {
        IWUIWindow[] windows = TwoClientsSearching();
        // Only the client that pressed ready shows the waiting label; the other still shows its
        // ready button.
        Duel(windows[0]).OnBattleReadyButtonEvent();
        Engine.RunFrames(2);
        Assert.True(Shown(windows[0], "waiingForPlayersReadyLabel") && !Shown(windows[0], "battleReadyButton"));
        Assert.True(!Shown(windows[1], "waiingForPlayersReadyLabel") && Shown(windows[1], "battleReadyButton"));
    }

    [Fact]
    public void BothReadyStartTheBattleOnBothClientsAndTheProfileKeepsTheRoom()
    {
        ((UserSessionManager)IWService<UserSessionService, IUserSessionManager>.Instance.Manager).CurrentUserProfile = new KnightsUserProfile();
        // The new profile set just above starts with LastRoomId unset. Once both clients are
        // ready, both sessions enter BattleProcessState and the shared profile records the second
        // client's room id.
        IWUIWindow[] windows = TwoClientsSearching();
        foreach (IWUIWindow window in windows) { Duel(window).OnBattleReadyButtonEvent(); }
        Engine.RunFrames(2);
        Assert.All(windows, window => Assert.IsType<BattleProcessState>(Session(window).CurrentState));
        Assert.Equal(Session(windows[1]).NetworkManager.RoomId, Profile().LastRoomId);
        Assert.NotNull(Profile().LastRoomId);
    }

    [Fact]
    public void UIBattleWindowButtonsReachTheProfileFighterWhoseHealthReachesTheWindowAndALostSessionClosesIt()
    {
        var fight = StartFight();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIBattleWindow");
        var controller = (UIBattleWindowController)window.Controller;
        var model = (UIBattleWindowModel)controller.Model;
        UnitController updated = null;
        bool idsUpdated = false;
        model.OnUpdateUnitHealth += unit => updated = unit;
        model.OnUpdateUnitsIdsEvent += () => idsUpdated = true;
        ProfileFighter fighter = GameplayController.runtime.fighters.profileFighter;

        // Attack and block reach the profile fighter after a mouse-up frame: the Attack1 set
        // plays, and blocking has ended within two seconds.
        controller.OnAttackButtonEvent();
        controller.OnBlockButtonEvent();
        Input.SetMouse("up", 0, 0);
        Engine.Step();
        Assert.Equal("Attack1", fighter.GetCurrentSet().name);
        Assert.True(fighter.isBlocking);
        Engine.Run(2f);
        Assert.False(fighter.isBlocking);

        // A health change reaches the model's health event with the player's unit at 40, and the
        // fight's ids event is forwarded to the model.
        fighter.health = 40;
        Engine.Step();
        fight.OnUpdateUnitsIdsEvent();
        Assert.Same(fight.PlayerUnit, updated);
        Assert.Equal(40, updated.Health);
        Assert.True(idsUpdated);

        // Changing to a null state closes the battle window and opens the reconnection window.
        session.ChangeState(null);
        Engine.Step();
        Assert.True(window == null);
        Assert.True(ReconnectionWindowShown());
    }

    [Fact]
    public void TheEnemyAtZeroHealthEndsTheBattleWonAndTheResultIsStoredForTheUser()
    {
        StartFight();
        IDataStorageManager storage = IWService<DataStorageService, IDataStorageManager>.Instance.Manager;
        // Signing in gives the storage a SessionId, so the result row can be found by userId.
        // Enemy health at zero plus a lifebar update ends the battle as won, and the
        // TournamentSessions row records isWinner true.
        storage.SignInOrSignUp("tester", "secret", (id, error) => { });
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        session.ToBattleProcessState();
        IWUIManager.Instance.ShowWindow("UIBattleWindow");

        GameplayController.runtime.fighters.enemyFighter.health = 0;
        Object.FindObjectOfType<LifebarsView>().OnUpdateEnemyLifeBar();
        Assert.True(((IBattleEndState)session.CurrentState).IsWinner);
        IList<IDictionary<string, object>> rows = null;
        storage.GetObjectsWithFilter("TournamentSessions", new Dictionary<string, object> { { "userId", storage.SessionId } }, (found, error) => rows = found);
        Engine.RunFrames(2);
        Assert.Equal(true, rows.Single()["isWinner"]);
    }

    [Fact]
    public void BattleEndUpdatesTheTournamentStopsTheFightAndASecondLaterTheSession()
    {
        Add<GameplayController>();
        var fight = Add<FightController>();
        var session = Add<NetworkSession>();
        Engine.RunFrames(5);
        IWUIWindow window = IWUIManager.Instance.ShowWindow("UIBattleWindow");

        // Surrender ends the battle as lost: the tournament loss is logged and the fight and
        // window are destroyed at once. The session is destroyed one second later, and no
        // reconnection window appears.
        fight.Surrender();
        Engine.Step();
        Assert.True(Printed("Tournament battle lost"));
        Assert.True(window == null && fight == null);
        Assert.False(session == null);

        Engine.Run(1f);
        Assert.True(session == null);
        Assert.False(ReconnectionWindowShown());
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
        // Offline, 3.5 seconds into the 30-second reconnection, the overlay shows 26: 30 minus 3.5
        // is 26.5, shown as 26. Back online, the session returns to BattleProcessState within two
        // seconds and the overlay hides.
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
