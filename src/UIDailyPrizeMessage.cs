/*
 * Daily prize dialog: Init shows only the prize rows with non-zero amounts and stores a callback,
 * which runs when the reward button is pressed or the dialog is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIDailyPrizeMessage : UIModalMessage
{
	#region fields

	[SerializeField]
	private GameObject m_silverPrizeDummy;

	[SerializeField]
	private GameObject m_goldPrizeDummy;

	[SerializeField]
	private GameObject m_medalsPrizeDummy;

	[SerializeField]
	private Text m_silverPrizeLabel;

	[SerializeField]
	private Text m_goldPrizeLabel;

	[SerializeField]
	private Text m_medalsPrizeLabel;

	private Action m_onGetRewardButtonClickCallback;

	#endregion

	public void Init(int silverPrize, int goldPrize, int medalsPrize, Action onGetRewardButtonClickCallback)
	{
		m_silverPrizeDummy.SetActive(silverPrize != 0);
		m_goldPrizeDummy.SetActive(goldPrize != 0);
		m_medalsPrizeDummy.SetActive(medalsPrize != 0);

		// Labels are filled even for hidden rows, so a silver prize of 0 still sets "+0".
		m_silverPrizeLabel.text = "+" + silverPrize;
		m_goldPrizeLabel.text = "+" + goldPrize;
		m_medalsPrizeLabel.text = "+" + medalsPrize;

		m_onGetRewardButtonClickCallback = onGetRewardButtonClickCallback;
	}

	#region interface callbacks

	public void OnGetRewardButtonClick()
	{
		m_onGetRewardButtonClickCallback.SafeInvoke();
	}

	public override void OnCloseButtonClick()
	{
		// Closing also claims the reward, while the reward button itself does not close the
		// dialog.
		m_onGetRewardButtonClickCallback.SafeInvoke();
		base.OnCloseButtonClick();
	}

	#endregion
}
