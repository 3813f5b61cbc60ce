/*
 * A single leaderboard entry, converted to and from a string-keyed dictionary. Serialize and
 * Deserialize use the same four keys, and any key missing on input falls back to the constructor's
 * defaults.
 */
using System;
using System.Collections.Generic;

public class LeaderboardDataObject : IDataStorageSerializable
{
    public LeaderboardDataObject()
    {
        UserID = string.Empty;
        UserName = string.Empty;
        FacebookId = string.Empty;
        // float.MinValue marks an entry without a score and lies below every real score value.
        Score = float.MinValue;
    }

    public string UserID { get; set; }

    public string UserName { get; set; }

    public string FacebookId { get; set; }

    public float Score { get; set; }

    public IDictionary<string, object> Serialize()
    {
        IDictionary<string, object> serializedData = new Dictionary<string, object>();

        serializedData.Add("userId", UserID);
        serializedData.Add("userName", UserName);
        serializedData.Add("facebookId", FacebookId);
        serializedData.Add("score", Score);

        return serializedData;
    }

    public void Deserialize(IDictionary<string, object> sourceObject)
    {
        if (sourceObject == null)
        {
            throw new ArgumentNullException("sourceObject is null");
        }

        UserID = sourceObject.ContainsKey("userId") ? (string) sourceObject["userId"] : string.Empty;
        UserName = sourceObject.ContainsKey("userName") ? (string) sourceObject["userName"] : string.Empty;
        FacebookId = sourceObject.ContainsKey("facebookId") ? (string) sourceObject["facebookId"] : string.Empty;
        // Each cast unboxes, so the score must be stored as a boxed float and the other values as
        // strings; a boxed double, for instance, throws InvalidCastException.
        Score = sourceObject.ContainsKey("score") ? (float) sourceObject["score"] : float.MinValue;
    }
}
