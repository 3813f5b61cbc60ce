using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The back button: a stack of callbacks, the last added runs first. The device back key (Escape) and the
/// profile-stats panel's back button both press it; with nothing on the stack the device key opens the pause view.
/// </summary>
public class UIControllerBase : MonoBehaviour
{
    public static UIControllerBase runtime;

    private readonly List<Action> m_backButtonCallbacks = new List<Action>();

    public bool BackButtonBlocked { get; set; }

    public PauseView PauseView { get; set; }

    protected virtual void Awake()
    {
        runtime = this;
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !BackButtonBlocked)
        {
            if (m_backButtonCallbacks.Count > 0)
            {
                OnProfileStatsPanelBackButtonClick();
            }
            else if (PauseView != null)
            {
                PauseView.Show();
            }
        }
    }

    public void AddBackButtonCallback(Action callback)
    {
        m_backButtonCallbacks.Add(callback);
        OnBackButtonCallbacksChanged(m_backButtonCallbacks.Count);
    }

    public void PopCallbackWithoutInvoke()
    {
        if (m_backButtonCallbacks.Count > 0)
        {
            m_backButtonCallbacks.RemoveAt(m_backButtonCallbacks.Count - 1);
            OnBackButtonCallbacksChanged(m_backButtonCallbacks.Count);
        }
    }

    public void OnProfileStatsPanelBackButtonClick()
    {
        if (m_backButtonCallbacks.Count > 0)
        {
            Action callback = m_backButtonCallbacks[m_backButtonCallbacks.Count - 1];
            PopCallbackWithoutInvoke();
            callback.SafeInvoke();
        }
    }

    protected virtual void OnBackButtonCallbacksChanged(int count)
    {
    }
}
