/*
 * Exercises account sign-in, delayed cloud saves, login events, Facebook restore, premium status
 * and the raw storage calls against the in-process ParseServer. The constructor gives every test
 * an empty server, no Facebook account and a fresh GlobalDataKeeper. The services answer through
 * callbacks, so each call is followed by Engine.Step, RunFrames or Run before its result is read.
 * SignIn and Rows wrap that call-then-advance pattern, and the Storage and Session casts reach the
 * concrete managers. Tests share state only through the server, the local database file at
 * DBFilePath and the PersistentDataManager keys they read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>Account, cloud save, login events, Facebook restore, premium and the storage calls, through
/// the services as the game starts them, with a GlobalDataKeeper in the scene.</summary>
public class StorageTests : EngineTest
{
    /// <summary>
    /// The server is reset and the Facebook variable cleared before GlobalDataKeeper is added, so
    /// nothing it does at startup sees rows or an account left by an earlier test. With the
    /// variable unset, a Facebook login fails, which the failed sign-in test relies on.
    /// </summary>
    public StorageTests()
    {
        ParseServer.Reset();
        Environment.SetEnvironmentVariable("GAME_FACEBOOK_ACCOUNT", null);
        Add<GlobalDataKeeper>();
    }

    /// <summary>
    /// The environment variable is process-wide, so it is cleared again here or a Facebook account
    /// set by one test would carry into the next.
    /// </summary>
    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_FACEBOOK_ACCOUNT", null);
        base.Dispose();
    }

    /// <summary>
    /// The cast exposes ParseManager members such as SessionId; it throws if the service holds
    /// another manager type.
    /// </summary>
    private static ParseManager Storage
    {
        get { return (ParseManager)IWService<DataStorageService, IDataStorageManager>.Instance.Manager; }
    }

    private static UserSessionManager Session
    {
        get { return (UserSessionManager)IWService<UserSessionService, IUserSessionManager>.Instance.Manager; }
    }

    /// <summary>
    /// This is the local player database file that saves upload and that a Facebook restore
    /// overwrites.
    /// </summary>
    private static string DBFilePath
    {
        get { return GlobalDataKeeper.GetPersistentDataPath() + "/" + SQLSaver.DBPath_player; }
    }

    /// <summary>
    /// Every account uses the password "pw", so a second call with the same name logs in rather
    /// than registering. Three frames give the callback time to run; if it has not, the result is
    /// null.
    /// </summary>
    private static UserProfile SignIn(string name)
    {
        UserProfile result = null;
        Session.LoginOrRegister(name, "pw", (profile, error) => result = profile);
        Engine.RunFrames(3);
        return result;
    }

    /// <summary>
    /// A null key leaves the filter empty, which returns every row of the table. One Step is enough
    /// for these queries here; the result stays null if the callback never ran.
    /// </summary>
    private static IList<IDictionary<string, object>> Rows(string table, string key = null, object value = null)
    {
        IList<IDictionary<string, object>> result = null;
        var filter = new Dictionary<string, object>();
        if (key != null)
            filter[key] = value;
        Storage.GetObjectsWithFilter(table, filter, (rows, error) => result = rows);
        Engine.Step();
        return result;
    }

    [Fact]
    public void RegisterAndLoginGiveTheUsersProfile()
    {
        UserProfile registered = null;
        Session.RegisterUser("alice", "pw", (profile, error) => registered = profile);
        Engine.RunFrames(3);
        // Single fails if registration wrote more than one profile row. The row links the profile
        // uid to the signed-in session's user id.
        var profileRow = Rows("UserProfiles").Single();
        Assert.Equal(registered.Uid, profileRow["uid"]);
        Assert.Equal(Storage.SessionId, profileRow["userId"]);

        string again = null;
        // The duplicate registration must return the error and no profile.
        Session.RegisterUser("alice", "pw", (profile, error) => { again = error; Assert.Null(profile); });
        Engine.RunFrames(3);
        Assert.Equal("username alice already taken", again);

        UserProfile loggedIn = null;
        Session.LoginUser("alice", "pw", (profile, error) => loggedIn = profile);
        Engine.RunFrames(3);
        Assert.Equal(registered.Uid, loggedIn.Uid);

        string wrong = null;
        Session.LoginUser("alice", "bad", (profile, error) => wrong = error);
        Engine.RunFrames(3);
        Assert.Equal("Invalid username/password.", wrong);
    }

    [Fact]
    public void LoginOrRegisterSignsInAKnownNameAndRegistersANewOne()
    {
        Assert.NotNull(SignIn("alice"));
        string aliceId = Storage.SessionId;
        SignIn("bob");
        Assert.NotEqual(aliceId, Storage.SessionId);
        Assert.NotNull(SignIn("alice"));
        Assert.Equal(aliceId, Storage.SessionId);
        // Two distinct names give exactly two _User rows, proving the second "alice" call reused
        // the account.
        Assert.Equal(2, Rows("_User").Count);
    }

    [Fact]
    public void SavesWithinFiveSecondsUploadOnceAndUpdateTheSameRows()
    {
        SignIn("carol");
        int completed = 0;
        Session.SaveUserProgress(() => completed++, null);
        // Requests are batched. The first request is at 0 s and the second at 2 s. At 6.5 s
        // neither callback has run, but at 7.5 s both have, so the second request pushed the
        // shared upload back rather than it firing five seconds after the first.
        Engine.Run(2f);
        Session.SaveUserProgress(() => completed++, null);
        Engine.Run(4.5f);
        Assert.Equal(0, completed);
        Engine.Run(1f);
        Assert.Equal(2, completed);

        var profileDB = Rows("ProfileDBs").Single();
        // The stored file bytes must equal the local database file exactly, and the row carries
        // the current player name.
        Assert.Equal(File.ReadAllBytes(DBFilePath), ParseServer.ReadFile(((ParseFile)profileDB["dbFile"]).Url));
        Assert.Equal(GlobalDataKeeper.runtime.selectedProfile.playerName, profileDB["userName"]);
        var pvpData = Rows("UserPvPData").Single();
        Assert.Equal(20L, pvpData["rating"]);
        Assert.Equal(false, pvpData["isPremiumAccount"]);
        // This is the equipment of the default worn items, as stored by the save.
        Assert.Equal("{\"Sword\":\"Sword01\",\"Shield\":\"Shield01\",\"Helmet\":\"Helmet01\"}", pvpData["equipment"]);

        // A save requested as an upload finishes gets an upload of its own.
        Session.SaveUserProgress(() => { completed++; Session.SaveUserProgress(() => completed++, null); }, null);
        Engine.Run(6f);
        Assert.Equal(3, completed);
        Engine.Run(6f);
        Assert.Equal(4, completed);
        // Unchanged uids show that repeated saves update the same rows instead of adding new ones.
        Assert.Equal(profileDB["uid"], Rows("ProfileDBs").Single()["uid"]);
        Assert.Equal(pvpData["uid"], Rows("UserPvPData").Single()["uid"]);
    }

    [Fact]
    public void AMissingDBFileIsLoggedAndALaterSaveStillUploads()
    {
        SignIn("dave");
        // Deleting the file makes the next upload fail with the error callback and write no row.
        File.Delete(DBFilePath);
        string failure = null;
        Session.SaveUserProgress(null, error => failure = error);
        Engine.Run(6f);
        Assert.Equal("DBProfile file has not been found", failure);
        Assert.Empty(Rows("ProfileDBs"));

        // SaveSelectedInventory writes the database file again, which lets the later save find it
        // and upload.
        GlobalDataKeeper.runtime.SaveSelectedInventory();
        bool completed = false;
        Session.SaveUserProgress(() => completed = true, null);
        Engine.Run(6f);
        Assert.True(completed);
        Assert.Single(Rows("ProfileDBs"));
    }

    [Fact]
    public void ALoginEventMakesTodayTrueForThatUserOnly()
    {
        SignIn("erin");
        bool? today = null;
        Session.SaveUserLoginEvent(null, null);
        Session.HasUserLoggedInToday(result => today = result, null);
        Engine.RunFrames(2);
        Assert.True(today);
        // The stored event is filtered by the current session's user id, so it belongs to "erin"
        // alone.
        Assert.Single(Rows("UserLoginEvent", "userId", Storage.SessionId));

        SignIn("frank");
        Session.HasUserLoggedInToday(result => today = result, null);
        Engine.RunFrames(2);
        // A different user sees no login today, although erin's event exists.
        Assert.False(today);
    }

    private static void SaveFacebookProgress(byte[] dbFile)
    {
        // The facebookId "1001" matches the id set in LoginToFacebook, and "Saved#1" is the name
        // the restore test expects back.
        var row = new Dictionary<string, object> { { "userName", "Saved#1" }, { "facebookId", "1001" }, { "dbFile", dbFile } };
        Storage.SaveObject(row, "ProfileDBs", null);
        Engine.Step();
    }

    private static UIUserProfilePanel LoginToFacebook()
    {
        // The part before the colon is the id looked up in ProfileDBs; the part after is the
        // prefix of the unique names asserted later.
        Environment.SetEnvironmentVariable("GAME_FACEBOOK_ACCOUNT", "1001:Alice");
        var panel = Add<UIUserProfilePanel>();
        panel.OnLoginToFacebookButtonClick();
        Engine.RunFrames(3);
        return panel;
    }

    [Fact]
    public void FacebookLoginRestoresProgressSavedUnderThatId()
    {
        // The saved snapshot holds "Saved#1". The local file is then rewritten as "Local#2", so
        // only a real restore can make the assertions pass.
        GlobalDataKeeper.runtime.selectedProfile.playerName = "Saved#1";
        GlobalDataKeeper.runtime.SaveDB2Light();
        byte[] saved = File.ReadAllBytes(DBFilePath);
        SaveFacebookProgress(saved);
        GlobalDataKeeper.runtime.selectedProfile.playerName = "Local#2";
        GlobalDataKeeper.runtime.SaveDB2Light();

        LoginToFacebook();

        Assert.Equal(saved, File.ReadAllBytes(DBFilePath));
        Assert.Equal("Saved#1", GlobalDataKeeper.runtime.selectedProfile.playerName);
    }

    [Fact]
    public void FacebookLoginWithNothingSavedKeepsTheLocalProfileUnderAUniqueNameAndSavesIt()
    {
        SignIn("alice");
        int silver = GlobalDataKeeper.runtime.selectedProfile.silverCount;

        LoginToFacebook();
        // Six seconds let the delayed save of the renamed profile finish uploading.
        Engine.Run(6f);

        string name = GlobalDataKeeper.runtime.selectedProfile.playerName;
        Assert.StartsWith("Alice#", name);
        // The progress itself is kept; only the name changes.
        Assert.Equal(silver, GlobalDataKeeper.runtime.selectedProfile.silverCount);
        Assert.Equal(name, Rows("ProfileDBs", "facebookId", "1001").Single()["userName"]);
    }

    [Fact]
    public void AStoredFileThatIsNotADatabaseIsRefused()
    {
        // The four bytes are not a database, so the restore must be refused.
        SaveFacebookProgress(new byte[] { 1, 2, 3, 4 });

        LoginToFacebook();

        Assert.True(Printed("Downloaded file is not a valid database"));
        // The local file was not replaced by the refused download and is still a valid database.
        Assert.True(SQLSaver.ValidateDBFile(DBFilePath));
        Assert.StartsWith("Alice#", GlobalDataKeeper.runtime.selectedProfile.playerName);
    }

    [Fact]
    public void AFailedFacebookSignInShowsTheMessageAndLogoutClearsTheLogin()
    {
        var panel = Add<UIUserProfilePanel>();
        panel.OnLoginToFacebookButtonClick();
        Engine.Step();
        // With no account set, the login fails. Unity appends "(Clone)" to the name of an
        // instantiated prefab, which identifies the modal shown.
        Assert.Equal("FacebookLoginFailed(Clone)", UnityEngine.Object.FindObjectOfType<UIModalMessage>().name);

        LoginToFacebook().OnLogoutFromFacebookButtonClick();
        bool loggedIn;
        string facebookId;
        // Logout resets both persistent keys: the flag to false and the id to an empty string.
        SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LoginedToFacebook", out loggedIn);
        SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_FacebookID", out facebookId);
        Assert.False(loggedIn);
        Assert.Equal(string.Empty, facebookId);
    }

    [Fact]
    public void StorageCallsReadSaveAndDeleteRows()
    {
        SignIn("alice");
        IDictionary<string, object> saved = null;
        // The byte array value is uploaded as a ParseFile. The ParseObject carries only an
        // ObjectId, set to the profile's uid, and is stored as a reference.
        var row = new Dictionary<string, object> { { "data", new byte[] { 7, 8 } }, { "profile", new ParseObject("UserProfiles") { ObjectId = (string)Rows("UserProfiles")[0]["uid"] } } };
        Storage.SaveObject(row, "Things", (obj, error) => saved = obj);
        Engine.Step();
        Assert.Equal(new byte[] { 7, 8 }, ParseServer.ReadFile(((ParseFile)saved["data"]).Url));

        IDictionary<string, object> got = null;
        Storage.GetObject("Things", (string)saved["uid"], (obj, error) => got = obj);
        IList<IDictionary<string, object>> found = null;
        // Including "profile" resolves the reference into a dictionary, whose userId is the
        // session's.
        Storage.GetObjectsWithFilter("Things", new Dictionary<string, object>(), new List<string> { "profile" }, (rows, error) => found = rows);
        Engine.Step();
        Assert.Equal(saved["uid"], got["uid"]);
        Assert.Equal(Storage.SessionId, ((IDictionary<string, object>)found[0]["profile"])["userId"]);

        string emptyFilterError = null, noMatchError = null;
        // The single-row lookup rejects an empty filter, unlike GetObjectsWithFilter, which
        // returns every row.
        Storage.GetObjectWithFilter("Things", new Dictionary<string, object>(), (obj, error) => emptyFilterError = error);
        Storage.GetObjectWithFilter("Things", new Dictionary<string, object> { { "uid", "none" } }, (obj, error) => noMatchError = error);
        // The "not run" start value makes the later null check prove that the callback ran and
        // reported no error.
        string deleteError = "not run";
        Storage.DeleteObject(got, "Things", error => deleteError = error);
        Engine.Step();
        Assert.Equal("Filter is null or empty", emptyFilterError);
        Assert.Equal("Object not found.", noMatchError);
        Assert.Null(deleteError);
        Assert.Empty(Rows("Things"));
    }

    [Fact]
    public void CustomActionsReachTheCloudFunctions()
    {
        SignIn("alice");
        Session.SaveUserLoginEvent(null, null);
        SaveFacebookProgress(new byte[] { 5 });
        var results = new List<object>();
        // All four calls are queued before one Step. The expected list order shows the callbacks
        // run in call order. The unknown function reaches the error callback, which adds the
        // message string.
        Storage.PerformCustomActionWithMultipleParseObjectResults("getTodayUserLoginEvents",
            new Dictionary<string, object> { { "userId", Storage.SessionId } }, rows => results.Add(rows.Count), results.Add);
        Storage.PerformCustomActionWithSingleParseObjectResult("getUserProgressByFacebookId",
            new Dictionary<string, object> { { "facebookId", "1001" } }, progress => results.Add(progress["userName"]), results.Add);
        Storage.PerformCustomActionWithSingleDictionaryResult("changeUserName",
            new Dictionary<string, object> { { "oldUserName", "alice" }, { "newUserName", "alicia" } }, result => results.Add(result["result"]), results.Add);
        Storage.PerformCustomActionWithMultipleDictionaryResults("noSuchFunction", null, rows => results.Add(rows), results.Add);
        Engine.Step();
        // The results are one login event today, the Facebook row's name, and the rename result.
        Assert.Equal(new object[] { 1, "Saved#1", true, "Invalid function: \"noSuchFunction\"" }, results);
    }

    [Fact]
    public void PremiumIsRecordedForThePurchasingUserOnly()
    {
        var premium = PremiumAccountController.Instance;
        string error = null;
        premium.PurchasePremiumAccount("test", null, e => error = e);
        // With no user signed in, the purchase fails at once, before any step, and the status
        // stays off.
        Assert.Equal("No user is signed in", error);
        Assert.False(premium.IsPremiumAccount);

        SignIn("alice");
        premium.PurchasePremiumAccount("test", null, null);
        Engine.Step();
        SignIn("bob");
        bool? isPremium = null;
        premium.RefreshPremiumAccountStatus(result => isPremium = result, null);
        Engine.Step();
        // The premium flag belongs to alice's account, so bob's refresh reports false.
        Assert.False(isPremium);

        SignIn("alice");
        premium.RefreshPremiumAccountStatus(result => isPremium = result, null);
        Engine.Step();
        Assert.True(isPremium);
        Assert.True(premium.IsPremiumAccount);
    }

    [Fact]
    public void TheLocalProfileIsKeptInTheDatabaseBetweenRuns()
    {
        var profile = GlobalDataKeeper.runtime.selectedProfile;
        // These are the first four worn items of a new profile.
        Assert.Equal(new[] { "Pack01", "Sword01", "Shield01", "Helmet01" }, profile.itemsWeared.Take(4).Select(i => i.id));
        profile.silverCount = 1234;
        profile.itemsWeared.RemoveAll(i => i.ItemType == ItemType.Sword);
        GlobalDataKeeper.runtime.SaveSelectedInventory();
        DateTime saveTime;
        // The inventory save also records a save time in the persistent data.
        Assert.True(SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_lastInventorySaveTime", out saveTime));

        // After the engine reset, a new GlobalDataKeeper must load the profile from the database
        // file rather than build a fresh one.
        Engine.Reset();
        Add<GlobalDataKeeper>();
        Assert.Equal(1234, GlobalDataKeeper.runtime.selectedProfile.silverCount);
        Assert.Equal(profile.playerName, GlobalDataKeeper.runtime.selectedProfile.playerName);
        Assert.DoesNotContain(GlobalDataKeeper.runtime.selectedProfile.itemsWeared, i => i.ItemType == ItemType.Sword);
        // Removing the sword from the worn list only unequips it; it stays among the bought items.
        Assert.Contains(GlobalDataKeeper.runtime.selectedProfile.itemsBought, i => i.id == "Sword01");
    }
}
