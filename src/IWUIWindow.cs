using UnityEngine;

/// <summary>
/// The root of a window (Resources/Windows/&lt;Name&gt;.json): holds its controller beside it and its view.
/// </summary>
public class IWUIWindow : MonoBehaviour
{
    public IWWindowController Controller
    {
        get { return GetComponent<IWWindowController>(); }
    }

    public IWUIWindowView View
    {
        get { return GetComponentInChildren<IWUIWindowView>(true); }
    }

    public void Open()
    {
        if (Controller != null)
        {
            Controller.ShowWindow(this, Controller.CreateModel());
        }
    }
}
