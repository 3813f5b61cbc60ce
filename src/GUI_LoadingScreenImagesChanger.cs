/*
 * Chooses the loading-screen image and tip. Static fields keep their values across instances
 * during the run. For 7.5 seconds after the first loading screen, the start-game sprite and the
 * first random tip are shown. After that a new random splash and tip are picked at most once every
 * 10 seconds, and screens in between reuse them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GUI_LoadingScreenImagesChanger : MonoBehaviour
{
    private const float StartGamePeriod = 7.5f;
    private const float SplashScreenChangePeriod = 10f;
    
    [SerializeField]
    private Image m_splashImage;
    [SerializeField]
    private List<Sprite> m_images;
    [SerializeField]
    private Sprite m_startGameScreenSprite;
    [SerializeField]
    private List<GameObject> m_tips;

    private static float s_startGameScreenShowTime = float.MinValue;
    private static int s_lastSplashScreenIndex = int.MinValue;
    private static float s_lastSplashScreenShowTime = float.MinValue;
    private static int s_currentTipIndex = int.MinValue;

    private static bool s_startGameScreenShown = false;
    
    private void Start()
    {
        if(!s_startGameScreenShown)
        {
	        s_startGameScreenShowTime = Time.time;
	        s_startGameScreenShown = true;
	        s_currentTipIndex = Random.Range(0, m_tips.Count);
        }
        
        if (Time.time - s_startGameScreenShowTime <= StartGamePeriod)
	    {
            m_splashImage.sprite = m_startGameScreenSprite;
            ShowTip(s_currentTipIndex);
	    }
        
        else
        {
            // Starting the show time at float.MinValue makes this true on the first screen after
            // the start period, so an index is set before it is used.
            if (Time.time - s_lastSplashScreenShowTime >= SplashScreenChangePeriod)
            {
                s_lastSplashScreenIndex = UnityEngine.Random.Range(0, m_images.Count);
                s_currentTipIndex = Random.Range(0, m_tips.Count);
                s_lastSplashScreenShowTime = Time.time;
            }

            m_splashImage.sprite = m_images[s_lastSplashScreenIndex];
            ShowTip(s_currentTipIndex);
        }
    }

    private void OnDestroy()
    {
        // Destroying the screen lifts the back-button block on the UI controller, if one exists.
        if (UIController.runtime != null)
        {
            UIController.runtime.BackButtonBlocked = false;
        }
    }

    private void ShowTip(int index)
    {
        for (int i = 0; i < m_tips.Count; i++)
        {
            m_tips[i].SetActive(i == index);
        }
    }
}
