using System.Collections.Generic;
using System;

/// <summary>
/// Client side representation of user profile record in server-side database
/// </summary>
public class ProfileDBObject : IDataStorageSerializable
{
    public ProfileDBObject()
    {
    }
    
    /// <summary>
    /// User id - unique string that identifies user accross all game sessions. Transmitting unique id while logging-in identifies 
    /// existed profile with that id on the server side. Failing to have id generates new id for new user and new profile on the server. 
    /// </summary>
    public string UserID{ get; set; }
    
    /// <summary>
    /// In-game user name
    /// </summary>
    public string UserName { get; set; }
    
    /// <summary>
    /// Facebook-retrieved id
    /// </summary>
    public string FacebookId { get; set; }

    /// <summary>
    /// DateTime of last modification
    /// </summary>
    public DateTime UpdatedAt { get; set; }
    
    /// <summary>
    /// User profile data file sent by user
    /// </summary>
    public byte[] DBFileData { get; set; }
    
    #region IDataStorageSerializable implementation

    /// <summary>
    /// UpdatedAt is only read, never sent; it comes back from the server.
    /// </summary>
    public IDictionary<string, object> Serialize()
    {
        IDictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("userId", UserID);
        parameters.Add("userName", UserName);
        parameters.Add("facebookId", FacebookId);
        parameters.Add("dbFile", DBFileData);

        return parameters;
    }

    public void Deserialize(IDictionary<string, object> sourceObject)
    {
        if (sourceObject == null)
        {
            // The message string ends up as the parameter name, not as the exception message.
            throw new ArgumentNullException("sourceObject is null");
        }

        object val;

        // When userId is absent the current UserID is kept rather than being cleared.
        if (sourceObject.TryGetValue("userId", out val))
        {
            UserID = (string) val;
        }

        UserName = sourceObject.ContainsKey("userName") ? (string)sourceObject["userName"] : string.Empty;
        FacebookId = sourceObject.ContainsKey("facebookId") ? (string)sourceObject["facebookId"] : string.Empty;
        // The direct cast requires the stored value to already be a DateTime; any other type
        // throws.
        UpdatedAt = sourceObject.ContainsKey("updatedAt") ? (DateTime)sourceObject["updatedAt"] : DateTime.MinValue;
        DBFileData = null;

        object data;
        if (sourceObject.TryGetValue("dbFile", out data))
        {
            DBFileData = (byte[])data;
        }
    }

    #endregion
}
