/*
 * Builds a scrollable list of daily tasks each time the panel is shown and destroys it on hide.
 * Tasks arrive asynchronously from DailyTasksController behind a loading window, and each becomes
 * a UIDailyTasksListElement whose reward event removes it from the list. When one task or none
 * remains and the controller allows it, an extra element offers another task for watching an ad,
 * after which the whole list is rebuilt. Two placeholder objects show either the list or an empty
 * message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyTasksPanel : UIPanelBase
{
    #region Headers and Tooltips

    [SerializeField]
    private GameObject m_listElementPrototype;

    [SerializeField]
	private GameObject m_addTaskForAdElementPrototype;

    [SerializeField]
    private GameObject m_tasksListIsEmptyDummy;

    [SerializeField]
    private GameObject m_tasksListIsNotEmptyDummy;

    [SerializeField]
    private Text m_tasksListIsEmptyMessageLabel;

    [SerializeField]
    private ScrollRect m_scrollList;

    #endregion

    /// <summary>
    /// Elements currently in the scroll content, tracked so they can be unsubscribed and destroyed.
    /// </summary>
    private List<UIDailyTasksListElement> m_scrollListElements = new List<UIDailyTasksListElement>();
    /// <summary>
    /// At most one ad element exists at a time; this is null when there is none.
    /// </summary>
    private UIAddDailyTaskForAdElement m_addTaskForAdElement;
	
	public override void Show()
    {
        base.Show();

        FillTasksList();
    }

    public override void Hide()
    {
        // List children are destroyed before the base hide runs.
        ClearTasksList();

        base.Hide();
    }

    void FillTasksList()
    {
        // Both placeholders stay hidden while the request is in flight.
        m_tasksListIsEmptyDummy.SetActive(false);
        m_tasksListIsNotEmptyDummy.SetActive(false);

        IWUIManager.Instance.ShowWindow("LoadingWindow");
        SingletonGameObject<DailyTasksController>.Instance.GetCurrentDailyTasksList(delegate(List<DailyTask> tasks) {
            IWUIManager.Instance.CloseWindow("LoadingWindow");

            tasks.Sort((x, y) =>
                {
                    // bool orders true above false, so swapping x and y puts completed tasks
                    // first; ties fall back to ascending TaskId. For example, ids 2 (done), 1
                    // (open) and 3 (done) sort as 2, 3, 1.
                    int cmp = y.IsCompleted().CompareTo(x.IsCompleted());

                    if(cmp != 0)
                        return cmp;

                    return x.TaskId.CompareTo(y.TaskId);
                });

            foreach(var task in tasks)
            {
                var newElementGO = Instantiate(m_listElementPrototype);
                newElementGO.transform.SetParent( m_scrollList.content );
                // SetParent keeps the world transform by default, so the local scale is reset to
                // one under the content.
                newElementGO.transform.localScale = Vector3.one;

                var element = newElementGO.GetComponent<UIDailyTasksListElement>();
                element.SetInfo(task);
                element.EventRewardTaken += OnTaskRewardTaken;

                m_scrollListElements.Add(element);
            }

            // The ad element is created after the task elements, so it becomes the last child.
            if(tasks.Count <= 1 && SingletonGameObject<DailyTasksController>.Instance.IsGeneratingAdditionalTaskAllowed())
            {
                CreateAddTaskForAdElement();
            }

            // The two placeholders are set as opposites, so exactly one of them is active.
            m_tasksListIsNotEmptyDummy.SetActive(tasks.Count != 0 || m_addTaskForAdElement != null);
            m_tasksListIsEmptyDummy.SetActive(tasks.Count == 0 && m_addTaskForAdElement == null);

            UpdateTasksListIsEmptyMessageLabel();

            m_scrollList.normalizedPosition = new Vector2(0.5f, 1);
        }, delegate(string error) {
            IWUIManager.Instance.CloseWindow("LoadingWindow");

            // On error only the empty placeholder is shown, with the same message label.
            m_tasksListIsEmptyDummy.SetActive(true);
            UpdateTasksListIsEmptyMessageLabel();
        });
    }

    void ClearTasksList()
    {
        foreach(var element in m_scrollListElements)
        {
            element.EventRewardTaken -= OnTaskRewardTaken;
            Destroy(element.gameObject);
        }

        m_scrollListElements.Clear();

        RemoveAddTaskForAdElement();
    }

    void CreateAddTaskForAdElement()
    {
        // Keeps at most one ad element: an existing one is logged and removed before a new one is
        // made.
        if(m_addTaskForAdElement != null)
        {
            Debug.LogError("Trying to create AddTaskForAdElement while such element is already created");
            RemoveAddTaskForAdElement();
        }

        var newElementGO = Instantiate(m_addTaskForAdElementPrototype);
        newElementGO.transform.SetParent( m_scrollList.content );
        newElementGO.transform.localScale = Vector3.one;

        m_addTaskForAdElement = newElementGO.GetComponent<UIAddDailyTaskForAdElement>();
        m_addTaskForAdElement.EventClicked += OnAddDailyTaskForAdElementClicked;
    }

    void RemoveAddTaskForAdElement()
    {
        if(m_addTaskForAdElement != null)
        {
            m_addTaskForAdElement.EventClicked -= OnAddDailyTaskForAdElementClicked;
            Destroy(m_addTaskForAdElement.gameObject);
            m_addTaskForAdElement = null;
        }
    }

    void OnTaskRewardTaken(UIDailyTasksListElement taskElement)
    {
        // Destroy takes effect at the end of the frame, but the list entry is removed at once, so
        // the count below is already current.
        Destroy(taskElement.gameObject);
        m_scrollListElements.Remove(taskElement);

        if(m_scrollListElements.Count <= 1 && SingletonGameObject<DailyTasksController>.Instance.IsGeneratingAdditionalTaskAllowed())
        {
            // Recreating the element instead of keeping it places it as the last child again.
            RemoveAddTaskForAdElement();
            CreateAddTaskForAdElement();
        }

        m_tasksListIsNotEmptyDummy.SetActive(m_scrollListElements.Count != 0 || m_addTaskForAdElement != null);
        m_tasksListIsEmptyDummy.SetActive(m_scrollListElements.Count == 0 && m_addTaskForAdElement == null);

        UpdateTasksListIsEmptyMessageLabel();
    }

    void OnAddDailyTaskForAdElementClicked()
    {
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(delegate() {

            IWUIManager.Instance.ShowWindow("LoadingWindow");
            // Requests one extra task; on success the list is cleared and refilled from the
            // controller rather than patched.
            SingletonGameObject<DailyTasksController>.Instance.GenerateAdditionalDailyTasks(1, delegate(List<DailyTask> tasksList) {
                IWUIManager.Instance.CloseWindow("LoadingWindow");

                ClearTasksList();
                FillTasksList();
            }, delegate(string error) {
                IWUIManager.Instance.CloseWindow("LoadingWindow");

                // The error path only rewrites the label and leaves the current list in place.
                UpdateTasksListIsEmptyMessageLabel();
            });

        });
    }

    void UpdateTasksListIsEmptyMessageLabel()
    {
        m_tasksListIsEmptyMessageLabel.text = "No more tasks available. \r\nCome back tomorrow.";
    }
}
