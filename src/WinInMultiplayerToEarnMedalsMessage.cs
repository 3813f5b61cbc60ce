/*
 * Panel whose OK button calls the profile stats panel's back-button handler.
 */
using UnityEngine;

public class WinInMultiplayerToEarnMedalsMessage : UIPanelBase
{
	#region interface callbacks

	public void OnOkButtonClick()
	{
		UIController.runtime.OnProfileStatsPanelBackButtonClick();
	}

	#endregion
}
