/*
 * Extends the base profile's dictionary form with a level and the last room id. Serialize adds
 * both keys to the base result, and Deserialize reads them after the base fields, defaulting to 0
 * and null when a key is absent.
 */
#region Usings
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;
#endregion

/// <summary>
/// User profile for Knights proto project. Extended UserProfile class with additional properties.
/// </summary>
public class KnightsUserProfile : UserProfile
{
	private String lastRoomId;
	private Int32 level;
	private String wearedItems;

	public String WearedItems
	{
		set { wearedItems = value; }
		get { return wearedItems; }
	}

	public String LastRoomId
	{
		set { lastRoomId = value; }
		get { return lastRoomId; }
	}

	public Int32 Level
	{
		set { level = value;}
		get { return level;}
	}

	public override void Deserialize(IDictionary<String, Object> sourceObject)
	{
		base.Deserialize(sourceObject);

		// Convert.ToInt32 accepts any boxed numeric value, such as a long from parsed data.
		Level = sourceObject.ContainsKey("level") ? Convert.ToInt32(sourceObject["level"]) : 0;
		LastRoomId = sourceObject.ContainsKey("lastRoomId") ? Convert.ToString(sourceObject["lastRoomId"]) : null;
	}

	public override IDictionary<String, Object> Serialize()
	{
		IDictionary<String, Object> parameters = base.Serialize();

		parameters.Add("level", Level);
		parameters.Add("lastRoomId", LastRoomId);

		return parameters;
	}
}
