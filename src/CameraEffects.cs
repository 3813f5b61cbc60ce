using UnityEngine;

/// <summary>
/// Effects of the fight camera; the blur lies over the scene while a menu is shown.
/// </summary>
public class CameraEffects : MonoBehaviour
{
    public static CameraEffects Instance;

    private bool m_blurEnabled;

    public bool BlurEnabled
    {
        get { return m_blurEnabled; }
        set
        {
            m_blurEnabled = value;
            Debug.Log("Blur " + (value ? "on" : "off"));
        }
    }

    private void Awake()
    {
        Instance = this;
    }
}
