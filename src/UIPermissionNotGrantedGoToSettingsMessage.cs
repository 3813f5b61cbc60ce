/*
 * Permission-denied dialog offering to open settings, plus either a quit button or a close button.
 * Show loads the prefab, and Init sets the text, stores both callbacks and picks which button is
 * visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPermissionNotGrantedGoToSettingsMessage : UIModalMessage
{
	#region fields

	[SerializeField]
	private Text m_textLabel;

	[SerializeField]
	private GameObject m_applicationQuitButton;

	[SerializeField]
	private GameObject m_closeButton;

	private Action m_onSettingsButtonClickCallback;
	private Action m_onCloseButtonClickCallback;

	#endregion
	#region public methods

	public static UIPermissionNotGrantedGoToSettingsMessage Show(string text, bool showApplicationQuitButton,  
		Action onSettingsButtonClickCallback, Action onCloseButtonClickCallback = null)
	{
		var messageBox = (UIPermissionNotGrantedGoToSettingsMessage)UIModalMessage.Show("PermissionNotGrantedGoToSettingsMessage");
		messageBox.Init(text, showApplicationQuitButton, onSettingsButtonClickCallback, onCloseButtonClickCallback);
		return messageBox;
	}

	public void Init(string text, bool showApplicationQuitButton, Action onSettingsButtonClickCallback, Action onCloseButtonClickCallback)
	{
		m_textLabel.text = text;
		m_onSettingsButtonClickCallback = onSettingsButtonClickCallback;
		m_onCloseButtonClickCallback = onCloseButtonClickCallback;

		// Exactly one of the two buttons is active: quit when showApplicationQuitButton is true,
		// close otherwise.
		m_applicationQuitButton.SetActive(showApplicationQuitButton);
		m_closeButton.SetActive(!showApplicationQuitButton);
	}

	#endregion
	#region interface callbacks

	public void OnSettingsButtonClick()
	{
		// Calls the base close, not the override, so the close callback is skipped when settings
		// is chosen.
		base.OnCloseButtonClick();
		m_onSettingsButtonClickCallback.SafeInvoke();
		m_onSettingsButtonClickCallback = null;
	}

	public override void OnCloseButtonClick()
	{
		m_onCloseButtonClickCallback.SafeInvoke();
		m_onCloseButtonClickCallback = null;
		base.OnCloseButtonClick();
	}

	public void OnApplicationQuitButtonClick()
	{
		// Quitting reports the close click but never runs the close callback.
		base.OnCloseButtonClick();

		Application.Quit();
	}

	#endregion
}
