using System;
using UnityEngine;

/// <summary>
/// The fight of a network battle on this client: the player's unit, and the health and unit-id updates
/// that the battle window listens to. When the fight scene's fight ends while the battle is under way,
/// the session ends the battle with its result.
/// </summary>
public class FightController : MonoBehaviour
{
    public static FightController instance;

    public Action<UnitController> OnUpdateHealthEvent;
    public Action OnUpdateUnitsIdsEvent;

    public UnitController PlayerUnit { get; private set; }

    private int m_playerHealth = int.MinValue;

    private void Awake()
    {
        instance = this;
        PlayerUnit = new UnitController();
    }

    private void Start()
    {
        GameplayController.runtime.EventGameFinished += OnGameFinished;
    }

    private void OnDestroy()
    {
        GameplayController.runtime.EventGameFinished -= OnGameFinished;
    }

    private void Update()
    {
        if (PlayerUnit.Health != m_playerHealth)
        {
            m_playerHealth = PlayerUnit.Health;
            OnUpdateHealthEvent.SafeInvoke(PlayerUnit);
        }
    }

    private void OnGameFinished()
    {
        NetworkSession networkSession = FindObjectOfType<NetworkSession>();
        if (networkSession != null && networkSession.CurrentState is BattleProcessState)
        {
            networkSession.ChangeState(new BattleEndState(GameplayController.runtime.isWin));
        }
    }

    /// <summary>
    /// Giving up ends the battle as lost.
    /// </summary>
    public void Surrender()
    {
        FindObjectOfType<NetworkSession>().ChangeState(new BattleEndState(false));
    }

    public void StopSession()
    {
        Debug.Log("FightController: fight stopped");
        Destroy(gameObject);
    }
}
