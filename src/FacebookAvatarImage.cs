using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's Facebook avatar with the premium frame. The address is kept; nothing is downloaded
/// here, so the image shows a blank placeholder.
/// </summary>
public class FacebookAvatarImage : MonoBehaviour
{
    [SerializeField]
    private Image m_avatarImage;

    [SerializeField]
    private GameObject m_premiumFrame;

    public string AvatarURL { get; private set; }

    public void SetFacebookAvatarURL(string url, bool isPremiumAccount)
    {
        AvatarURL = url;
        SetPremiumAccountStatus(isPremiumAccount);
    }

    public void ShowAvatar()
    {
        m_avatarImage.sprite = null;
        m_avatarImage.color = Color.white;
    }

    public void SetPremiumAccountStatus(bool isPremiumAccount)
    {
        m_premiumFrame.SetActive(isPremiumAccount);
    }
}
