/*
 * Reward dialog: Init sets the message, shows only the non-zero reward rows with amounts formatted
 * by GetConvertedPriceString, and stores a callback for the reward button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIRewardMessage : UIModalMessage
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

	[SerializeField]
	private Text m_messageLabel;


	private Action m_onGetRewardButtonClickCallback;

	#endregion
	#region public methods
	
	public void Init(string message, int silverReward, int goldReward, int medalsReward, Action onGetRewardButtonClickCallback = null)
	{
		m_messageLabel.text = message;

		m_silverPrizeDummy.SetActive(silverReward != 0);
		m_goldPrizeDummy.SetActive(goldReward != 0);
		m_medalsPrizeDummy.SetActive(medalsReward != 0);

		m_silverPrizeLabel.text = silverReward.GetConvertedPriceString();
		m_goldPrizeLabel.text = goldReward.GetConvertedPriceString();
		m_medalsPrizeLabel.text = medalsReward.GetConvertedPriceString();

		// May be null, since the callback parameter defaults to null.
		m_onGetRewardButtonClickCallback = onGetRewardButtonClickCallback;
	}

	#endregion
	#region interface callbacks

	public void OnGetRewardButtonClick()
	{
		// The dialog is not closed here; after the callback the profile stats are refreshed if a
		// stats controller exists, so granted currency shows at once.
		m_onGetRewardButtonClickCallback.SafeInvoke();

		if (UIProfileStatsController.runtime != null)
		{
			UIProfileStatsController.runtime.UpdateStats();
		}
	}

	#endregion
}
