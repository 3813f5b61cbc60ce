/*
 * Renders one daily task: a localized description, prize amounts per reward type, a progress bar,
 * and either a reward label or a claim button. SetInfo must run before a claim.
 * OnGetRewardButtonClick finishes the stored task through DailyTasksController and then raises
 * EventRewardTaken so the owning list can remove this element.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyTasksListElement : MonoBehaviour
{
    public Action<UIDailyTasksListElement> EventRewardTaken;

    [SerializeField]
    private Text m_description;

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
    private Slider m_progressBar;

    [SerializeField]
    private Text m_progressText;

    [SerializeField]
    private Button m_getRewardButton;

    [SerializeField]
    private GameObject m_rewardLabelDummy;

    private DailyTask m_task;

    public void SetInfo(DailyTask task)
    {
        m_task = task;

        // The localizer key is 'Description' followed by the task id, so id 7 gives
        // 'Description7'.
        m_description.GetComponent<DynamicTextLocalizer>().SetValues("Description" + m_task.TaskId);

        // All prizes are hidden first; only reward types present are shown, other keys are ignored.
        m_silverPrizeDummy.SetActive(false);
        m_goldPrizeDummy.SetActive(false);
        m_medalsPrizeDummy.SetActive(false);
        // Each reward label shows its amount formatted by StringUtils.GetConvertedPriceString.
        foreach (var reward in m_task.Rewards)
        {
            switch (reward.Key)
            {
                case RewardType.Silver:
                    m_silverPrizeDummy.SetActive(true);
                    m_silverPrizeLabel.text = StringUtils.GetConvertedPriceString(reward.Value);
                    break;
                case RewardType.Gold:
                    m_goldPrizeDummy.SetActive(true);
                    m_goldPrizeLabel.text = StringUtils.GetConvertedPriceString(reward.Value);
                    break;
                case RewardType.Medals:
                    m_medalsPrizeDummy.SetActive(true);
                    m_medalsPrizeLabel.text = StringUtils.GetConvertedPriceString(reward.Value);
                    break;
            }
        }

        SetProgressBarValue(m_task.GetProgress());
        m_progressText.text = m_task.GetProgressText();

        // Completed tasks show the claim button and hide the reward label; incomplete ones do the
        // reverse.
        m_rewardLabelDummy.SetActive(!m_task.IsCompleted());
        m_getRewardButton.gameObject.SetActive(m_task.IsCompleted());
    }

    void SetProgressBarValue(float value)
    {
        // Values of 0.05 or less hide the fill entirely, so a nearly empty bar shows no fill at
        // all.
        m_progressBar.fillRect.gameObject.SetActive(value > 0.05);
        m_progressBar.value = value;
    }

    public void OnGetRewardButtonClick()
    {
        // The task is finished before listeners are notified, so the panel removes this element
        // only after the controller call.
        SingletonGameObject<DailyTasksController>.Instance.FinishTask(m_task);
        EventRewardTaken.SafeInvoke(this);
    }
}
