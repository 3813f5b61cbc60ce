/*
 * Cross-promotion dialog that opens a store page for another app and destroys itself whenever it
 * is closed.
 */
using UnityEngine;
using System;

public class UICrossPromoMessage : UIModalMessage
{
	#region fields

	[SerializeField]
	private CrossPromoMessageType m_crossPromoMessageType;

	[SerializeField]
	private string m_appStoreLink = string.Empty;

	[SerializeField]
	private string m_googlePlayLink = string.Empty;

	#endregion
	#region events

	public Action<UICrossPromoMessage> EventPlayNowButtonClicked;

	#endregion

	#region public methods

	public CrossPromoMessageType CrossPromoMessageType
	{
		get
		{
			return m_crossPromoMessageType;
		}
	}

	public override void OnCloseButtonClick()
	{
		base.OnCloseButtonClick();

		Destroy(this.gameObject);
	}
	#endregion
	#region interface callbacks

	public void OnPlayNowButtonClick()
	{
		// iPhone builds open the App Store link, and every other platform gets the Google Play
		// link.
		Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? m_appStoreLink : m_googlePlayLink);

		EventPlayNowButtonClicked.SafeInvoke(this);
		// Goes through the override, so the dialog is destroyed after the event fires.
		OnCloseButtonClick();
	}

	#endregion
}
