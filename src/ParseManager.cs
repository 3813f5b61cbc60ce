/*
 * Adapts the Parse SDK to the dictionary-based IDataStorageManager, so callers pass and receive
 * plain IDictionary<string, object> records and strings instead of Parse types. Each public method
 * starts a coroutine on this component, which starts a Parse task and yields once per frame until
 * it completes. It then converts the result and reports through callbacks on Unity's main thread.
 * Errors arrive as the message text from GetExceptionInfo, which is null on success.
 * ConvertToDictionary and ConvertToParseObject map between the two shapes through the reserved
 * keys uid, tableName and updatedAt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class ParseManager : IWManager<ParseManager>, IDataStorageManager
{
    public ParseManager()
    {
    }

    public string SessionId
    {
        // Id of the user the SDK has cached, or null when nobody is logged in; IsConnected only
        // checks this, so it makes no network call.
        get { return ParseUser.CurrentUser != null ? ParseUser.CurrentUser.ObjectId : null; }
    }

    public bool IsConnected
    {
        get { return SessionId != null; }
    }

    public void Init(string serverURL, string appId, string dotNetKey)
    {
        // Unity runs the start-up callbacks of a component added to an inactive object, such as
        // Awake, only when the object is reactivated. Deactivating first therefore lets the id,
        // key and server URL below be set before ParseInitializeBehaviour starts.
        gameObject.SetActive(false);

        var connectionBehaviour = gameObject.AddComponent<ParseInitializeBehaviour>();
        connectionBehaviour.applicationID = appId;
        connectionBehaviour.dotnetKey = dotNetKey;
        connectionBehaviour.serverURL = serverURL;
        
        gameObject.SetActive(true);
    }

    public void SignUp(string username, string password, string email, Action<string, string> onComplete)
    {
        StartCoroutine(SignUpCoroutine(username, password, email, onComplete));
    }

    private IEnumerator SignUpCoroutine(string username, string password, string email, Action<string, string> onComplete)
    {
        var user = new ParseUser
        {
            Username = username,
            Password = password,
            Email = email
        };

        // A successful sign-up also makes the new user current, and the id given to onComplete is
        // read from there.
        var signUpTask = user.SignUpAsync();

        while (!signUpTask.IsCompleted)
            yield return null;

        // onComplete gets the current user's id, or null, and the error text, or null; the id
        // comes from ParseUser.CurrentUser after the task, not from the task.
        var userid = ParseUser.CurrentUser == null ? null : ParseUser.CurrentUser.ObjectId;

        if (onComplete != null)
            onComplete(userid, GetExceptionInfo(signUpTask.Exception));
    }

    public void SignIn(string username, string password, Action<string, string> onComplete)
    {
        StartCoroutine(SignInCoroutine(username, password, onComplete));
    }

    private IEnumerator SignInCoroutine(string username, string password, Action<string, string> onComplete)
    {
        // Any cached user is logged out, and the logout awaited, before the new login starts.
        if (ParseUser.CurrentUser != null)
        {
            var logOutTask = ParseUser.LogOutAsync();

            while (!logOutTask.IsCompleted)
                yield return null;
        }

        var signInTask = ParseUser.LogInAsync(username, password);

        while (!signInTask.IsCompleted)
            yield return null;

        var userid = ParseUser.CurrentUser == null ? null : ParseUser.CurrentUser.ObjectId;

        if (onComplete != null)
            onComplete(userid, GetExceptionInfo(signInTask.Exception));
    }

    public void SignInOrSignUp(string username, string password, Action<string, string> onComplete)
    {
        StartCoroutine(SignInOrSignUpCoroutine(username, password, onComplete));
    }

    private IEnumerator SignInOrSignUpCoroutine(string username, string password, Action<string, string> onComplete)
    {
        if (ParseUser.CurrentUser != null)
        {
            var logOutTask = ParseUser.LogOutAsync();

            while (!logOutTask.IsCompleted)
                yield return null;
        }

        var signInTask = ParseUser.LogInAsync(username, password);

        while (!signInTask.IsCompleted)
            yield return null;

        // A cancelled or faulted login, for any reason, leads to creating an account with the same
        // name and password and an email from GlobalDataKeeper.GenerateEmailByUsername. In this
        // branch onComplete reports the sign-up error, so the login error is not passed on.
        if (signInTask.IsCanceled || signInTask.IsFaulted)
        {
            var user = new ParseUser
            {
                Username = username,
                Password = password,
                Email = GlobalDataKeeper.GenerateEmailByUsername(username)
            };

            var signUpTask = user.SignUpAsync();

            while (!signUpTask.IsCompleted)
                yield return null;

            var userid = ParseUser.CurrentUser == null ? null : ParseUser.CurrentUser.ObjectId;

            if (onComplete != null)
                onComplete(userid, GetExceptionInfo(signUpTask.Exception));
        }
        else
        {
            var userid = ParseUser.CurrentUser == null ? null : ParseUser.CurrentUser.ObjectId;

            if (onComplete != null)
                onComplete(userid, GetExceptionInfo(signInTask.Exception));
        }
    }

    public void GetObject(string tableName, string objectId, Action<IDictionary<string, object>, string> onComplete)
    {
        StartCoroutine(GetObjectCoroutine(tableName, objectId, onComplete));
    }

    private IEnumerator GetObjectCoroutine(string tableName, string objectId,
                                           Action<IDictionary<string, object>, string> onComplete)
    {
        // GetAsync looks up one row of tableName by its object id.
        var query = ParseObject.GetQuery(tableName);

        var queryTask = query.GetAsync(objectId);

        while (!queryTask.IsCompleted)
            yield return null;

        if (onComplete != null)
        {
            if (queryTask.Exception != null)
            {
                onComplete(null, GetExceptionInfo(queryTask.Exception));
            }
            else
            {
                // On this branch the task has no exception, so the error argument is
                // GetExceptionInfo(null), which is null.
                onComplete(ConvertToDictionary(queryTask.Result), GetExceptionInfo(queryTask.Exception));
            }
        }
    }

    public void SaveObject(IDictionary<string, object> targetObject, string tableName,
                           Action<IDictionary<string, object>, string> onComplete)
    {
        StartCoroutine(SaveObjectCoroutine(targetObject, tableName, onComplete));
    }

    public void DeleteObject(IDictionary<string, object> targetObject, string tableName, Action<string> onComplete)
    {
        StartCoroutine(DeleteObjectCoroutine(targetObject, tableName, onComplete));
    }

    /// <summary>
    /// The four custom-action methods call the cloud function named actionName with parameters.
    /// They differ only in the result type they ask Parse for: ParseObject results are converted to
    /// dictionaries, and dictionary results are passed on unchanged.
    /// </summary>
    public void PerformCustomActionWithSingleParseObjectResult(string actionName,
                                                               IDictionary<string, object> parameters,
                                                               Action<IDictionary<string, object>> onSuccess,
                                                               Action<string> onFail)
    {
        StartCoroutine(PerformCustomActionWithSingleParseObjectResultCoroutine(actionName, parameters, onSuccess,
                                                                               onFail));
    }

    public void PerformCustomActionWithSingleDictionaryResult(string actionName,
                                                              IDictionary<string, object> parameters,
                                                              Action<IDictionary<string, object>> onSuccess,
                                                              Action<string> onFail)
    {
        StartCoroutine(PerformCustomActionWithSingleDictionaryResultCoroutine(actionName, parameters, onSuccess, onFail));
    }

    public void PerformCustomActionWithMultipleParseObjectResults(string actionName,
                                                                  IDictionary<string, object> parameters,
                                                                  Action<IList<IDictionary<string, object>>> onSuccess,
                                                                  Action<string> onFail)
    {
        StartCoroutine(PerformCustomActionWithMultipleParseObjectResultsCoroutine(actionName, parameters, onSuccess,
                                                                                  onFail));
    }

    public void PerformCustomActionWithMultipleDictionaryResults(string actionName,
                                                                 IDictionary<string, object> parameters,
                                                                 Action<IList<IDictionary<string, object>>> onSuccess,
                                                                 Action<string> onFail)
    {
        StartCoroutine(PerformCustomActionWithMultipleDictionaryResultsCoroutine(actionName, parameters, onSuccess,
                                                                                 onFail));
    }

    private IEnumerator PerformCustomActionWithMultipleDictionaryResultsCoroutine(string actionName,
                                                                                  IDictionary<string, object> parameters,
                                                                                  Action<IList<IDictionary<string, object>>> onSuccess,
                                                                                  Action<string> onFail)
    {
        // Dictionary results go to onSuccess as Parse returned them, without the uid, tableName
        // and updatedAt keys that converted objects get.
        var callTask =
            ParseCloud.CallFunctionAsync<IList<IDictionary<string, object>>>(actionName, parameters);

        while (!callTask.IsCompleted)
            yield return null;

        // Success means the task ended with no exception; the callbacks are called through
        // SafeInvoke.
        if (callTask.Exception == null)
            onSuccess.SafeInvoke(callTask.Result);
        else
            onFail.SafeInvoke(GetExceptionInfo(callTask.Exception));
    }

    private IEnumerator PerformCustomActionWithSingleParseObjectResultCoroutine(string actionName,
                                                                                IDictionary<string, object> parameters,
                                                                                Action<IDictionary<string, object>> onSuccess,
                                                                                Action<string> onFail)
    {
        // The single object is converted with ConvertToDictionary, which adds the reserved keys.
        var callTask =
            ParseCloud.CallFunctionAsync<ParseObject>(actionName, parameters);

        while (!callTask.IsCompleted)
            yield return null;

        if (callTask.Exception == null)
            onSuccess.SafeInvoke(ConvertToDictionary(callTask.Result));
        else
            onFail.SafeInvoke(GetExceptionInfo(callTask.Exception));
    }

    private IEnumerator PerformCustomActionWithSingleDictionaryResultCoroutine(string actionName,
                                                                               IDictionary<string, object> parameters,
                                                                               Action<IDictionary<string, object>> onSuccess,
                                                                               Action<string> onFail)
    {
        var callTask =
            ParseCloud.CallFunctionAsync<Dictionary<string, object>>(actionName, parameters);

        while (!callTask.IsCompleted)
            yield return null;

        if (callTask.Exception == null)
            onSuccess.SafeInvoke(callTask.Result);
        else
            onFail.SafeInvoke(GetExceptionInfo(callTask.Exception));
    }

    private IEnumerator PerformCustomActionWithMultipleParseObjectResultsCoroutine(string actionName,
                                                                                   IDictionary<string, object> parameters,
                                                                                   Action<IList<IDictionary<string, object>>> onSuccess,
                                                                                   Action<string> onFail)
    {
        // Each returned object goes through ConvertToListDictionary, which keeps the order Parse
        // returned them in.
        var callTask =
            ParseCloud.CallFunctionAsync<IList<ParseObject>>(actionName, parameters);

        while (!callTask.IsCompleted)
            yield return null;

        if (callTask.Exception == null)
        {
            onSuccess.SafeInvoke(ConvertToListDictionary(callTask.Result));
        }
        else
        {
            onFail.SafeInvoke(GetExceptionInfo(callTask.Exception));
        }
    }

    private IEnumerator DeleteObjectCoroutine(IDictionary<string, object> targetObject, string tableName,
                                              Action<string> onComplete)
    {
        // The uid entry becomes the object id that picks the row to delete; the other entries are
        // copied as fields.
        var parseObject = ConvertToParseObject(targetObject, tableName);

        var deleteTask = parseObject.DeleteAsync();

        while (!deleteTask.IsCompleted)
            yield return null;

        // onComplete gets null on success, or else the error text.
        if (onComplete != null)
            onComplete(GetExceptionInfo(deleteTask.Exception));
    }

    /// <summary>
    /// Each byte[] value is first uploaded as its own ParseFile named "data"; a failed upload ends
    /// the save with its error. The caller's dictionary is changed in place to hold the file, so the
    /// caller sees that change after the call.
    /// </summary>
    private IEnumerator SaveObjectCoroutine(IDictionary<string, object> targetObject, string tableName,
                                            Action<IDictionary<string, object>, string> onComplete)
    {
        // Loops over a copy of the keys because the loop writes file objects back into
        // targetObject.
        foreach(var key in targetObject.Keys.ToList())
        {
            // Only values whose runtime type is exactly byte[] are uploaded; nulls and other types
            // are kept as they are.
            if (targetObject[key] != null && targetObject[key].GetType() == typeof(byte[]))
            {
                var file = new ParseFile("data", (byte[])targetObject[key]);
                var saveFileTask = file.SaveAsync();

                while (!saveFileTask.IsCompleted)
                    yield return null;

                if (saveFileTask.Exception != null)
                {
                    if (onComplete != null)
                        onComplete(null, GetExceptionInfo(saveFileTask.Exception));
                    yield break;
                }

                // Swapping the bytes for the saved ParseFile makes ConvertToParseObject store a
                // file reference instead of raw bytes.
                targetObject[key] = file;
            }
        }
          
        var parseObject = ConvertToParseObject(targetObject, tableName);

        var saveTask = parseObject.SaveAsync();

        while (!saveTask.IsCompleted)
            yield return null;

        // The local object is converted after the save, so on success the dictionary holds the uid
        // given by the server; the error text is null on success.
        if (onComplete != null)
            onComplete(ConvertToDictionary(parseObject), GetExceptionInfo(saveTask.Exception));
    }

    public void GetObjectsWithFilter(string tableName, IDictionary<string, object> filter, Action<IList<IDictionary<string, object>>, string> onComplete)
    {
        // Passes an empty relation list, so no related objects are included.
        StartCoroutine(GetObjectsWithFilterCoroutine(tableName, filter, new List<string>(), onComplete));
    }

    public void GetObjectsWithFilter(string tableName, IDictionary<string, object> filter, IList<string> relations, Action<IList<IDictionary<string, object>>, string> onComplete)
    {
        StartCoroutine(GetObjectsWithFilterCoroutine(tableName, filter, relations, onComplete));
    }

    private IEnumerator GetObjectsWithFilterCoroutine(string tableName, IDictionary<string, object> filter, IList<string> relations,
                                                      Action<IList<IDictionary<string, object>>, string> onComplete)
    {
        var query = ParseObject.GetQuery(tableName);

        // Each filter pair adds an equality condition and all must hold, so an empty filter
        // matches every row of the table. filter and relations must not be null, since both are
        // enumerated.
        foreach (var filterPair in filter)
            query = query.WhereEqualTo(filterPair.Key, filterPair.Value);

        // Include asks the server to return the related object in full under that key, and
        // ConvertToDictionary then turns it into a nested dictionary.
        foreach (var relation in relations)
            query = query.Include(relation);

        var queryTask = query.FindAsync();

        while (!queryTask.IsCompleted)
            yield return null;

        if (onComplete != null)
        {
            if (queryTask.Exception != null)
            {
                onComplete(null, GetExceptionInfo(queryTask.Exception));
            }
            else
            {
                onComplete(ConvertToListDictionary(queryTask.Result), GetExceptionInfo(queryTask.Exception));
            }
        }
    }

    public void GetObjectWithFilter(string tableName, IDictionary<string, object> filter, Action<IDictionary<string, object>, string> onComplete)
    {
        StartCoroutine(GetObjectWithFilterCoroutine(tableName, filter, new List<string>(), onComplete));        
    }

    public void GetObjectWithFilter(string tableName, IDictionary<string, object> filter, IList<string> relations, Action<IDictionary<string, object>, string> onComplete)
    {
        StartCoroutine(GetObjectWithFilterCoroutine(tableName, filter, relations, onComplete));        
    }

    /// <summary>
    /// This returns the first match only. When nothing matches, the callback gets null and an
    /// error.
    /// </summary>
    private IEnumerator GetObjectWithFilterCoroutine(string tableName, IDictionary<string, object> filter, IList<string> relations,
                                                      Action<IDictionary<string, object>, string> onComplete)
    {
        // An empty filter is refused, so this method never returns an arbitrary row of the whole
        // table. A coroutine runs at once up to its first yield, so this error reaches onComplete
        // before GetObjectWithFilter returns.
        if (filter == null || filter.Count == 0)
        {
            if (onComplete != null)
                onComplete(null, "Filter is null or empty");

            yield break;
        }

        var query = ParseObject.GetQuery(tableName);

        foreach (var filterPair in filter)
            query = query.WhereEqualTo(filterPair.Key, filterPair.Value);

        foreach (var relation in relations)
            query = query.Include(relation);

        // FirstOrDefaultAsync gives null instead of failing when no row matches; the check below
        // turns that null into an error string.
        var queryTask = query.FirstOrDefaultAsync();

        while (!queryTask.IsCompleted)
            yield return null;

        if (onComplete != null)
        {
            if (queryTask.Exception != null)
            {
                onComplete(null, GetExceptionInfo(queryTask.Exception));
            }
            else if (queryTask.Result == null)
            {
                onComplete(null, "Object not found.");
            }
            else
            {
                onComplete(ConvertToDictionary(queryTask.Result), GetExceptionInfo(queryTask.Exception));
            }
        }
    }

    /// <summary>
    /// Joins the messages of all inner exceptions with no separator, so inner messages "A" and "B"
    /// give "AB". A null argument gives null, which callers pass on to mean no error.
    /// </summary>
    private string GetExceptionInfo(AggregateException queryException)
    {
        if (queryException == null)
            return null;

        var stringBuilder = new StringBuilder();
        foreach (var exception in queryException.InnerExceptions)
        {
            stringBuilder.Append(exception.Message);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Fields are copied as stored. A value that is itself a ParseObject, such as one loaded
    /// through Include, is converted recursively, while lists are copied unchanged.
    /// </summary>
    protected virtual IDictionary<string, object> ConvertToDictionary(ParseObject sourceObject)
    {
        var result = new Dictionary<string, object>();

        // A null object gives an empty dictionary without the reserved keys.
        if (sourceObject == null)
            return result;
        
        foreach (var pair in sourceObject)
        {
            if (pair.Value is ParseObject)
            {
                result.Add(pair.Key, ConvertToDictionary(pair.Value as ParseObject));
            }
            else
            {
                result.Add(pair.Key, pair.Value);
            }
        }

        // Data fields must not be named uid, tableName or updatedAt: these keys are added last
        // with Add, which throws on a duplicate key.
        result.Add("uid", sourceObject.ObjectId);
        result.Add("tableName", sourceObject.ClassName);
        result.Add("updatedAt", sourceObject.UpdatedAt);
        
        return result;
    }

    protected virtual IList<IDictionary<string, object>> ConvertToListDictionary(IEnumerable<ParseObject> sourceObjects)
    {
        var result = new List<IDictionary<string, object>>();

        // A null sequence gives an empty list; otherwise the order is kept.
        if (sourceObjects == null)
            return result;
        
        foreach (var o in sourceObjects)
        {
            result.Add(ConvertToDictionary(o));
        }

        return result;
    }

    protected virtual ParseObject ConvertToParseObject(IDictionary<string, object> sourceObject, string tableName)
    {
        // tableName becomes the Parse class name of the new object.
        var result = new ParseObject(tableName);

        if (sourceObject.ContainsKey("uid") && sourceObject["uid"] != null)
        {
            // Convert.ToString accepts a uid held as any type, such as a string or a number.
            result.ObjectId = Convert.ToString(sourceObject["uid"]);
        }
        else
        {
            //Parse have a bug, when try to save object with not null object id when that object is not in data base
            result.ObjectId = null;
        }
        
        foreach (var pair in sourceObject)
        {
            // uid is already applied as the object id, so it is not copied again as a field.
            if(pair.Key.Equals("uid"))
                continue;

            result.Add(pair.Key, pair.Value);

        }
		
        return result;
    }
}
