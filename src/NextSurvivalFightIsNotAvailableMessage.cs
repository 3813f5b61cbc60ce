using UnityEngine;

/// <summary>
/// Tells that the next survival fight is not yet available (a non-premium account waits 180 s after the last one).
/// </summary>
public class NextSurvivalFightIsNotAvailableMessage : UIModalMessage
{
	public static void ShowMessage()
	{
		UIModalMessage.Show("NextSurvivalFightIsNotAvailableMessage");
	}
}
