using UnityEngine;

/// <summary>
/// A window's view: receives the model that the window's controller created.
/// </summary>
public class IWUIWindowView : MonoBehaviour
{
    public IWWindowModel Model { get; internal set; }

    public virtual void OnModelCreated(IWWindowModel model)
    {
    }

    public virtual void InitView(IWWindowModel model)
    {
    }

    public virtual void UpdateView(IWWindowModel model)
    {
    }
}
