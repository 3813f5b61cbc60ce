using UnityEngine;

/// <summary>
/// A window's controller, a component of the window, so that its buttons' clicks reach it: creates the
/// window's model and hands it to the window's view.
/// </summary>
public class IWWindowController : MonoBehaviour
{
    public IWWindowModel Model { get; private set; }

    public IWUIWindow Window { get; private set; }

    public virtual IWWindowModel CreateModel()
    {
        return new IWWindowModel();
    }

    public virtual void ShowWindow(IWUIWindow window, IWWindowModel windowModel)
    {
        Window = window;
        Model = windowModel;

        IWUIWindowView view = window.View;
        if (view != null)
        {
            view.Model = windowModel;
            view.OnModelCreated(windowModel);
            view.InitView(windowModel);
        }
    }

    public virtual void UpdateWindow(IWUIWindow window)
    {
        IWUIWindowView view = window.View;
        if (view != null)
        {
            view.UpdateView(Model);
        }
    }

    public virtual void CloseWindow(IWUIWindow window)
    {
    }
}
