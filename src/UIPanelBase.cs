using UnityEngine;

/// <summary>
/// A panel of the UI: shown and hidden by activating its object.
/// </summary>
public class UIPanelBase : MonoBehaviour
{
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
}
