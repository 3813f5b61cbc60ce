#region Usings
using System;
using UnityEngine;
using Object = System.Object;
#endregion

/// <summary>
/// Factory for producing KnightsUserProfile
/// </summary>
public class KnightsUserProfileFactory : IUserProfileFactory
{
	#region IUserProfileFactory implementation
	
	/// <summary>
	/// Retrieving KnightsUserProfile reference
	/// </summary>
	//------------------------------------------------------
	public UserProfile GetProfile()
	{
		return new KnightsUserProfile();
	}
	#endregion
}
