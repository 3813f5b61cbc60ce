// Stands in for the game's Facebook sign-in (FacebookManager over the Facebook SDK): it logs in the
// account that the setting GAME_FACEBOOK_ACCOUNT names as "id:name"; with none set, the login fails.
using System;
using UnityEngine;

public class FacebookManager : SingletonGameObject<FacebookManager>
{
    private string m_userId;
    private string m_userName;

    public void LogIn(Action onSuccess, Action<string> onFail, Action onCancel)
    {
        string account = Environment.GetEnvironmentVariable("GAME_FACEBOOK_ACCOUNT");
        int separator = string.IsNullOrEmpty(account) ? -1 : account.IndexOf(':');
        if (separator <= 0 || separator == account.Length - 1)
        {
            onFail.SafeInvoke("No Facebook account (GAME_FACEBOOK_ACCOUNT=id:name)");
            return;
        }

        m_userId = account.Substring(0, separator);
        m_userName = account.Substring(separator + 1);
        onSuccess.SafeInvoke();
    }

    public void GetUserName(Action<string> onSuccess, Action<string> onFail)
    {
        if (m_userName == null)
            onFail.SafeInvoke("Not logged in to Facebook");
        else
            onSuccess.SafeInvoke(m_userName);
    }

    public void GetUserId(Action<string> onSuccess, Action<string> onFail)
    {
        if (m_userId == null)
            onFail.SafeInvoke("Not logged in to Facebook");
        else
            onSuccess.SafeInvoke(m_userId);
    }

    public void LogOut()
    {
        m_userId = null;
        m_userName = null;
    }

    public static string GetAvatarURLByFacebookId(string facebookId, int width, int height)
    {
        return "https://graph.facebook.com/" + facebookId + "/picture?width=" + width + "&height=" + height;
    }
}
