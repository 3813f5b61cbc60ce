using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A service reached as IWService&lt;TService, TManager&gt;.Instance.Manager. The first use starts it
/// (CreateManager), and so does a use after the engine has destroyed its manager's object.
/// </summary>
public class IWService<TService, TManager> where TService : IWService<TService, TManager>, new()
{
    private static TService instance;

    public static TService Instance
    {
        get
        {
            var managerObject = instance == null ? null : instance.Manager as Object;
            if (instance == null || (!ReferenceEquals(managerObject, null) && managerObject == null))
            {
                instance = new TService();
                instance.Manager = instance.CreateManager();
            }
            return instance;
        }
    }

    public TManager Manager { get; private set; }

    /// <summary>
    /// The game's start of its services. The data-storage service is a ParseManager pointed at the
    /// server that the settings name (GAME_SERVER_URL, GAME_APP_ID, GAME_DOTNET_KEY); the session
    /// service is a UserSessionManager making KnightsUserProfiles. Other services override this.
    /// </summary>
    protected virtual TManager CreateManager()
    {
        object manager = null;
        if (typeof(TService) == typeof(DataStorageService))
        {
            var parseManager = new GameObject("ParseManager").AddComponent<ParseManager>();
            parseManager.Init(Setting("GAME_SERVER_URL", "http://localhost:1337/parse"),
                              Setting("GAME_APP_ID", string.Empty), Setting("GAME_DOTNET_KEY", string.Empty));
            manager = parseManager;
        }
        else if (typeof(TService) == typeof(UserSessionService))
        {
            var userSessionManager = new GameObject("UserSessionManager").AddComponent<UserSessionManager>();
            userSessionManager.Init(new KnightsUserProfileFactory());
            manager = userSessionManager;
        }
        return (TManager)manager;
    }

    private static string Setting(string name, string defaultValue)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }
}
