using UnityEngine;

/// <summary>
/// The interface of the fight scene.
/// </summary>
public class GameplayInterface : MonoBehaviour
{
    public PanelToggle if_panelToggle;
}
