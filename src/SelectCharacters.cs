/*
 * Resets both of GameplayController's fighters for a new choice and copies the selected profile's
 * name onto the player's fighter; runtime holds the instance that woke last.
 */
using UnityEngine;

/// <summary>
/// Chooses the fighters again after a fight.
/// </summary>
public class SelectCharacters : MonoBehaviour
{
    public static SelectCharacters runtime;

    private void Awake()
    {
        runtime = this;
    }

    public void Rechoose()
    {
        GameplayController.runtime.fighters.profileFighter.ResetFighter();
        GameplayController.runtime.fighters.enemyFighter.ResetFighter();
    }

    public void UpdateProfileInfo()
    {
        GameplayController.runtime.fighters.profileFighter.fighterName = GlobalDataKeeper.runtime.selectedProfile.playerName;
    }
}
