/*
 * Displays one fighter's health as a slider fraction of a maximum, along with a name and avatar.
 * Init sets the maximum and fills the bar, and SetHealth divides by that maximum. Every value
 * passes through SetLifeBarValue, which clamps it to 0..1 and recolors the fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class LifeBarView : MonoBehaviour
{
    [SerializeField]
    private Slider lifeBar;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Slider energyBar;
    [SerializeField]
    private Text m_nameLabel;
    [SerializeField]
    private FacebookAvatarImage m_avatar;

    /// <summary>
    /// Used until Init is called.
    /// </summary>
    private float maxHealth = 100f;

    public float MaxHealth
    {
        get { return maxHealth; }
    }

    public void Init(float maxhealth)
    {
        maxHealth = maxhealth;
        SetLifeBarValue(1);
        
    }

    public float CurrentHealth
    {
        // Reconstructed from the slider, so a value of 0.25 with a maximum of 200 gives 50.
        get { return lifeBar.value * maxHealth; }
    }

    public void SetHealth(float health)
    {
        // Non-positive health gives 0; for example, 50 of 100 gives 0.5, while 150 of 100 is later
        // clamped to 1.
        float fraction = 0;
        if (health > 0)
        {
            fraction = health / MaxHealth;
        }

        if (fraction <= 0)
            fraction = 0;

        SetLifeBarValue(fraction);
        DamageEffect(lifeBar);
    }
    
    public void SetHealthByPercentage(float percents)
    {
        SetLifeBarValue(percents);
        DamageEffect(lifeBar);
    }
    
    public void SetLifeBarToFullZero()
    {
        SetLifeBarValue(0f);
        // Hides the fill so no sliver remains at zero; SetLifeBarValue re-shows it only above 0.1.
        lifeBar.fillRect.gameObject.SetActive(false);
    }
    
    public void SetFighterInfo(string name, string facebookAvatarURL, bool isPremiumAccount)
    {
    	m_nameLabel.text = name;
        m_avatar.SetFacebookAvatarURL(facebookAvatarURL, isPremiumAccount);
        m_avatar.ShowAvatar();
    }
	

    private void SetLifeBarValue(float value)
    {
        value = Mathf.Clamp01(value);
        lifeBar.value = value;
        // The fill is only switched on here, never off, so after SetLifeBarToFullZero it stays
        // hidden until the value exceeds 0.1.
        if(value > 0.1f)
        {
            lifeBar.fillRect.gameObject.SetActive(true);
        }
    }

    void DamageEffect(Slider slider)
    {
        Image img = slider.fillRect.gameObject.GetComponent<Image>();
        // Color runs from red at 0 to green at 1, and 0.5 gives the midpoint mix.
        img.color = Color.Lerp(Color.red, Color.green, slider.value);
    }
}
