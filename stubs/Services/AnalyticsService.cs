// Stand-in for the analytics service (the game's wrapper around its analytics SDK): each event is printed.
using UnityEngine;

public class AnalyticsService : IWService<AnalyticsService, IAnalyticsManager>
{
    protected override IAnalyticsManager CreateManager()
    {
        return new PrintingAnalyticsManager();
    }
}

public interface IAnalyticsManager
{
    void LogEvent(string eventName);
}

public class PrintingAnalyticsManager : IAnalyticsManager
{
    public void LogEvent(string eventName)
    {
        Debug.Log("Analytics event: " + eventName);
    }
}
