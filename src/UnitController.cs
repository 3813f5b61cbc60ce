/// <summary>
/// The local player's fighter in a network battle: the profile fighter of the fight scene.
/// </summary>
public class UnitController
{
    /// <summary>
    /// The profile fighter's health; a change goes to its bar, and zero health ends the fight lost.
    /// </summary>
    public int Health
    {
        get { return (int)GameplayController.runtime.fighters.profileFighter.health; }
        set
        {
            GameplayController.runtime.fighters.profileFighter.health = value;
            FightTestEditor.runtime.OnChangeProfileHealth();
        }
    }

    /// <summary>
    /// Presses the base attack's ability button; the click's release ends the sequence, which plays the
    /// attack on the profile fighter.
    /// </summary>
    public void Attack()
    {
        AbilityButtonsController.runtime.AbilityA1();
    }

    /// <summary>
    /// The profile fighter blocks as when the block button is held, for as long as the tutorial's block.
    /// </summary>
    public void Block()
    {
        AbilityButtonsController.runtime.BlockBegan();
        CoroutineRunner.Instance.ExecuteAfterDelay(AbilityButtonsController.runtime.BlockEnded, 2f);
    }
}
