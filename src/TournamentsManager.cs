using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tournaments of online PvP. The active tournament and its awards are defined in the game data
/// ("activeTournament"); none when the section is missing. Each battle's result is kept for the signed-in
/// user on the game server.
/// </summary>
public class TournamentsManager : IWManager<TournamentsManager>, ITournamentsManager
{
    private const string TournamentSessionsTableName = "TournamentSessions";

    private TournamentInfo m_activeTournament;

    public TournamentInfo ActiveTournament
    {
        get
        {
            if (m_activeTournament == null)
                m_activeTournament = GameData.Load<TournamentInfo>("activeTournament");
            return m_activeTournament;
        }
    }

    public void UpdateTournamentSessions(bool isWinner, Action<string> callback)
    {
        if (ActiveTournament == null)
        {
            callback.SafeInvoke("No active tournament");
            return;
        }

        Debug.Log("Tournament battle " + (isWinner ? "won" : "lost"));
        var session = new Dictionary<string, object>();
        session.Add("userId", IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId);
        session.Add("isWinner", isWinner);
        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SaveObject(session, TournamentSessionsTableName, (obj, error) => callback.SafeInvoke(error));
    }
}
