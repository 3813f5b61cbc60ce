/*
 * Animates a GUI counter. Each frame it parses the number in moneyText (the part before any
 * slash), and when that number changes it counts the shown value from the old to the new number
 * over m_counterAnimationLength seconds, spawning a short-lived effect on increases. It also eases
 * the image color back to its starting color. The counting coroutine writes into the same text
 * that is parsed, so m_currentTransitionValue holds its latest write to keep those writes from
 * reading as new changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;

public class GUI_AnimatorController : MonoBehaviour 
{
	private Animator anim;
	public Text moneyText;
	public GameObject GUI_Money_Effect;
    [SerializeField]
    private float m_counterAnimationLength = 1;
	private UnityEngine.UI.Image image;
	private Color BaseColor;

    private int m_previousCounterValue = 0;
    private int m_currentTargetValue = int.MinValue;
    private int m_currentTransitionValue = int.MinValue;
    private GameObject m_increaseEffectObject = null;

    private Coroutine m_currentTransitionCoroutine = null;

	void Start()
	{
		anim = GetComponent<Animator>();
		if(anim)
		{
			// At start the panel is hidden by flipping the hidden state whenever the animator
			// reports it as shown.
			if(!anim.GetBool("isHidden"))
			{
				anim.SetTrigger("ChangeHiddenState");
			}
		}
		image = GetComponent<UnityEngine.UI.Image>();
		BaseColor = image.color;

	    if (moneyText != null && moneyText.text.Any(char.IsDigit))
	    {
	        m_previousCounterValue = m_currentTargetValue = ParseMoneyText();
            m_currentTransitionValue = int.MinValue;
	    }
	}

	void Update()
	{
		if(image != null && image.color != BaseColor)
		{
			// Each frame moves deltaTime*2 of the remaining difference, so the color eases back
			// rather than snapping.
			image.color = Color.Lerp(image.color,BaseColor , Time.deltaTime*2);
		}

		if (moneyText == null || !moneyText.text.Any(char.IsDigit)) return;

		int newValue = ParseMoneyText();

        if (moneyText != null && m_previousCounterValue != newValue && newValue != m_currentTransitionValue)
        {
            // The null check allows one effect at a time; after Destroy at one second, the field
            // compares equal to null again.
            if (m_previousCounterValue < newValue && m_increaseEffectObject == null)
            {
                m_increaseEffectObject = Instantiate(GUI_Money_Effect);
                m_increaseEffectObject.transform.SetParent(this.transform);
                m_increaseEffectObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                Destroy(m_increaseEffectObject, 1f);
                var lastIcon = this.GetComponent<Image>().sprite;
                
                foreach (Transform element in m_increaseEffectObject.transform)
                {
                    var image = element.gameObject.GetComponent<Image>();
                    image.sprite = lastIcon;
                }
            }
            m_currentTargetValue = newValue;
            SetCounterText(m_previousCounterValue);
            // A running count is stopped and the new one starts from the count reached so far,
            // because the coroutine keeps m_previousCounterValue updated.
            if (m_currentTransitionCoroutine != null)
                StopCoroutine(m_currentTransitionCoroutine);
            m_currentTransitionCoroutine = StartCoroutine(ChangeCounterContinously(this.m_previousCounterValue, newValue,
                    m_counterAnimationLength));

        }
	}

    private int ParseMoneyText()
    {
        if (moneyText.text.Contains("/"))
        {
            // For "120/500" this returns 120, and SetCounterText keeps the part from the slash on.
            var valueText = moneyText.text.Substring(0, moneyText.text.IndexOf("/"));
            return int.Parse(valueText);
        }
        else
        {
            return int.Parse(moneyText.text);
        }
    }

    private void SetCounterText(int value)
    {
        if (moneyText.text.Contains("/"))
        {
            var index = moneyText.text.IndexOf("/");
            var currentInfo = moneyText.text.Substring(index, moneyText.text.Length - index);
            moneyText.text = value + currentInfo;
        }
        else
        {
            moneyText.text = value.ToString();
        }
    }

    public void ClearFlag(string flag)
	{
		anim.SetBool(flag , false);
	}
	public void SetDamageColor()
	{
		if(image)
		{

		}
	}

    IEnumerator ChangeCounterContinously(int startCount, int targetCount, float length)
    {
        var finishTime = Time.time + length;
        while (Time.time < finishTime)
        {
            // Progress is elapsed time over length: counting from 100 to 200 over 1 second shows
            // 150 at half a second.
            var currentCount = (int) Mathf.Round(Mathf.Lerp(startCount, targetCount, (length - (finishTime - Time.time)) / length));
            this.m_previousCounterValue = currentCount;
            this.m_currentTransitionValue = currentCount;
            SetCounterText(currentCount);
            yield return null;
        }
        
        // The last write lands exactly on the target, which the loop may not reach before time
        // runs out.
        SetCounterText(targetCount);
        m_currentTransitionCoroutine = null;
        m_currentTransitionValue = int.MinValue;
        m_previousCounterValue = targetCount;
    }
}
