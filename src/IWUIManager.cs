/*
 * Instantiates window prefabs loaded by name and keeps them in an open list; closing a window
 * removes it from the list and lets its controller react before the object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens windows by name from Resources/Windows/ and closes them.
/// </summary>
public class IWUIManager : SingletonGameObject<IWUIManager>
{
    private const string m_windowsPath = "Windows/";

    private readonly List<IWUIWindow> m_openWindows = new List<IWUIWindow>();

    public IWUIWindow ShowWindow(string windowName)
    {
        IWUIWindow window = Instantiate(Resources.Load<IWUIWindow>(m_windowsPath + windowName));
        // The clone is renamed to the plain window name so that CloseWindow(string) can find it by
        // that name.
        window.name = windowName;
        window.transform.SetParent(transform);
        m_openWindows.Add(window);
        window.Open();
        return window;
    }

    public void CloseWindow(string windowName)
    {
        // FindLast closes the most recently opened window when several share a name.
        IWUIWindow window = m_openWindows.FindLast(w => w.name == windowName);
        if (window != null)
        {
            CloseWindow(window);
        }
    }

    public void CloseWindow(IWUIWindow window)
    {
        m_openWindows.Remove(window);
        if (window.Controller != null)
        {
            window.Controller.CloseWindow(window);
        }
        Destroy(window.gameObject);
    }
}
