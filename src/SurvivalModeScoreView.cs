/*
 * Shows the running survival score with a counting animation and a new-record marker.
 * SetToInitialState reads the last and high scores from ScoreController. While enabled, the view
 * listens to its score-updated event, animates the label from the old to the new score, and shows
 * the marker when the high score changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalModeScoreView : MonoBehaviour
{
    [SerializeField]
    private Text m_currentScoreLabel;

    [SerializeField]
    private GameObject m_newRecordDummy;

    private int m_currentScore;
    private int m_highScore;

    [SerializeField]
    private float m_changeCountersAnimationLength = 0.5f;

    public void SetToInitialState()
    {
        m_currentScore = SingletonGameObject<ScoreController>.Instance.SurvivalModeLastScore;
        m_highScore = SingletonGameObject<ScoreController>.Instance.SurvivalModeHighScore;

        // Ties count as a record here.
        m_newRecordDummy.SetActive(m_currentScore >= m_highScore);

        m_currentScoreLabel.text = m_currentScore.ToString();
    }

    void OnEnable()
    {
        SingletonGameObject<ScoreController>.Instance.EventSurvivalModeScoreUpdated += OnSurvivalModeScoreUpdated;
    }
    
    void OnDisable()
    {
        SingletonGameObject<ScoreController>.Instance.EventSurvivalModeScoreUpdated -= OnSurvivalModeScoreUpdated;
    }

    void OnSurvivalModeScoreUpdated(int currentScore, int highScore)
    {
        if(m_currentScore != currentScore)
        {
            StartCoroutine(ChangeCounterContinously(m_currentScoreLabel, "{0}", m_currentScore, currentScore, m_changeCountersAnimationLength));
            // The stored score moves to the target immediately; only the label lags behind.
            m_currentScore = currentScore;
        }

        if(m_highScore != highScore)
        {
            m_newRecordDummy.SetActive(true);
            m_highScore = highScore;
        }
    }

    IEnumerator ChangeCounterContinously (Text counter, string format, int startCount, int targetCount, float length)
    {
        float finishTime = Time.time + length; 
        while (Time.time < finishTime)
        {
            // Interpolates by elapsed fraction and rounds; going from 10 to 30 over 0.5 s, at 0.25
            // s elapsed this adds 10 and shows 20.
            int currentCount = (int)Mathf.Round( (targetCount-startCount)*(length - (finishTime - Time.time))/length);

            counter.text = string.Format(format, startCount + currentCount);

            yield return null;
        }
        
        // Writes the exact target after the loop, since the last frame may land short of it.
        counter.text = string.Format(format, targetCount);
    }
}
