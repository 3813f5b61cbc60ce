/*
 * Declares the server-storage calls the game relies on: account sign-in and sign-up, reads and
 * writes of table records held as string-keyed dictionaries, and named custom actions that run on
 * the server.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The server storage that the game reaches through DataStorageService. Every call returns at once
/// and reports through its callbacks; an error string is null on success.
/// </summary>
public interface IDataStorageManager
{
    string SessionId { get; }

    void SignIn(string username, string password, Action<string, string> onComplete);

    void SignUp(string username, string password, string email, Action<string, string> onComplete);

    void SignInOrSignUp(string username, string password, Action<string, string> onComplete);

    /// <summary>
    /// Filtered reads come in two forms, one answering with a single record and one with a list of
    /// records.
    /// </summary>
    void GetObjectWithFilter(string tableName, IDictionary<string, object> filter, Action<IDictionary<string, object>, string> onComplete);

    void GetObjectsWithFilter(string tableName, IDictionary<string, object> filter, Action<IList<IDictionary<string, object>>, string> onComplete);

    void SaveObject(IDictionary<string, object> targetObject, string tableName, Action<IDictionary<string, object>, string> onComplete);

    /// <summary>
    /// Unlike the calls above, custom actions report success and failure through separate
    /// callbacks; the three differ only in the shape of their result.
    /// </summary>
    void PerformCustomActionWithSingleDictionaryResult(string actionName, IDictionary<string, object> parameters,
                                                       Action<IDictionary<string, object>> onSuccess, Action<string> onFail);

    void PerformCustomActionWithMultipleParseObjectResults(string actionName, IDictionary<string, object> parameters,
                                                           Action<IList<IDictionary<string, object>>> onSuccess, Action<string> onFail);

    void PerformCustomActionWithSingleParseObjectResult(string actionName, IDictionary<string, object> parameters,
                                                        Action<IDictionary<string, object>> onSuccess, Action<string> onFail);
}
