/*
 * Records and reads premium status for the signed-in user through the data storage manager. Both
 * methods call onFail at once when there is no session. Otherwise they call the server
 * asynchronously, set IsPremiumAccount inside the callback and only then call onSuccess.
 * IsPremiumAccount stays false until one of them succeeds.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The premium account of the signed-in user. Premium is recorded on the server, a row of
/// "PremiumAccounts" with the user's id, only by PurchasePremiumAccount; RefreshPremiumAccountStatus
/// reads it back.
/// </summary>
public class PremiumAccountController : SingletonGameObject<PremiumAccountController>
{
    public static string PremiumAccountsTableName = "PremiumAccounts";

    public bool IsPremiumAccount { get; private set; }

    public void PurchasePremiumAccount(string reason, Action onSuccess, Action<string> onFail)
    {
        var storage = IWService<DataStorageService, IDataStorageManager>.Instance.Manager;
        if (storage.SessionId == null)
        {
            onFail.SafeInvoke("No user is signed in");
            return;
        }

        // The row's userId is the session id, the same field RefreshPremiumAccountStatus filters
        // on.
        var premiumAccount = new Dictionary<string, object> { { "userId", storage.SessionId }, { "reason", reason } };
        storage.SaveObject(premiumAccount, PremiumAccountsTableName, (savedObject, error) =>
        {
            if (error != null)
            {
                onFail.SafeInvoke(error);
                return;
            }

            // This is set only after a successful save, so a failed save leaves the flag as it
            // was.
            IsPremiumAccount = true;
            onSuccess.SafeInvoke();
        });
    }

    public void RefreshPremiumAccountStatus(Action<bool> onSuccess, Action<string> onFail)
    {
        var storage = IWService<DataStorageService, IDataStorageManager>.Instance.Manager;
        if (storage.SessionId == null)
        {
            onFail.SafeInvoke("No user is signed in");
            return;
        }

        var filter = new Dictionary<string, object> { { "userId", storage.SessionId } };
        storage.GetObjectsWithFilter(PremiumAccountsTableName, filter, (premiumAccounts, error) =>
        {
            if (error != null)
            {
                onFail.SafeInvoke(error);
                return;
            }

            // Any row for the user counts, e.g. 2 rows give true; zero rows set the flag back to
            // false.
            IsPremiumAccount = premiumAccounts.Count > 0;
            onSuccess.SafeInvoke(IsPremiumAccount);
        });
    }
}
