using System;

/// <summary>
/// Survival mode score: the running session's score and the best one, both kept between runs.
/// </summary>
public class ScoreController : SingletonGameObject<ScoreController>
{
    private const string LastScoreKey = "survivalMode_LastScore";
    private const string HighScoreKey = "survivalMode_HighScore";

    public Action<int, int> EventSurvivalModeScoreUpdated;

    public int SurvivalModeLastScore { get; private set; }

    public int SurvivalModeHighScore { get; private set; }

    protected override void Init()
    {
        base.Init();

        int score;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(LastScoreKey, out score))
            SurvivalModeLastScore = score;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(HighScoreKey, out score))
            SurvivalModeHighScore = score;
    }

    // 0 when a survival session starts, then the session's score after each won fight.
    public void SetSurvivalModeScore(int score)
    {
        SurvivalModeLastScore = score;
        SurvivalModeHighScore = Math.Max(SurvivalModeHighScore, score);

        SingletonGameObject<PersistentDataManager>.Instance.SetValue(LastScoreKey, SurvivalModeLastScore);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(HighScoreKey, SurvivalModeHighScore);

        EventSurvivalModeScoreUpdated.SafeInvoke(SurvivalModeLastScore, SurvivalModeHighScore);
    }
}
