/*
 * Explanation dialog created through the static Show, which loads the prefab, sets its text and
 * stores an OK callback that runs on close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFirstPermissionExplainMessage : UIModalMessage
{
	#region fields

	[SerializeField]
	private Text m_textLabel;

	private Action m_onOkButtonClick;

	#endregion
	#region public methods

	public static UIFirstPermissionExplainMessage Show(string text, Action onOkButtonClickCallback)
	{
		UIFirstPermissionExplainMessage messageBox = (UIFirstPermissionExplainMessage)UIModalMessage.Show("FirstPermissionExplainMessage");
		messageBox.Init(text, onOkButtonClickCallback);
		return messageBox;
	}

	public void Init(string text, Action onOkButtonClickCallback)
	{
		m_textLabel.text = text;
		m_onOkButtonClick = onOkButtonClickCallback;
	}

	public override void OnCloseButtonClick()
	{
		m_onOkButtonClick.SafeInvoke();
		// Cleared after use so a repeated close click cannot run the callback twice.
		m_onOkButtonClick = null;
		base.OnCloseButtonClick();
	}

	#endregion
}
