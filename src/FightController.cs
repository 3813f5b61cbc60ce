using System;
using UnityEngine;

/// <summary>
/// The fight of a network battle on this client: the player's unit, and the health and unit-id updates
/// that the battle window listens to.
/// </summary>
public class FightController : MonoBehaviour
{
    public static FightController instance;

    public Action<UnitController> OnUpdateHealthEvent;
    public Action OnUpdateUnitsIdsEvent;

    public UnitController PlayerUnit { get; private set; }

    private void Awake()
    {
        instance = this;
        PlayerUnit = new UnitController();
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
