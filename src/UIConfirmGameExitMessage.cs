using UnityEngine;

/// <summary>
/// класс реализует диалоговое окно с подтверждением выхода из игры.
/// один из демо-вариантов реализации диалоговых окон.
/// </summary>
public class UIConfirmGameExitMessage : UIModalMessage
{
	#region interface callbacks

	/// <summary>
	/// Quits the application. In the Unity editor this call does nothing.
	/// </summary>
	public void OnYesButtonClick()
	{
		Application.Quit();
	}

	#endregion
}
