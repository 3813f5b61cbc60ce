using UnityEngine;

/// <summary>
/// Shows its panel while value is true.
/// </summary>
public class PanelToggle : MonoBehaviour
{
    public GameObject panel;

    public bool value
    {
        get { return panel.activeSelf; }
        set { panel.SetActive(value); }
    }
}
