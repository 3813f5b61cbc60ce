using UnityEngine;

/// <summary>
/// Service wrapper that exposes an ITournamentsManager.
/// </summary>
public class TournamentsService : IWService<TournamentsService, ITournamentsManager>
{
    protected override ITournamentsManager CreateManager()
    {
        return new GameObject("TournamentsManager").AddComponent<TournamentsManager>();
    }
}
