using System;
using UnityEngine;

/// <summary>
/// Tournaments of online PvP. The active tournament and its awards are defined in the game data
/// ("activeTournament"); none when the section is missing.
/// </summary>
public class TournamentsManager : IWManager<TournamentsManager>, ITournamentsManager
{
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
        callback.SafeInvoke(null);
    }
}
