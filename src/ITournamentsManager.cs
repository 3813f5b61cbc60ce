using System;

/// <summary>
/// Tournaments of online PvP: the active tournament's awards and the result of each tournament battle.
/// </summary>
public interface ITournamentsManager
{
    TournamentInfo ActiveTournament { get; }

    void UpdateTournamentSessions(bool isWinner, Action<string> callback);
}
