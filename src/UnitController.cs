using UnityEngine;

/// <summary>
/// A fighter of a network battle.
/// </summary>
public class UnitController
{
    public int Health { get; set; }

    public void Attack()
    {
        Debug.Log("UnitController: attack");
    }

    public void Block()
    {
        Debug.Log("UnitController: block");
    }
}
