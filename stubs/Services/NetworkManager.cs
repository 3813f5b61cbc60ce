// Stands in for the multiplayer game server and the client library that reaches it (the network manager
// behind NetworkSession). In-process: the server part (static) gives each client an id on its first
// connection and keeps rooms of up to two clients; each NetworkManager component is one client. As a
// real server does, it answers on a later frame: Connect, JoinLobby, JoinRoom, JoinRandomRoom and SetReady raise the
// NetworkObserver's events in the client's next Update, and each answer is printed.
// A room opens when a client first joins it and closes for good once no client holds a place in it; a
// client that loses its connection keeps its place, so that it can join the room again. Matchmaking
// (JoinRandomRoom) puts a client into a room that waits for a player, or opens one that waits; readiness
// is kept per client, and a join or a client getting ready raises OnRoomUpdatedEvent on each client in the room.
// Setting: GAME_MULTIPLAYER_OFFLINE=1 starts clients offline. While Offline is set, connecting fails
// (OnConnectionFailEvent) and a connected client loses its connection (OnDisconnectedEvent).
using System;
using System.Collections.Generic;
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
    private const int RoomSize = 2;

    private static int s_lastClientId;
    private static readonly Dictionary<string, List<int>> s_rooms = new Dictionary<string, List<int>>();
    private static readonly HashSet<string> s_closedRooms = new HashSet<string>();
    private static readonly List<string> s_waitingRooms = new List<string>();
    private static readonly HashSet<int> s_readyClients = new HashSet<int>();
    private static readonly Dictionary<int, NetworkManager> s_clients = new Dictionary<int, NetworkManager>();
    private static int s_lastRoomNumber;

    private readonly List<Action> m_answers = new List<Action>();
    private string m_roomId;

    /// <summary>The server cannot be reached from this client.</summary>
    public bool Offline = Environment.GetEnvironmentVariable("GAME_MULTIPLAYER_OFFLINE") == "1";

    public NetworkObserver NetworkObserver { get; } = new NetworkObserver();

    public bool IsConnected { get; private set; }

    public bool IsInLobby { get; private set; }

    public bool IsInRoom => m_roomId != null;

    public int ClientId { get; private set; }

    public string RoomId => m_roomId;

    public void Connect()
    {
        m_answers.Add(() =>
        {
            if (IsConnected) { return; }
            if (Offline)
            {
                Debug.Log("NetworkManager: connecting failed, the server cannot be reached");
                NetworkObserver.OnConnectionFailEvent?.Invoke("The server cannot be reached.");
                return;
            }
            if (ClientId == 0) { ClientId = ++s_lastClientId; }
            IsConnected = true;
            s_clients[ClientId] = this;
            Debug.Log("NetworkManager: client " + ClientId + " connected");
            NetworkObserver.OnConnectedEvent?.Invoke();
        });
    }

    public void JoinLobby()
    {
        m_answers.Add(() =>
        {
            if (!IsConnected) { return; }
            IsInLobby = true;
            Debug.Log("NetworkManager: client " + ClientId + " joined the lobby");
            NetworkObserver.OnJoinedLobbyEvent?.Invoke();
        });
    }

    public void JoinRoom(string roomId)
    {
        m_answers.Add(() => Join(roomId));
    }

    /// <summary>Joins the first room that waits for a player, or opens a new one that waits.</summary>
    public void JoinRandomRoom()
    {
        m_answers.Add(() =>
        {
            if (!IsConnected) { return; }
            if (s_waitingRooms.Count == 0) { s_waitingRooms.Add("room" + ++s_lastRoomNumber); }
            Join(s_waitingRooms[0]);
        });
    }

    /// <summary>Marks this client ready in its room; the room's clients hear of it.</summary>
    public void SetReady()
    {
        m_answers.Add(() =>
        {
            if (m_roomId == null) { return; }
            s_readyClients.Add(ClientId);
            Debug.Log("NetworkManager: client " + ClientId + " is ready in room " + m_roomId);
            UpdateRoom();
        });
    }

    public bool IsReady(int clientId)
    {
        return s_readyClients.Contains(clientId);
    }

    private void Join(string roomId)
    {
        List<int> clients;
        s_rooms.TryGetValue(roomId, out clients);
        if (!IsConnected || s_closedRooms.Contains(roomId) || (clients != null && !clients.Contains(ClientId) && clients.Count >= RoomSize))
        {
            Debug.Log("NetworkManager: client " + ClientId + " cannot join room " + roomId);
            NetworkObserver.OnJoinRoomFailedEvent?.Invoke();
            return;
        }
        if (clients == null) { s_rooms[roomId] = clients = new List<int>(); }
        if (!clients.Contains(ClientId)) { clients.Add(ClientId); }
        if (clients.Count >= RoomSize) { s_waitingRooms.Remove(roomId); }
        IsInLobby = false;
        m_roomId = roomId;
        Debug.Log("NetworkManager: client " + ClientId + " joined room " + roomId);
        NetworkObserver.OnJoinRoomEvent?.Invoke();
        UpdateRoom();
    }

    /// <summary>Each client that is in the room hears of the change on its next frame.</summary>
    private void UpdateRoom()
    {
        foreach (int id in GetClientsIdsInJoinedRoom())
        {
            NetworkManager client;
            if (s_clients.TryGetValue(id, out client) && client.m_roomId == m_roomId) { client.m_answers.Add(() => client.NetworkObserver.OnRoomUpdatedEvent?.Invoke()); }
        }
    }

    public void LeaveRoom()
    {
        if (m_roomId == null) { return; }
        List<int> clients = s_rooms[m_roomId];
        clients.Remove(ClientId);
        s_readyClients.Remove(ClientId);
        if (clients.Count == 0)
        {
            s_rooms.Remove(m_roomId);
            s_closedRooms.Add(m_roomId);
            s_waitingRooms.Remove(m_roomId);
        }
        Debug.Log("NetworkManager: client " + ClientId + " left room " + m_roomId);
        m_roomId = null;
    }

    public List<int> GetClientsIdsInJoinedRoom()
    {
        return m_roomId == null ? new List<int>() : new List<int>(s_rooms[m_roomId]);
    }

    private void Update()
    {
        if (IsConnected && Offline)
        {
            // The connection is lost with the requests still unanswered; the place in the room is kept.
            m_answers.Clear();
            IsConnected = false;
            IsInLobby = false;
            s_waitingRooms.Remove(m_roomId);
            m_roomId = null;
            Debug.Log("NetworkManager: client " + ClientId + " lost its connection");
            NetworkObserver.OnDisconnectedEvent?.Invoke();
        }

        List<Action> answers = new List<Action>(m_answers);
        m_answers.Clear();
        foreach (Action answer in answers) { answer(); }
    }

    /// <summary>A client that is gone waits for no player.</summary>
    private void OnDestroy()
    {
        s_clients.Remove(ClientId);
        s_waitingRooms.Remove(m_roomId);
    }
}

/// <summary>The client's events, raised by NetworkManager.</summary>
public class NetworkObserver
{
    public Action OnConnectedEvent;
    public Action<string> OnConnectionFailEvent;
    public Action OnDisconnectedEvent;
    public Action OnJoinRoomEvent;
    public Action OnJoinRoomFailedEvent;
    public Action OnJoinedLobbyEvent;
    public Action OnRoomUpdatedEvent;
}
