#region Usings
using System;
using System.Collections.Generic;
using UnityEngine;
#endregion

/// <summary>
/// PvP Object for interacting with network service
/// </summary>
public class UserPvPDataObject : IDataStorageSerializable
{
    /// <summary>
    /// Rating starts at float.MinValue, which marks that no rating has been loaded yet.
    /// </summary>
    public UserPvPDataObject()
    {
        UserID = string.Empty;
        UserName = string.Empty;
        Rating = float.MinValue;
        FacebookId = string.Empty;
        IsPremiumAccount = false;
        Equipment = new Dictionary<ItemType, string>();
    }

    #region Public properties

    /// <summary>
    /// User id - unique string that identifies user accross all game sessions. Transmitting unique id while logging-in identifies 
    /// existed profile with that id on the server side. Failing to have id generates new id for new user and new profile on the server. 
    /// </summary>
    public string UserID { get; set; }

    /// <summary>
    /// In-game user name
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// User PvP-rating
    /// </summary>
    public float Rating { get; set; }

    /// <summary>
    /// Facebook-retrieved id
    /// </summary>
    public string FacebookId { get; set; }

    /// <summary>
    /// Premium account marker
    /// </summary>
    public bool IsPremiumAccount { get; set; }

    /// <summary>
    /// Dictionary of show-wear items
    /// </summary>
    public Dictionary<ItemType, string> Equipment { get; set; }

    #endregion

    #region IDataStorageSerializable implementation

    public IDictionary<string, object> Serialize()
    {
        IDictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("userId", UserID);
        parameters.Add("userName", UserName);
        parameters.Add("rating", Rating);
        // The key is spelt "facebookID" here, while ProfileDBObject uses "facebookId"; Deserialize
        // reads the same spelling.
        parameters.Add("facebookID", FacebookId);
        parameters.Add("isPremiumAccount", IsPremiumAccount);

        var equipmentJSONObject = new JSONObject(JSONObject.Type.OBJECT);

        foreach (var equipmentEntry in Equipment)
        {
            // Enum names become the keys, so Deserialize can parse them back, ignoring case.
            equipmentJSONObject.AddField(equipmentEntry.Key.ToString(), equipmentEntry.Value);
        }

        // Equipment is sent as a JSON string and not as a nested dictionary.
        parameters.Add("equipment", equipmentJSONObject.ToString());

        return parameters;
    }

    public void Deserialize(IDictionary<string, object> sourceObject)
    {
        if (sourceObject == null)
        {
            throw new ArgumentNullException("sourceObject is null");
        }

        object val;

        if (sourceObject.TryGetValue("userId", out val))
        {
            UserID = (string) val;
        }

        UserName = sourceObject.ContainsKey("userName") ? (String)sourceObject["userName"] : string.Empty;
        
        object tempRating;
        if (sourceObject.TryGetValue("rating", out tempRating))
        {
            // If the float is whole and its fractional part is 0, the value comes back as a long.
            Rating = tempRating.GetType().Equals(typeof (long)) ? (long) tempRating : (float) (double) tempRating;
        }
        
        FacebookId = sourceObject.ContainsKey("facebookID") ? (String)sourceObject["facebookID"] : string.Empty;
        IsPremiumAccount = sourceObject.ContainsKey("isPremiumAccount") ? (bool)sourceObject["isPremiumAccount"] : false;

        Equipment.Clear();
        if (sourceObject.ContainsKey("equipment"))
        {
            var equipmentJSONObject = new JSONObject((string) sourceObject["equipment"]);

            foreach (var equipmentEntry in equipmentJSONObject.keys)
            {
                var itemType = (ItemType)Enum.Parse(typeof(ItemType), equipmentEntry, true);
                // ToString of a string value keeps its JSON quotes, so they are removed to get the
                // bare item id.
                var itemId = equipmentJSONObject[equipmentEntry].ToString().Replace("\"", string.Empty);

                // Add throws if two keys parse to the same ItemType, for example ones differing
                // only by case.
                Equipment.Add(itemType, itemId);
            }
        }
    } 

    #endregion
}
