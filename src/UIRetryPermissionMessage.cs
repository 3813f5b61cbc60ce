/*
 * Retry dialog for a permission request: the retry button runs a stored callback once, while
 * closing the dialog quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIRetryPermissionMessage : UIModalMessage
{
	#region fields

	[SerializeField]
	private Text m_textLabel;

	private Action m_onRetryButtonClick;

	#endregion

	#region public methods

	public static UIRetryPermissionMessage Show(string text, Action onRetryButtonClickCallback)
	{
		UIRetryPermissionMessage messageBox = (UIRetryPermissionMessage)UIModalMessage.Show("RetryPermissionMessage");
		messageBox.Init(text, onRetryButtonClickCallback);
		return messageBox;
	}

	public void Init(string text, Action onRetryButtonClickCallback)
	{
		m_textLabel.text = text;
		m_onRetryButtonClick = onRetryButtonClickCallback;
	}

	public void OnRetryButtonClick()
	{
		m_onRetryButtonClick.SafeInvoke();
		// Cleared so a second click cannot rerun the retry, and the base close is used so the quit
		// in the override is not reached.
		m_onRetryButtonClick = null;
		base.OnCloseButtonClick();
	}

	public override void OnCloseButtonClick()
	{
		base.OnCloseButtonClick();

		Application.Quit();
	}

	#endregion
}
