using UnityEngine;

/// <summary>
/// The fight canvas: shown before the fight, started after the countdown.
/// </summary>
public class UIFightCanvasController : MonoBehaviour
{
    public static UIFightCanvasController instance;

    [SerializeField]
    private FightCanvasView m_fightCanvasView;

    private void Awake()
    {
        instance = this;
    }

    public void PrepareFight()
    {
        m_fightCanvasView.gameObject.SetActive(true);
    }

    public void StartFight()
    {
        m_fightCanvasView.OnStartFightEvent();
    }
}
