using UnityEngine;

/// <summary>
/// Shows the ability buttons while a fight is on.
/// </summary>
public class AbilityButtonsView : MonoBehaviour
{
    [SerializeField]
    private AbilityButtonsController m_abilityButtonsController;

    public void OnStartFightEvent()
    {
        m_abilityButtonsController.abilityButtonsPannel.SetActive(true);
    }

    public void OnEndFightEvent()
    {
        m_abilityButtonsController.EndFight();
    }
}
