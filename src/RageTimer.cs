using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cooldown of an ability button: not ready for CooldownTime seconds after StartCount.
/// </summary>
public class RageTimer : MonoBehaviour
{
    [SerializeField]
    private Image m_coloredImage;

    private float m_timeLeft;

    public float CooldownTime { get; set; }

    public bool IsReady
    {
        get { return m_timeLeft <= 0; }
    }

    public void StartCount()
    {
        m_timeLeft = CooldownTime;
    }

    /// <summary>
    /// The colored image shows over the grey button while it is enabled.
    /// </summary>
    public void EnableColoredImage(bool enabled)
    {
        m_coloredImage.gameObject.SetActive(enabled);
    }

    private void Update()
    {
        if (m_timeLeft > 0)
        {
            m_timeLeft -= Time.deltaTime;
        }
    }
}
