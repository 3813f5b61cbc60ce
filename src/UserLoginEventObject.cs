using System.Collections.Generic;
using System;

/// <summary>
/// Client side representation of User login event
/// </summary>
public class UserLoginEventObject : IDataStorageSerializable
{
    /// <summary>
    /// Defaults are chosen so that a new object serializes with no null name or id.
    /// </summary>
    public UserLoginEventObject()
    {
        UserID = string.Empty;
        UserName = string.Empty;
        DeviceLoginDate = DateTime.MinValue;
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
    /// Date of login on the device
    /// </summary>
    public DateTime DeviceLoginDate { get; set; }
    
    #region IDataStorageSerializable implementation

    public IDictionary<string, object> Serialize()
    {
        IDictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("userId", UserID);
        parameters.Add("userName", UserName);
        parameters.Add("deviceLoginDate", DeviceLoginDate);

        return parameters;
    }

    public void Deserialize(IDictionary<string, object> sourceObject)
    {
        if (sourceObject == null)
        {
            throw new ArgumentNullException("sourceObject is null");
        }

        // Unlike the constructor default, a missing userId gives null here, not empty.
        UserID = sourceObject.ContainsKey("userId") ?  (string)sourceObject["userId"] : null;
        UserName = sourceObject.ContainsKey("userName") ? (string)sourceObject["userName"] : string.Empty;
        // Absent dates become DateTime.MinValue, the same value the constructor uses.
        DeviceLoginDate = sourceObject.ContainsKey("deviceLoginDate") ? (DateTime)sourceObject["deviceLoginDate"] : DateTime.MinValue;
    }

    #endregion
}
