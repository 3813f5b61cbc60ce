using System;
using UnityEngine;

/// <summary>
/// The root of a window (Resources/Windows/&lt;Name&gt;.json): names its controller's type and holds its view.
/// </summary>
public class IWUIWindow : MonoBehaviour
{
    [SerializeField]
    private string m_controllerType = string.Empty;

    public IWWindowController Controller { get; private set; }

    public IWUIWindowView View
    {
        get { return GetComponentInChildren<IWUIWindowView>(true); }
    }

    public void Open()
    {
        if (!string.IsNullOrEmpty(m_controllerType))
        {
            Controller = (IWWindowController)Activator.CreateInstance(Type.GetType(m_controllerType));
            Controller.ShowWindow(this, Controller.CreateModel());
        }
    }
}
