/*
 * Slides a pause menu between a hidden and a shown Y position and tracks whether it should be
 * visible. Show and Hide only flip IsShown, pause or resume game time in Challenge mode, and play
 * sounds. Update moves the panel toward its target each frame. Show also registers Hide as a
 * back-button callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseView : MonoBehaviour
{
    [SerializeField]
    private PauseSettingsView pauseSettingsView;

    [SerializeField]
    private PauseMainView pauseMainView;

    [SerializeField]
    private RectTransform m_animatedPauseMenu;

    /// <summary>
    /// The hidden Y lies above the shown one, and the menu moves upward toward it while hiding.
    /// </summary>
    [SerializeField]
    private float m_pauseMenuHiddenYPosition;

    [SerializeField]
    private float m_pauseMenuShownYPosition = 5;

    /// <summary>
    /// Units of anchored position per real-time second.
    /// </summary>
    [SerializeField]
    private float m_pauseMenuAnimationSpeed = 1;

    public bool IsShown
    {
        get;
        private set;
    }

    void Update()
    {
        if (IsShown)
        {
            // Unscaled delta time keeps the slide moving even when Challenge mode has set
            // timeScale to 0. For example, y 105 with shown 5, speed 200 and a 0.1 s frame moves
            // to 85, and an overshoot below 5 snaps back to 5.
            if(m_animatedPauseMenu.anchoredPosition.y > m_pauseMenuShownYPosition)
            {
                m_animatedPauseMenu.anchoredPosition = new Vector2(m_animatedPauseMenu.anchoredPosition.x, m_animatedPauseMenu.anchoredPosition.y - m_pauseMenuAnimationSpeed*Time.unscaledDeltaTime);

                if(m_animatedPauseMenu.anchoredPosition.y < m_pauseMenuShownYPosition)
                {
                    m_animatedPauseMenu.anchoredPosition = new Vector2(m_animatedPauseMenu.anchoredPosition.x, m_pauseMenuShownYPosition);
                }
            }
        }
        else
        {
            if(m_animatedPauseMenu.anchoredPosition.y < m_pauseMenuHiddenYPosition)
            {
                m_animatedPauseMenu.anchoredPosition = new Vector2(m_animatedPauseMenu.anchoredPosition.x, m_animatedPauseMenu.anchoredPosition.y + m_pauseMenuAnimationSpeed*Time.unscaledDeltaTime);

                if(m_animatedPauseMenu.anchoredPosition.y > m_pauseMenuHiddenYPosition)
                {
                    m_animatedPauseMenu.anchoredPosition = new Vector2(m_animatedPauseMenu.anchoredPosition.x, m_pauseMenuHiddenYPosition);
                }
            }
        }
    }

    public void Show()
    {
        IsShown = true;

        // Only Challenge mode freezes game time while paused.
        if(GameplayController.runtime.CurrentGameMode == GameplayController.GameMode.Challenge)
        {
            Time.timeScale = 0f;
        }

        UIControllerBase.runtime.AddBackButtonCallback(Hide);	
    }

    public void Hide()
    {
        IsShown = false;

        if(GameplayController.runtime.CurrentGameMode == GameplayController.GameMode.Challenge)
        {
            Time.timeScale = 1;
        }

        AudioControllerWrapper.runtime.PlaySound("UIButtonClick");
    }

    public void OnPauseButtonClick()
    {
        Show();
        AudioControllerWrapper.runtime.PlaySound("UIButtonClick");
    }

    public void OnContinueButtonClick()
    {
        // Continue does not call Hide here; it hands off to UIControllerBase.runtime.
        UIControllerBase.runtime.OnProfileStatsPanelBackButtonClick();
    }

    public void ToggleView()
    {
        // Hide plays the click itself.
        if(IsShown)
            Hide();
        else
        {
            Show();
            AudioControllerWrapper.runtime.PlaySound("UIButtonClick");
        }
    }
}
