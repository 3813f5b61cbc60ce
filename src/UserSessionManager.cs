/*
 * Signs users in or up through the data storage manager, loads or creates their profile, and
 * uploads and restores the local player database. Login, registration and their combined form all
 * funnel into LoadProfile, which keeps the result in CurrentUserProfile and creates a default
 * profile when none exists. SaveUserProgress batches calls behind a five-second quiet period, then
 * a coroutine asks Update to read the database file, uploads it with any existing row's uid, and
 * follows with a PvP summary row. Restoring downloads the file by Facebook id, checks it in a side
 * copy, and only then overwrites the local database.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using Parse;
using UnityEngine.UI;

public class UserSessionManager : IWManager<UserSessionManager>, IUserSessionManager
{
    public static string ProfileTableName = "UserProfiles";
    public static string DBObjectsTableName = "ProfileDBs";
    public static string UserPvPDataTableName = "UserPvPData";

    public static string UserLoginEventTableName = "UserLoginEvent";

    /// <summary>
    /// Set only by Init; LoadProfile and CreateProfile call GetProfile on it, so Init must run
    /// before any login, registration or profile load.
    /// </summary>
    private IUserProfileFactory userProfileFactory;
    private UserProfile currentUserProfile;

    /// <summary>
    /// True from the first SaveUserProgress call of a batch until that batch's file read finishes
    /// or the file turns out missing; while set, further calls only join the batch.
    /// </summary>
    private bool m_savingUserProgressTriggered;
    /// <summary>
    /// Seconds left in the quiet period; each SaveUserProgress call resets it to 5, so the upload
    /// starts 5 seconds after the last call made during the wait.
    /// </summary>
    private float m_savingUserProgressTimeRemaining;
    /// <summary>
    /// Callbacks of the pending batch; each call appends one entry to both lists, including null
    /// delegates, which SafeInvoke later skips.
    /// </summary>
    private List<Action> m_savingUserProgressOnCompleteCallbacks = new List<Action>();
    private List<Action<string>> m_savingUserProgressOnFailedCallbacks = new List<Action<string>>();
    /// <summary>
    /// Handshake with Update: the coroutine sets m_needToReadDBFile, Update reads the file and sets
    /// m_dbFileReadingFinished, which the coroutine polls each frame.
    /// </summary>
    private bool m_needToReadDBFile;
    private bool m_dbFileReadingFinished;
    /// <summary>
    /// Target and source of the pending read; the coroutine fills them before raising the flag and
    /// clears them after the read finishes.
    /// </summary>
    private ProfileDBObject m_profileDBObjectToReadDBFileTo;
    private string m_profileDBPath = string.Empty;

    public UserProfile CurrentUserProfile
    {
        get { return currentUserProfile; }
        set { currentUserProfile = value; }
    }

    public void Init(IUserProfileFactory userProfileFactory)
    {
        this.userProfileFactory = userProfileFactory;
    }
    /// <summary>
    /// Signs in, then loads the profile; onLoginComplete gets either a profile with a null error or
    /// a null profile with the error, from whichever step failed.
    /// </summary>
    public void LoginUser(string username, string password, System.Action<UserProfile, string> onLoginComplete)
    {
        IWService<DataStorageService, IDataStorageManager >.Instance.Manager.SignIn(username, password, (userid, error) =>
        {
            if (!string.IsNullOrEmpty(error))
            {
                onLoginComplete.SafeInvoke(null, error);
                return;
            }

            LoadProfile(userid, (profile, profileError) => 
            {
                if (string.IsNullOrEmpty(profileError))
                {
                    onLoginComplete.SafeInvoke(profile, null);
                }
                else
                {
                    onLoginComplete.SafeInvoke(null, profileError);
                }
            });
        });
    }

    /// <summary>
    /// Same flow as LoginUser, but the account is created with an email address derived from the
    /// username by GlobalDataKeeper.
    /// </summary>
    public void RegisterUser(string username, string password, Action<UserProfile, string> onRegisterComplete)
    {
        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SignUp(username, password, GlobalDataKeeper.GenerateEmailByUsername(username), (userid, error) =>
        {
            if (!string.IsNullOrEmpty(error))
            {
                onRegisterComplete.SafeInvoke(null, error);
                return;
            }

            LoadProfile(userid, (profile, profileError)=> 
            {
                if (string.IsNullOrEmpty(profileError))
                {
                    onRegisterComplete.SafeInvoke(profile, null);
                }
                else
                {
                    onRegisterComplete.SafeInvoke(null, profileError);
                }

            });
        });
    }

    /// <summary>
    /// A single storage call that signs in an existing account or creates one; the rest matches
    /// LoginUser, with onRegisterComplete receiving either outcome.
    /// </summary>
    public void LoginOrRegister(string username, string password, Action<UserProfile, string> onRegisterComplete)
    {
        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SignInOrSignUp(username, password, (userid, error) =>
        {
            if (!string.IsNullOrEmpty(error))
            {
                onRegisterComplete.SafeInvoke(null, error);
                return;
            }

            LoadProfile(userid, (profile, profileError) =>
            {
                if (string.IsNullOrEmpty(profileError))
                {
                    onRegisterComplete.SafeInvoke(profile, null);
                }
                else
                {
                    onRegisterComplete.SafeInvoke(null, profileError);
                }

            });
        });
    }

    /// <summary>
    /// A fresh profile is created only when no profile row is found; any other lookup error is
    /// passed on with a null profile.
    /// </summary>
    public void LoadProfile(string userid,Action<UserProfile, string> onProfileLoaded)
    {
        var profileObjectFilter = new Dictionary<string, object>{ { "userId", userid }};

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.GetObjectWithFilter(ProfileTableName, profileObjectFilter, (profileObject, error) =>
        {
            if (error == "Object not found.")
            {
                CreateProfile(onProfileLoaded);
                return;
            }
            if (error != null)
            {
                onProfileLoaded?.Invoke(null, error);
                return;
            }
               

            // A fresh factory profile filled from the row becomes CurrentUserProfile before the
            // callback runs, so the callback and later callers see the same object.
            CurrentUserProfile = userProfileFactory.GetProfile();
            CurrentUserProfile.Deserialize(profileObject);

            onProfileLoaded?.Invoke(CurrentUserProfile, null);
        });
    }

    public void CreateProfile(Action<UserProfile, string> onProfileLoaded)
    {
        // The row is a default factory profile plus a "userId" field set to the storage manager's
        // SessionId, the field LoadProfile filters on.
        var profileObject = userProfileFactory.GetProfile().Serialize();
        profileObject.Add("userId", IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId);

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SaveObject(profileObject, ProfileTableName, (obj, error) =>
        {
            if (error != null)
            {
                onProfileLoaded?.Invoke(null, error);
                return;
            }

            // CurrentUserProfile is rebuilt from the object SaveObject hands back rather than from
            // the local default, so it holds whatever the store returned.
            CurrentUserProfile = userProfileFactory.GetProfile();
            CurrentUserProfile.Deserialize(obj);

            onProfileLoaded?.Invoke(CurrentUserProfile, null);
        });
    }

    /// <summary>
    /// Debounced: with calls at 0 s and 3 s, the second pushes the deadline from 5 s to 8 s, and
    /// one upload then answers both calls.
    /// </summary>
    public void SaveUserProgress(Action onCompleted, Action<string> onFailed)
    {
        m_savingUserProgressTimeRemaining = 5.0f;

        if (m_savingUserProgressTriggered)
        {
            m_savingUserProgressOnCompleteCallbacks.Add(onCompleted);
            m_savingUserProgressOnFailedCallbacks.Add(onFailed);
            return;
        }

        m_savingUserProgressTriggered = true;
        m_savingUserProgressOnCompleteCallbacks.Add(onCompleted);
        m_savingUserProgressOnFailedCallbacks.Add(onFailed);

        StartCoroutine(SaveUserProgressWaitingCoroutine());
    }

    private IEnumerator SaveUserProgressWaitingCoroutine()
    {
        // Counts the quiet period down by each frame's deltaTime; a reset from SaveUserProgress
        // during this loop extends the wait.
        while (m_savingUserProgressTimeRemaining > 0.0f)
        {
            m_savingUserProgressTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        // If the file is missing, every queued failure callback gets the error, then the coroutine
        // exits clearing the trigger flag and the callbacks, so a later save starts a new upload.
        var profileDBPath = GlobalDataKeeper.GetPersistentDataPath() + "/" + SQLSaver.DBPath_player;

        // Has database been saved to disk yet?
        if (!File.Exists(profileDBPath))
        {
            Debug.LogError("DBProfile file has not been found");
            foreach (var onSavingFailed in m_savingUserProgressOnFailedCallbacks)
            {
                onSavingFailed.SafeInvoke("DBProfile file has not been found");
            }
            m_savingUserProgressOnCompleteCallbacks.Clear();
            m_savingUserProgressOnFailedCallbacks.Clear();
            m_savingUserProgressTriggered = false;
            yield break;
        }

        var currentLoginedFacebookId = string.Empty;
        bool isFacebookLogined = false;
        // The Facebook id is only read when the stored login flag exists and is true; otherwise it
        // stays empty and rows are later matched by player name.
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LoginedToFacebook", out isFacebookLogined) && isFacebookLogined)
        {
            // The ternary keeps the id empty when the key is missing, whatever TryGetValue leaves
            // in its out parameter.
            currentLoginedFacebookId = SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_FacebookID", out currentLoginedFacebookId) ? 
                currentLoginedFacebookId : string.Empty;

        }

        var profileDBObject = new ProfileDBObject();
        profileDBObject.UserID = IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId;
        profileDBObject.UserName = GlobalDataKeeper.runtime.selectedProfile.playerName;
        profileDBObject.FacebookId = currentLoginedFacebookId;

        // File reading is handed to Update: these fields say where to read from and where to store
        // the bytes, and the loop below yields each frame until Update reports success.
        m_profileDBObjectToReadDBFileTo = profileDBObject;
        m_profileDBPath = profileDBPath;
        m_dbFileReadingFinished = false;
        m_needToReadDBFile = true;
        
        while (!m_dbFileReadingFinished)
        {
            yield return null;
        }

        m_profileDBPath = string.Empty;
        m_profileDBObjectToReadDBFileTo = null;

        // The file is read, so a save requested from here on waits for an upload of its own, and
        // this upload answers only the callbacks queued so far.
        var onCompletedCallbacks = m_savingUserProgressOnCompleteCallbacks;
        var onFailedCallbacks = m_savingUserProgressOnFailedCallbacks;
        m_savingUserProgressOnCompleteCallbacks = new List<Action>();
        m_savingUserProgressOnFailedCallbacks = new List<Action<string>>();
        m_savingUserProgressTriggered = false;


        var profileDBObjectData = profileDBObject.Serialize();

        // Two filters because the tables spell the Facebook key differently: "facebookId" for
        // database rows, "facebookID" for PvP rows.
        var filterByProfileCriterion = new Dictionary<string, object>();
        var filterByPvPDataCriterion = new Dictionary<string, object>();

        // Checking whether facebook id is logged in
        if (!string.IsNullOrEmpty(profileDBObject.FacebookId))
        {
            filterByProfileCriterion.Add("facebookId", profileDBObject.FacebookId);
            filterByPvPDataCriterion.Add("facebookID", profileDBObject.FacebookId);
        }
        else
        {
            // Without a Facebook id, both tables are matched by the selected player's name.
            filterByProfileCriterion.Add("userName", GlobalDataKeeper.runtime.selectedProfile.playerName);
            filterByPvPDataCriterion.Add("userName", GlobalDataKeeper.runtime.selectedProfile.playerName);
        }

        // Any lookup error, including no match, just leaves "uid" out of the object to save.
        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.GetObjectWithFilter(DBObjectsTableName, filterByProfileCriterion, (resultDBObjectData, error) =>
        {
            // Inherit object id if exist
            if (error == null)
                profileDBObjectData.Add("uid", resultDBObjectData["uid"]);
            
            IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SaveObject(profileDBObjectData, DBObjectsTableName, (obj, savingError) =>
            {
                // A failed save reaches only this batch's failure callbacks; none of its
                // completion callbacks run and no PvP row is written.
                if (savingError != null)
                {
                    foreach (var onSavingFailed in onFailedCallbacks)
                    {
                        onSavingFailed.SafeInvoke(savingError);
                    }
                }
                else
                {
                    // The PvP summary is built only after the database row saved, from the same
                    // session id, player name and Facebook id plus rating, premium status and
                    // equipment.
                    var newUserPvPData = new UserPvPDataObject();
                    newUserPvPData.UserID = IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId;
                    newUserPvPData.UserName = GlobalDataKeeper.runtime.selectedProfile.playerName;
                    newUserPvPData.FacebookId = currentLoginedFacebookId;
                    newUserPvPData.Rating = GamePlayMath.GetCurrentSelectedPlayerEquipmentRating();
                    newUserPvPData.IsPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

                    newUserPvPData.Equipment = GetCurrentUserEquipment();

                    var userPvPData = newUserPvPData.Serialize();

                    // Inherit object id if exist
                    IWService<DataStorageService, IDataStorageManager>.Instance.Manager
                        .GetObjectWithFilter(UserPvPDataTableName, filterByPvPDataCriterion, (resultUserPvPData, pvpDataFetchError) =>
                    {
                        // Inherit object id if exist
                        if(pvpDataFetchError == null)
                            userPvPData.Add("uid", resultUserPvPData["uid"]);

                        // A PvP save failure is only logged; the batch's callbacks do not depend
                        // on it.
                        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SaveObject(userPvPData, UserPvPDataTableName, (pvpDataObj, pvpDataSavingError) =>
                        {
                            if (pvpDataSavingError != null)
                            {
                                Debug.LogError("Failed to save UserPvPData: " + pvpDataSavingError);                            
                            }
                        });
                    });
                    

                    // Completion callbacks run once the PvP lookup has been requested, without
                    // waiting for its callback, so success reports the database save alone.
                    foreach (var onSavingCompleted in onCompletedCallbacks)
                    {
                        onSavingCompleted.SafeInvoke();
                    }
                }
            });
        });
    }

    /// <summary>
    /// Maps each worn helmet, sword or shield to its item id; other worn item types are left out.
    /// </summary>
    private Dictionary<ItemType, string> GetCurrentUserEquipment()
    {
        var equipmentResult = new Dictionary<ItemType, string>();
        foreach (var equipmentItem in GlobalDataKeeper.runtime.selectedProfile.itemsWeared)
        {
            if (equipmentItem.ItemType == ItemType.Helmet
                || equipmentItem.ItemType == ItemType.Sword
                || equipmentItem.ItemType == ItemType.Shield)
            {
                // Dictionary.Add throws on a repeated key, so at most one worn item of each of
                // these types is expected.
                equipmentResult.Add(equipmentItem.ItemType, equipmentItem.id);
            }
        }

        return equipmentResult;
    }

    /// <summary>
    /// Writes one login-event row with session id, player name and the current UTC time; a save
    /// error is logged and sent to onFailed, otherwise onCompleted runs.
    /// </summary>
    public void SaveUserLoginEvent(Action onCompleted, Action<string> onFailed)
    {
        var userLoginEvent = new UserLoginEventObject();
        userLoginEvent.UserID = IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId;
        userLoginEvent.UserName = GlobalDataKeeper.runtime.selectedProfile.playerName;
        userLoginEvent.DeviceLoginDate = DateTime.UtcNow;

        var serializedUserLoginEvent = userLoginEvent.Serialize();

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SaveObject(serializedUserLoginEvent, UserLoginEventTableName, (userLoginEventObj, userLoginEventError) =>
        {
            if (userLoginEventError != null)
            {
                Debug.LogError("Failed to save UserLoginEvent: " + userLoginEventError);
                onFailed.SafeInvoke(userLoginEventError);
                return;
            }

            onCompleted.SafeInvoke();
        });
    }

    /// <summary>
    /// Sends the session id and player name to the server-side "getTodayUserLoginEvents" action;
    /// onCompleted gets true when at least one event comes back, and this code holds no date logic
    /// of its own.
    /// </summary>
    public void HasUserLoggedInToday(Action<bool> onCompleted, Action<string> onFailed)
    {
        var loginEventFilter = new Dictionary<string, object>();
        loginEventFilter.Add("userId", IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId);
        loginEventFilter.Add("userName", GlobalDataKeeper.runtime.selectedProfile.playerName);

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager
            .PerformCustomActionWithMultipleParseObjectResults("getTodayUserLoginEvents", loginEventFilter, (results) =>
        {
            if (results.Count == 0)
            {
                onCompleted.SafeInvoke(false);
            }
            else
            {
                onCompleted.SafeInvoke(true);
            }
        },
        (error) =>
        {
            onFailed.SafeInvoke(error);
        });
    }

    public void RestoreUserProgressByFacebookId(Action onCompleted, Action<string> onFailed, bool ignoreInventorySaveTimeCheck = false)
    {
        var customActionParameters = new Dictionary<string, object>();

        string currentLocalFacebookId;
        SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_FacebookID", out currentLocalFacebookId);
        customActionParameters.Add("facebookId", currentLocalFacebookId);

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager
            .PerformCustomActionWithSingleParseObjectResult("getUserProgressByFacebookId", customActionParameters, (profileDBObjectData) =>
        {
            var profileDBObject = new ProfileDBObject();
            profileDBObject.Deserialize(profileDBObjectData);

            DateTime lastInventorySaveTime;
            // Unless ignoreInventorySaveTimeCheck is set, a local inventory save newer than the
            // remote row's UpdatedAt keeps local data and reports success; a missing local save
            // time lets the restore proceed.
            if(!ignoreInventorySaveTimeCheck 
                && SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_lastInventorySaveTime", out lastInventorySaveTime) 
                    && lastInventorySaveTime > profileDBObject.UpdatedAt)
            {
                onCompleted.SafeInvoke();
                return;
            }

            // Check, maybe database file has not been set?
            if(profileDBObject.DBFileData != null)
            {
                // Runs once validation finishes; a valid file replaces the local database, an
                // invalid one leaves it alone and reports failure.
                Action<bool> onValidationFinish = (isValid) =>
                {
                    if (isValid)
                    {
                        try
                        {
                            var localDBFilePath = GlobalDataKeeper.GetPersistentDataPath() + "/" + SQLSaver.DBPath_player;
                            File.WriteAllBytes(localDBFilePath, profileDBObject.DBFileData);
                        }
                        catch(Exception)
                        {
                            // A write error restarts the whole restore after a second, downloading
                            // the data again rather than retrying the write alone.
                            Debug.LogError("User data restoring has failed due to IO exception. Retry in 1 second");
                            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                            {
                                RestoreUserProgressByFacebookId(onCompleted, onFailed, ignoreInventorySaveTimeCheck);
                            }, 1.0f);
                            return;
                        }

                        // Either outcome of the premium refresh completes the restore; profile
                        // stats are redrawn only on the first callback and when the stats
                        // controller exists.
                        SingletonGameObject<PremiumAccountController>.Instance.RefreshPremiumAccountStatus((isPremiumAccount) =>
                        {
                            if(UIProfileStatsController.runtime != null)
                            {
                                UIProfileStatsController.runtime.UpdateStats();
                            }

                            onCompleted.SafeInvoke();
                        },
                        (refreshPremiumStatusError) =>
                        {
                            onCompleted.SafeInvoke();
                        });                        
                    }
                    else
                    {
                        Debug.LogError("Downloaded file is not a valid database. User progress has left untouched.");
                        onFailed.SafeInvoke("Downloaded file is not a valid database. User progress has left untouched.");
                    }
                };

                ValidateDatabaseFile(profileDBObject.DBFileData, onValidationFinish);
            }
            else
            {
                // A row without file data fails without touching local files.
                onFailed.SafeInvoke("DBFileData is null");
            }


            
        }, (error) =>
        {
            onFailed.SafeInvoke(error);
        });
    }

    /// <summary>
    /// Writes the bytes to a separate "_validation" copy so the live database stays untouched, then
    /// passes SQLSaver.ValidateDBFile's verdict on that copy to the callback.
    /// </summary>
    private void ValidateDatabaseFile(byte[] dbFileData, Action<bool> onValidationFinish)
    {
        var validationFilePath = GlobalDataKeeper.GetPersistentDataPath() + "/" + SQLSaver.DBPath_player + "_validation";
        try
        {
            File.WriteAllBytes(validationFilePath, dbFileData);
        }
        catch
        {
            // An IO failure retries with the same bytes every second, with no limit, and the
            // callback runs only after a write succeeds.
            Debug.LogError("User data validation has failed due to IO exception. Retry in 1 second");

            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                ValidateDatabaseFile(dbFileData, onValidationFinish);
            }, 1.0f);
            return;
        }            

        var isValid = SQLSaver.ValidateDBFile(validationFilePath);
        onValidationFinish.SafeInvoke(isValid);        
    }

    /// <summary>
    /// Serves the coroutine's read request on the frame loop; on success it clears the request and
    /// signals the coroutine.
    /// </summary>
    void Update()
    {
        if(m_needToReadDBFile)
        {
            try
            {
                m_profileDBObjectToReadDBFileTo.DBFileData = File.ReadAllBytes(m_profileDBPath);
                m_needToReadDBFile = false;
                m_dbFileReadingFinished = true;
            }
            catch(Exception)
            {
                // A failed read drops the request and re-raises it a second later, so attempts
                // happen about once per second instead of every frame; m_dbFileReadingFinished
                // stays false until one succeeds.
                m_needToReadDBFile = false;
                CoroutineRunner.Instance.ExecuteAfterDelay(() => { m_needToReadDBFile = true; }, 1.0f);
            }
                
        }
    }
}
