using System;

/// <summary>
/// The player's session, reached through UserSessionService.
/// </summary>
public interface IUserSessionManager
{
    UserProfile CurrentUserProfile { get; }

    void SaveUserProgress(Action onCompleted, Action<string> onFailure);

    void RestoreUserProgressByFacebookId(Action onCompleted, Action<string> onFailed, bool ignoreInventorySaveTimeCheck);
}
