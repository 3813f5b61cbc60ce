#region Usings
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;
#endregion

/// <summary>
/// Represents user profile object for storing and syncing data
/// </summary>
public class UserProfile : IDataStorageSerializable
{
	private String uid;

	public String Uid
	{
		set{ uid = value; }
		get { return uid; }
	}

	/// <summary>
	/// Serializing user profile to IDictionary
	/// </summary>
	//------------------------------------------------------
	public virtual IDictionary<String, Object> Serialize()
	{
		var parameters = new Dictionary<String, Object>();

		parameters.Add("uid", Uid);

		return parameters;
	}

	/// <summary>
	/// Deserializing user profile from IDictionary
	/// </summary>
	//------------------------------------------------------
	public virtual void Deserialize(IDictionary<String, Object> sourceObject)
	{
		// Null input is ignored, unlike the records that throw on it, so subclasses keep going
		// after base.Deserialize.
		if (sourceObject == null) { return; }

		// Convert.ToString accepts any stored type, where the other records need an exact cast.
		Uid = sourceObject.ContainsKey("uid") ? Convert.ToString(sourceObject["uid"]) : null;
	}
}
